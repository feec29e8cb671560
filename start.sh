#!/usr/bin/env bash
# Starts the weighbridge program (005_WeighbridgeModule) under Mono, building it first when it is missing or
# older than its sources. Without a display ($DISPLAY empty) it runs inside Xvfb (xvfb-run).
set -eu
cd "$(dirname "$0")"
exe=005_WeighbridgeModule/bin/Release/net48/WeighbridgeModule.exe
if [ ! -f "$exe" ] || [ -n "$(find 00*_* stubs -newer "$exe" \( -name '*.cs' -o -name '*.csproj' -o -name '*.resx' \) -not -path '*/obj/*' -print -quit)" ]; then
  dotnet build 005_WeighbridgeModule/WeighbridgeModule.csproj -c Release -nodeReuse:false -v q -clp:ErrorsOnly
  dotnet build-server shutdown >/dev/null 2>&1 || true
  touch "$exe"
fi
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a -s "-screen 0 1280x1024x24" mono "$exe" "$@"
fi
exec mono "$exe" "$@"
