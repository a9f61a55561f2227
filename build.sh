#!/usr/bin/env bash
# Builds the solution for net48 with the dotnet SDK and, with "test", runs the xunit tests under Mono.
#   bash build.sh          build
#   bash build.sh test     build, then run all tests (under xvfb-run when no DISPLAY is set)
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
# Stand-in for user32/kernel32 entry points (stubs/native/hostshim.c), copied beside every output by stubs/VeltaDex.Hosts.csproj.
mkdir -p stubs/bin
gcc -shared -fPIC -O2 -Wall -o stubs/bin/libveltahostshim.so stubs/native/hostshim.c -lX11
dotnet build tests/VeltaDex.Tests.csproj -c Debug -nologo -v q
dotnet build examples/LibraryDialogs/LibraryDialogs.csproj -c Debug -nologo -v q
if [ "$1" = "test" ]; then
    # Each test class runs in a runner process of its own: the classes start the whole program in
    # application domains and Mono does not always survive many of them in one process.
    if [ -z "$DISPLAY" ]; then
        # A screen larger than the main window, so the pointer can rest outside every window.
        exec xvfb-run -a -s "-screen 0 1600x1200x24" bash "$0" run-tests
    fi
    exec bash "$0" run-tests
fi
if [ "$1" = "run-tests" ]; then
    runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
    rm -f tests/bin/results-*.xml
    status=0
    for file in tests/*Tests.cs; do
        class=$(basename "$file" .cs)
        timeout 900 mono "$runner" tests/bin/Debug/VeltaDex.Tests.dll -noappdomain -parallel none \
            -class "VeltaDex.Tests.$class" -xml "tests/bin/results-$class.xml" || status=1
    done
    python3 - <<'PY'
import glob, xml.etree.ElementTree as ET
passed = failed = skipped = 0
for name in sorted(glob.glob("tests/*Tests.cs")):
    cls = name[len("tests/"):-3]
    try:
        a = ET.parse("tests/bin/results-%s.xml" % cls).getroot().find("assembly")
    except (OSError, ET.ParseError):
        print("%s: no results (the runner died)" % cls)
        failed += 1
        continue
    passed += int(a.get("passed"))
    failed += int(a.get("failed")) + int(a.get("errors"))
    skipped += int(a.get("skipped"))
print("xunit: %d passed, %d failed, %d skipped" % (passed, failed, skipped))
PY
    exit $status
fi
