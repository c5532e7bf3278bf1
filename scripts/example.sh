#!/usr/bin/env bash
# Builds the example and starts it under Mono on the current display (Xvfb :99 when none is set).
set -e
ROOT=$(cd "$(dirname "$0")/.." && pwd)
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :99 -screen 0 1600x1000x24 >/dev/null 2>&1 &
  export DISPLAY=:99
  sleep 1
fi
dotnet build "$ROOT/example/Example.csproj" -o "$ROOT/example/bin/run" -v q -nologo
cd "$ROOT/example/bin/run"
mono Example.exe
