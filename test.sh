#!/usr/bin/env bash
set -euo pipefail
cd "$(dirname "$0")"
db/start.sh
dotnet test telmeRex.sln
