#!/usr/bin/env bash
# Builds both programs, the stand-ins and the tests, and runs every test under mono. Starts what the tests
# need (Xvfb on :99 with a window manager where there is no display; the stand-in services, afresh) and
# ends it again.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -nologo -v q || exit 1
dotnet build stubs/setup/setup.csproj -nologo -v q || exit 1

started=()
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :99 -screen 0 1280x800x24 >/dev/null 2>&1 &
  started+=($!)
  export DISPLAY=:99
  sleep 1
  openbox >/dev/null 2>&1 &   # a window manager: minimizing needs one
  started+=($!)
fi
# The stand-in services start afresh, so that the server's state is the data file's.
bash stubs/services.sh stop
bash stubs/services.sh || exit 1

mkdir -p .run
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe tests/bin/Debug/Tests.dll -parallel none -noshadow | tee .run/tests.log
rc=${PIPESTATUS[0]}
summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' .run/tests.log | tail -1)
if [ -n "$summary" ]; then
  read -r total errors failed skipped <<<"$(echo "$summary" | grep -o '[0-9]\+' | tr '\n' ' ')"
  echo "$((total - failed - errors - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
fi

bash stubs/services.sh stop
[ ${#started[@]} -gt 0 ] && kill "${started[@]}"
exit $rc
