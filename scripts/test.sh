#!/usr/bin/env bash
# Builds everything and runs all tests, starting what the tests need and stopping it afterwards.
set -u
cd "$(dirname "$0")/.."

dotnet build TalreFen.sln || exit 1
dotnet test TalreFen.sln --no-build
