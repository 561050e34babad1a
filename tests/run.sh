#!/usr/bin/env bash
# The test command: prepares a new test database (scripts/prepare.sh), builds, starts the grouper
# stand-in against that database and runs the tests under xvfb-run. Arguments go to dotnet test.
set -euo pipefail
cd "$(dirname "$0")/.."
PORT=${TORVOFEN_TEST_GROUPER_PORT:-8090}
export TORVOFEN_TEST_CONNECT="Server=127.0.0.1;Database=torvofen_test;User ID=torvofen;Password=torvofen"
export MONO_IOMAP=all

bash scripts/prepare.sh torvofen_test new
mysql -uroot torvofen_test -e "update BSccVestigingen set GrouperURL = 'http://127.0.0.1:$PORT/'"

dotnet build -v q -nologo stubs/GrouperService/GrouperService.csproj
dotnet build -v q -nologo tests/TorvoFen.Tests/TorvoFen.Tests.csproj
mono stubs/GrouperService/bin/Debug/net48/GrouperService.exe "$PORT" "$TORVOFEN_TEST_CONNECT" > /tmp/torvofen-grouper-test.log 2>&1 &
STUB=$!
trap 'kill $STUB 2>/dev/null || true' EXIT
for i in $(seq 50); do curl -s "http://127.0.0.1:$PORT/" >/dev/null && break; sleep 0.2; done
xvfb-run -a dotnet test --no-build tests/TorvoFen.Tests/TorvoFen.Tests.csproj "$@" | tee /tmp/torvofen-test.log
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/\2 passed, \1 failed/p' /tmp/torvofen-test.log
