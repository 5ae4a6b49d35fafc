#!/usr/bin/env bash
# Builds everything, then runs the tests under Mono with the stand-in hand's pty shim preloaded.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/Tests.csproj -nologo -v q
gcc -shared -fPIC -o stubs/Hand/ptyshim.so stubs/Hand/ptyshim.c -ldl
runner=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
LD_PRELOAD=$PWD/stubs/Hand/ptyshim.so mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow 2>&1 | tee tests/bin/run.log
awk -F'[:,] *' '/Tests  Total:/ { print "xunit: " $2 - $4 - $6 - $8 " passed, " $4 + $6 " failed, " $8 " skipped" }' tests/bin/run.log
