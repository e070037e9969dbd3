/* Stand-in for DLiUSB.dll, the driver of the USB download interface (an FTDI D2XX-style API:
 * FT_Open, FT_Close, FT_Read, FT_Write, FT_SetTimeouts, FT_Purge, FT_SetUSBParameters), with one
 * simulated interface at device index 0 and one simulated reader in it.
 * The interface answers its 3-byte commands (0x5A, code, complemented CRC-8): 0xAA its date as
 * 8 ASCII digits, 0x90 its identity (8-byte ROM whose family is its kind, 0xA1 = DownloadiRFv2),
 * 0x97/0x99 a mode switch. Frames 0x5A 0x02|0x82 .. len payload ~CRC-8 carry a reader command
 * (cmd, args, complemented CRC-16/ARC) that the reader answers: status 26, data, CRC-16.
 * DLIUSB_DEVICE = "none" (no interface) or the interface date YYYYMMDD (default 20090302).
 * DLIUSB_READER = "none" (no reader) or the reader's ROM as 14 hex digits, family first
 * (default 2C00000000C0DE; family 81 is a collector); another value is another reader, with a
 * fresh memory. */
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <time.h>

#define MEM 32760
enum { OK = 0, INVALID_HANDLE = 1, NOT_FOUND = 2 };

static int opened;
static unsigned char rx[512];
static int rxLen, rxPos;
static char readerId[16] = "";
static unsigned char mem[MEM];
static unsigned addr;
static long clockBase, clockSetAt;

static unsigned char crc8(unsigned char c, const unsigned char *d, int n)
{
    while (n--) { c ^= *d++; for (int i = 0; i < 8; i++) c = (c & 1) ? (c >> 1) ^ 0x8C : c >> 1; }
    return c;
}

static unsigned short crc16(const unsigned char *d, int n)
{
    unsigned short c = 0;
    while (n--) { c ^= *d++; for (int i = 0; i < 8; i++) c = (c & 1) ? (c >> 1) ^ 0xA001 : c >> 1; }
    return c;
}

static const char *env(const char *name, const char *fallback)
{
    const char *v = getenv(name);
    return v && *v ? v : fallback;
}

static void put(const unsigned char *d, int n)
{
    if (rxLen + n > (int)sizeof rx) rxLen = rxPos = 0;
    memcpy(rx + rxLen, d, n); rxLen += n;
}

/* A reader reply: the bytes, then (from 3 bytes on) the complemented CRC-16, low byte first. */
static void reply(unsigned char *d, int n, int withCrc)
{
    if (withCrc) { unsigned short c = ~crc16(d, n); d[n++] = c & 0xFF; d[n++] = c >> 8; }
    put(d, n);
}

/* A new reader: its ROM at 4, model word at 2, level at 12, ROM version at 13, then its log. */
static void insert(const char *id)
{
    strncpy(readerId, id, sizeof readerId - 1);
    memset(mem, 0, MEM);
    mem[0] = 0x55; mem[1] = 0xAA; mem[2] = 5; mem[12] = 3; mem[13] = 0x23;
    for (int i = 0; i < 7; i++) { unsigned v; sscanf(id + 2 * i, "%2x", &v); mem[4 + i] = v; }
    mem[11] = crc8(0, mem + 4, 7);
    for (int i = 14; i < MEM; i++) mem[i] = (unsigned char)(i * 31 + mem[10]);
    time_t now = time(NULL); struct tm t; localtime_r(&now, &t);
    clockBase = now + t.tm_gmtoff; clockSetAt = now; addr = 0;
}

static int bcd(unsigned char b) { return (b >> 4) * 10 + (b & 15); }

