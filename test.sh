#!/usr/bin/env bash
# Builds every project of CYVARO.RPA.sln, then runs all the tests under Mono with xunit's console runner.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build CYVARO.RPA.sln -nologo -v q -clp:NoSummary
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
cd tests/CYVARO.RPA.Tests/bin/Debug/net48
rc=0
xvfb-run -a mono "$runner" CYVARO.RPA.Tests.dll -parallel none -noshadow -xml results.xml "$@" || rc=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("results.xml").getroot().find("assembly")
print(f"tests: {a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
exit $rc
