#!/usr/bin/env bash
# Starts the services, then runs the host with one API call: ./start.sh <api-code> '<params json>' ['<body json>']
set -euo pipefail
cd "$(dirname "$0")"
./services.sh >/dev/null
dotnet build host/GARLAVEX.Archives.Host.csproj -nologo -v q >/dev/null
exec dotnet host/bin/Debug/net10.0/GARLAVEX.Archives.Host.dll "$@"