static void reader(const unsigned char *p, int n)
{
    unsigned char r[256] = { 26 };
    if (n < 3 || crc16(p, n) != 0xB001) return;
    switch (p[0]) {
    case 0: r[1] = p[1]; reply(r, 2, 0); break;
    case 1:
        if (p[1] > 240 || addr + p[1] > MEM) return;
        r[1] = p[1]; memcpy(r + 2, mem + addr, p[1]); addr += p[1]; reply(r, p[1] + 2, 1); break;
    case 2:
        if (addr + p[1] > MEM) return;
        memcpy(mem + addr, p + 2, p[1]); addr += p[1]; reply(r, 1, 0); break;
    case 3:
        memcpy(&addr, p + 1, 4);
        if (addr >= MEM) return;
        reply(r, 1, 0); break;
    case 4: r[1] = p[1]; reply(r, 2, 0); break;
    case 5: case 6:
        if (addr + p[2] + p[1] > MEM) return;
        memcpy(mem + addr + p[2], p + 3, p[1]); r[1] = p[0] == 5 ? 26 : 23; reply(r, 2, 0); break;
    case 7: {
        struct tm t = { 0 };
        t.tm_sec = bcd(p[1]); t.tm_min = bcd(p[2]); t.tm_hour = bcd(p[3]);
        t.tm_mday = bcd(p[4]); t.tm_mon = bcd(p[5]) - 1; t.tm_year = bcd(p[6]);
        clockBase = timegm(&t); clockSetAt = time(NULL); reply(r, 1, 0); break; }
    case 8: {
        unsigned v = (unsigned)(clockBase + time(NULL) - clockSetAt);
        memcpy(r + 1, &v, 4); reply(r, 5, 1); break; }
    case 9: reply(r, 1, 0); break;
    case 10: r[1] = 26; r[2] = 0x40; r[3] = 0x01; reply(r, 4, 1); break;
    case 11: memset(mem + 14, 0xFF, MEM - 14); reply(r, 1, 0); break;
    case 17: r[1] = 3; reply(r, 2, 1); break;
    }
}

static void interface(unsigned char code)
{
    unsigned char r[9];
    if (code == 0xAA) {
        const char *date = env("DLIUSB_DEVICE", "");
        memcpy(r, strlen(date) == 8 ? date : "20090302", 8);
        for (int x = 0; x < 256; x++) { r[8] = x; if (crc8(0, r, 9) == 53) break; }
        put(r, 9);
    } else if (code == 0x90) {
        unsigned char rom[8] = { 0xA1, 0x21, 0x43, 0x65, 0x87, 0, 0 };
        rom[7] = crc8(0, rom, 7); put(rom, 8); r[0] = 0xFF; put(r, 1);
    } else if (code == 0x97 || code == 0x99) {
        r[0] = 1; r[1] = ~crc8(0, r, 1); put(r, 2);
    }
}

int FT_Open(int device, int *handle)
{
    if (device != 0 || !strcmp(env("DLIUSB_DEVICE", ""), "none")) return NOT_FOUND;
    const char *id = env("DLIUSB_READER", "2C00000000C0DE");
    if (strcmp(id, "none") && strcmp(id, readerId)) insert(id);
    opened = 1; rxLen = rxPos = 0; *handle = 1;
    return OK;
}

int FT_Close(int handle)
{
    if (!opened || handle != 1) return INVALID_HANDLE;
    opened = 0;
    return OK;
}

int FT_Purge(int handle, unsigned mask)
{
    if (!opened || handle != 1) return INVALID_HANDLE;
    if (mask & 1) rxLen = rxPos = 0;
    return OK;
}

int FT_SetTimeouts(int handle, unsigned readTimeout, unsigned writeTimeout) { return FT_Purge(handle, 0); }
int FT_SetUSBParameters(int handle, unsigned inSize, unsigned outSize) { return FT_Purge(handle, 0); }

int FT_Read(int handle, unsigned char *data, unsigned count, unsigned *received)
{
    if (!opened || handle != 1) return INVALID_HANDLE;
    unsigned n = 0;
    while (n < count && rxPos < rxLen) data[n++] = rx[rxPos++];
    *received = n;
    return OK;
}

int FT_Write(int handle, const unsigned char *d, unsigned n, unsigned *sent)
{
    if (!opened || handle != 1) return INVALID_HANDLE;
    *sent = n;
    if (rxPos == rxLen) rxLen = rxPos = 0;
    if (n == 3 && d[0] == 0x5A && d[2] == (unsigned char)~crc8(0, d, 2))
        interface(d[1]);
    else if (n >= 7 && d[0] == 0x5A && (d[1] == 0x02 || d[1] == 0x82) && n == d[5] + 7u
             && d[n - 1] == (unsigned char)~crc8(0, d, n - 1) && strcmp(env("DLIUSB_READER", ""), "none"))
        reader(d + 6, d[5]);
    return OK;
}
