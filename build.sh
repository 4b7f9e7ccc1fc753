#!/usr/bin/env bash
# Builds the whole solution and runs the tests under Mono; ends with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Program.slnx -c Release -nologo -v q || exit 1
runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
# The tests get a home and a temp folder of their own, so Mono's registry and the user's files stay apart.
HOME="$(mktemp -d)" TMPDIR="$(mktemp -d)" mono "$runner" tests/bin/Release/net48/Tests.dll -parallel none -noshadow -xml tests/bin/results.xml "$@"
rc=$?
sed -n 's/.*<assembly [^>]*passed="\([0-9]*\)" failed="\([0-9]*\)".*/\1 passed, \2 failed/p' tests/bin/results.xml | head -1
exit $rc
