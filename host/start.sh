#!/usr/bin/env bash
# The start with its stand-in servers: builds, starts the stand-in sign-in service, backend and update server on 127.0.0.1,
# runs the program from host/ (arguments are passed on), and stops the servers when it quits. The sign-in service keeps
# its signing key and refresh tokens in the run's folder (--root DIR, from host/, or host/run).
set -euo pipefail
cd "$(dirname "$0")/.."
root=run
for ((i = 1; i < $#; i++)); do [ "${!i}" = --root ] && j=$((i + 1)) && root=${!j}; done
dotnet build Studio.sln -v:q -nologo
dotnet stubs/Servers/SignIn/bin/Debug/net10.0/Studio.Stubs.SignIn.dll 5443 5480 "$(cd host && mkdir -p "$root" && cd "$root" && pwd)" & signin=$!
dotnet stubs/Servers/Backend/bin/Debug/net10.0/Studio.Stubs.Backend.dll & backend=$!
dotnet stubs/Servers/Updates/bin/Debug/net10.0/Studio.Stubs.Updates.dll & updates=$!
trap 'kill $signin $backend $updates 2>/dev/null' EXIT
sleep 3
cd host && dotnet run --no-build -- "$@"
