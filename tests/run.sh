#!/usr/bin/env bash
# Builds everything and runs the tests under a virtual display, from the tests' output folder.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build DllInstantMan.slnx -nologo -v q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
cd tests/bin/Debug/net48
MONO_IOMAP=all MONO_TRACE_LISTENER=Console.Out xvfb-run -a -s "-screen 0 1920x1080x24" mono "$runner" Tests.dll -noshadow -parallel none -xml results.xml "$@" > test-output.log 2>&1 || status=$?
grep -v '^ALSA lib' test-output.log | grep -E '^\s+(Tests\.|\[FAIL\]|Assert|Expected|Actual|at Tests)|Total:|\[FAIL\]' || true
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse('results.xml').getroot().find('assembly')
print("%s passed, %s failed" % (a.get('passed'), int(a.get('failed')) + int(a.get('errors'))))
PY
exit ${status:-0}
