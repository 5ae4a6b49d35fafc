#!/usr/bin/env bash
# Starts a panel: example/start.sh [OY|Lannorix] [motions file]. It builds the start first and
# preloads the stand-in hand's pty shim, so that a pty opens as a serial port.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
build=$(dotnet build "$root/example/Example.csproj" -nologo -v q) || { echo "$build"; exit 1; }
gcc -shared -fPIC -o "$root/stubs/Hand/ptyshim.so" "$root/stubs/Hand/ptyshim.c" -ldl
LD_PRELOAD=$root/stubs/Hand/ptyshim.so exec mono "$root/example/bin/Debug/net48/Example.exe" "$@"
