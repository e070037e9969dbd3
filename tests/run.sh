#!/bin/sh
# Builds everything and runs the tests under Mono, on an install of the installer stand-in kept
# apart from the machine's own (its own registry, home and folders under tests/bin).
set -e
cd "$(dirname "$0")/.."
dotnet build GuardTour.slnx -nologo -v q
stubs/DLiUSB/build.sh tests/bin/Debug/net48 && export LD_LIBRARY_PATH="$PWD/tests/bin/Debug/net48"
stubs/SerialLines/build.sh tests/bin
runner=~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
export MONO_IOMAP=all MONO_REGISTRY_PATH="$PWD/tests/bin/registry" HOME="$PWD/tests/bin/home"
stubs/install.sh tests/bin/install
xvfb-run -a env LD_PRELOAD="$PWD/tests/bin/serial_lines.so" mono "$runner" tests/bin/Debug/net48/Tests.dll "$@"
