#!/usr/bin/env bash
# Starts the stand-in services on this machine: Azurite (blob storage, port 10000, with the containers the
# processor expects) and the server stand-in (port 5080). Their process ids go to .run/services.pids;
# "services.sh stop" ends those processes.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
run="$here/../.run"
mkdir -p "$run"
if [ "${1:-start}" = stop ]; then
  [ -f "$run/services.pids" ] && kill $(cat "$run/services.pids") 2>/dev/null || true
  rm -f "$run/services.pids"
  exit 0
fi
[ -d "$here/node_modules/azurite" ] || (cd "$here" && npm install --no-audit --no-fund >/dev/null)
"$here/node_modules/.bin/azurite-blob" --silent --skipApiVersionCheck --location "$run/azurite" --blobHost 127.0.0.1 --blobPort 10000 >"$run/azurite.log" 2>&1 &
echo $! >> "$run/services.pids"
rm -rf "$run/serverdata"
node "$here/server.js" 5080 "$here/products.json" "$run/serverdata" >"$run/server.log" 2>&1 &
echo $! >> "$run/services.pids"
for port in 10000 5080; do
  for i in $(seq 1 100); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
done
node "$here/containers.js"
echo "stand-in services running: blob storage on 127.0.0.1:10000, server on 127.0.0.1:5080"
