#!/bin/sh
# Builds the serial-lines stand-in as serial_lines.so into the folder given; a process started with
# LD_PRELOAD=<folder>/serial_lines.so can open a pty as a serial port (System.IO.Ports under Mono).
set -e
gcc -shared -fPIC -O2 -o "${1:-.}/serial_lines.so" "$(dirname "$0")/serial_lines.c" -ldl
