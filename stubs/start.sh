#!/usr/bin/env bash
# Starts the app the way its users do, against the chat service replacement: the service on
# 127.0.0.1:5080, then the launcher, which opens MainActivity on the Android stand-in.
# Lines typed act as the device's buttons: "back", and "open" (the app's icon).
set -euo pipefail
cd "$(dirname "$0")/.."
for project in stubs/ChatService stubs/Launcher; do
	out=$(dotnet build "$project" -nologo -v q 2>&1) || { echo "$out"; exit 1; }
done
set -m
dotnet run --project stubs/ChatService --no-build -- --urls http://127.0.0.1:5080 &
service=$!
set +m
trap 'kill -- -$service 2>/dev/null' EXIT
for _ in $(seq 150); do (echo > /dev/tcp/127.0.0.1/5080) 2>/dev/null && break; sleep 0.2; done
CHATAPP_API_BASE_URL='http://127.0.0.1:5080/{0}' dotnet stubs/Launcher/bin/Debug/net10.0/Launcher.dll
