#!/usr/bin/env bash
# Starts the services on a fresh database, builds everything and runs all tests.
set -euo pipefail
cd "$(dirname "$0")"
./services.sh --fresh
dotnet build GARLAVEX.Archives.slnx -nologo -v q
dotnet test GARLAVEX.Archives.slnx --no-build -nologo
