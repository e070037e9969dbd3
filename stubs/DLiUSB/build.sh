#!/bin/sh
# Builds the DLiUSB.dll stand-in as libDLiUSB.so into the folder given (where Comm.dll is):
# Mono finds it there for DllImport("DLiUSB.dll").
set -e
gcc -shared -fPIC -O2 -o "${1:-.}/libDLiUSB.so" "$(dirname "$0")/DLiUSB.c"
