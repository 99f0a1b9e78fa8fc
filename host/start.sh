#!/usr/bin/env bash
# The start with its stand-in servers: builds, starts the stand-in sign-in service, backend and update server on 127.0.0.1,
# runs the program from host/ (arguments are passed on), and stops the servers when it quits.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Studio.sln -v:q -nologo
dotnet stubs/Servers/SignIn/bin/Debug/net10.0/Studio.Stubs.SignIn.dll & signin=$!
dotnet stubs/Servers/Backend/bin/Debug/net10.0/Studio.Stubs.Backend.dll & backend=$!
dotnet stubs/Servers/Updates/bin/Debug/net10.0/Studio.Stubs.Updates.dll & updates=$!
trap 'kill $signin $backend $updates 2>/dev/null' EXIT
sleep 3
cd host && dotnet run --no-build -- "$@"
