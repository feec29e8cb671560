#!/usr/bin/env bash
# Builds every part and runs each test assembly under Mono (inside Xvfb), one process per assembly.
# The last line is "N passed, N failed".
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Enterprise.sln -c Release -nodeReuse:false -v q -clp:ErrorsOnly || { dotnet build-server shutdown >/dev/null 2>&1; echo "0 passed, 1 failed"; exit 1; }
dotnet build-server shutdown >/dev/null 2>&1
runner="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
rm -rf artifacts; mkdir -p artifacts
rc=0
for dll in tests/*/bin/Release/net48/*.Tests.dll; do
  name=$(basename "$dll" .dll)
  run() { xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" "$dll" -noshadow -parallel none -xml "artifacts/$name.xml"; }
  # A runner that died without writing its results (Mono crashed natively once under load) runs once more;
  # failed tests write their results and are not run again.
  run || { [ ! -f "artifacts/$name.xml" ] && echo "$name: the runner ended without results; running it again" && run; } || rc=1
done
python3 - <<'PY'
import glob, xml.etree.ElementTree as ET
p = f = 0
for x in glob.glob("artifacts/*.xml"):
    for a in ET.parse(x).getroot().iter("assembly"):
        p += int(a.get("passed", 0)); f += int(a.get("failed", 0)) + int(a.get("errors", 0) if a.get("errors") else 0)
print(f"{p} passed, {f} failed")
PY
exit $rc
