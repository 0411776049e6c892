#!/usr/bin/env bash
# The test command: builds the service and the tests, starts the host on a free port, runs the
# tests against it under Mono with xunit's console runner, stops the host, and prints
# "N passed, N failed".
set -uo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
cd "$ROOT"
dotnet build EraRestService.csproj -nologo -v q || exit 1
dotnet build tests/EraRestService.Tests/EraRestService.Tests.csproj -nologo -v q || exit 1

PORT=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1",0)); print(s.getsockname()[1])')
rm -f src/EraRestService/EraRestService.customconfig.xml
bash stubs/host/start.sh "$PORT" || exit 1
# Loads the default settings now, before a test writes its own settings file into the web root.
curl -s "http://127.0.0.1:$PORT/EraRestService.svc/Locations" >/dev/null
RUNNER=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48*/xunit.console.exe | head -1)
ERA_TEST_PORT=$PORT mono "$RUNNER" tests/EraRestService.Tests/bin/Debug/net48/EraRestService.Tests.dll -noshadow -xml /tmp/erarestservice-tests.xml "$@"
STATUS=$?
bash stubs/host/stop.sh "$PORT"
python3 - <<'PY'
import xml.etree.ElementTree as ET
try:
    a = ET.parse('/tmp/erarestservice-tests.xml').getroot().find('assembly')
    print('%s passed, %s failed' % (a.get('passed'), int(a.get('failed')) + int(a.get('errors', 0))))
except Exception as e:
    print('0 passed, 1 failed (%s)' % e)
PY
exit $STATUS
