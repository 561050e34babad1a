#!/usr/bin/env bash
# Starts the program: MariaDB with the schema loaded once into database torvofen, the grouper
# stand-in on the port of the vestiging's GrouperURL, then TorvoFen.exe under Mono, on $DISPLAY or
# else under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
bash scripts/prepare.sh torvofen
dotnet build -v q -nologo stubs/GrouperService/GrouperService.csproj
dotnet build -v q -nologo TorvoFen.csproj
CONNECT=$(sed -n 's/.*key="ConnectString" value="\([^"]*\)".*/\1/p' src/TorvoFen/App.config)
URL=$(mysql -uroot -N torvofen -e "select GrouperURL from BSccVestigingen where VestigingNummer = 2")
PORT=$(echo "$URL" | sed -n 's|^http://127\.0\.0\.1:\([0-9]*\)/.*|\1|p')
mono stubs/GrouperService/bin/Debug/net48/GrouperService.exe "$PORT" "$CONNECT" > /tmp/torvofen-grouper.log 2>&1 &
STUB=$!
trap 'kill $STUB 2>/dev/null || true' EXIT
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then
  mono bin/Debug/net48/TorvoFen.exe
else
  xvfb-run -a mono bin/Debug/net48/TorvoFen.exe
fi
