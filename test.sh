#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests under Mono on a virtual display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Patrol.Tests -nologo -v q
runner="$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log="$(mktemp)"
# Now and then Mono dies in native code, or hangs unloading the tests after the last one, before
# the runner prints its summary; only then are the tests run once more.
for try in 1 2; do
    # A home of their own: Mono's file dialog starts in the last folder it kept in ~/.mono.
    if HOME="$(mktemp -d)" MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x1024x24" timeout -s KILL 300 mono "$runner" tests/Patrol.Tests/bin/Debug/Patrol.Tests.dll -noshadow | tee "$log"; then
        exit 0
    fi
    grep -q '=== TEST EXECUTION SUMMARY ===' "$log" && exit 1
    echo "The test runner stopped before its summary (Mono); running the tests once more."
done
exit 1
