#!/bin/bash
# Builds every project and runs all tests. Installs what a new machine lacks first.
set -e
cd "$(dirname "$0")"
source ./setup.sh
dotnet build PondAeration.slnx -nologo -v q
RUNNER="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
for t in */tests/bin/Debug/net48/*.Tests.dll; do
    # A hung window test fails the run instead of holding it.
    env $PING_ENV timeout 900 xvfb-run -a -s "-screen 0 1600x1200x24" mono "$RUNNER" "$t"
done
