#!/usr/bin/env bash
# Builds the solution for net48 with the dotnet SDK and, with "test", runs the xunit tests under Mono.
#   bash build.sh          build
#   bash build.sh test     build, then run all tests (under xvfb-run when no DISPLAY is set)
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
# Stand-in for user32/kernel32 entry points (stubs/native/hostshim.c), copied beside every output by stubs/VeltaDex.Hosts.csproj.
mkdir -p stubs/bin
gcc -shared -fPIC -O2 -Wall -o stubs/bin/libveltahostshim.so stubs/native/hostshim.c
dotnet build tests/VeltaDex.Tests.csproj -c Debug -nologo -v q
dotnet build examples/LibraryDialogs/LibraryDialogs.csproj -c Debug -nologo -v q
if [ "$1" = "test" ]; then
    runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
    wrap=""
    [ -z "$DISPLAY" ] && wrap="xvfb-run -a"
    status=0
    $wrap mono "$runner" tests/bin/Debug/VeltaDex.Tests.dll -noappdomain -parallel none -xml tests/bin/results.xml || status=$?
    python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("tests/bin/results.xml").getroot().find("assembly")
print("xunit: %s passed, %s failed, %s skipped" % (a.get("passed"), int(a.get("failed")) + int(a.get("errors")), a.get("skipped")))
PY
    exit $status
fi
