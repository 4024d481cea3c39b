#!/usr/bin/env bash
# Builds everything and runs all tests, starting what the tests need and stopping it afterwards.
set -u
cd "$(dirname "$0")/.."

dotnet build TalreFen.sln || exit 1

mono stubs/AppServer/bin/Debug/net48/AppServer.exe stubs/data > /tmp/appserver.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 1 50); do grep -q ready /tmp/appserver.log && break; sleep 0.2; done

dotnet test TalreFen.sln --no-build
