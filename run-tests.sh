#!/usr/bin/env bash
# Builds the whole solution and runs the test project under Mono (README: "Build and test").
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Calleria.sln -nologo -v q
# The runner is copied beside the tests and runs them in its own AppDomain (-noappdomain): unloading a
# test AppDomain with a listener thread still alive aborts Mono.
cp "$HOME"/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/* tests/Calleria.Tests/bin/
RUNNER=tests/Calleria.Tests/bin/xunit.console.exe
set +e
mono "$RUNNER" tests/Calleria.Tests/bin/Calleria.Tests.dll -noshadow -noappdomain -xml tests/Calleria.Tests/bin/results.xml "$@"
rc=$?
set -e
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("tests/Calleria.Tests/bin/results.xml").getroot().find("assembly")
print(f"{a.get('passed')} passed, {int(a.get('failed')) + int(a.get('errors'))} failed, {a.get('skipped')} skipped")
PY
exit $rc
