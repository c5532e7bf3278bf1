#!/usr/bin/env bash
# Builds RegDoc and runs its tests, starting the services they need first.
set -e
source "$(dirname "$0")/services.sh"
cd "$ROOT"
set +e
dotnet test tests/RegDoc.Tests/RegDoc.Tests.csproj "$@" 2>&1 | tee "$RUN/test.log"
rc=${PIPESTATUS[0]}
passed=$(grep -oE 'Passed: +[0-9]+' "$RUN/test.log" | tail -1 | grep -oE '[0-9]+')
failed=$(grep -oE 'Failed: +[0-9]+' "$RUN/test.log" | tail -1 | grep -oE '[0-9]+')
echo "${passed:-0} passed, ${failed:-0} failed"
exit $rc
