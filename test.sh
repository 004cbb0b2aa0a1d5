#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests under Mono on a virtual display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Patrol.Tests -nologo -v q
runner="$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# A home of their own: Mono's file dialog starts in the last folder it kept in ~/.mono.
HOME="$(mktemp -d)" MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" tests/Patrol.Tests/bin/Debug/Patrol.Tests.dll -noshadow
