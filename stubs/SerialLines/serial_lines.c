/* Stand-in for the modem-control lines (DTR, RTS, CTS, DSR, DCD, RI) of a serial port, which a pty
 * (the stand-in for the port itself, e.g. a socat pty pair) does not have: preloaded into the process
 * (LD_PRELOAD), it lets the TIOCM* ioctls that a pty refuses succeed, with every line low. Mono's
 * SerialPort sets DTR and RTS when it opens a port and fails on a pty without this.
 * Built by build.sh beside it. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real)(int, unsigned long, ...);
	va_list args;
	void *arg;
	int result;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);
	if (!real)
		real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	result = real(fd, request, arg);
	if (result == -1 && errno == ENOTTY
	    && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		result = 0;
	}
	return result;
}
