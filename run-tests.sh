#!/usr/bin/env bash
# Installs what is missing (Debian's Mono, Xvfb), builds every project and runs every test.
set -euo pipefail
cd "$(dirname "$0")"

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb xauth)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

dotnet build Backend.sln -nologo -v quiet
dotnet test tests/Tests.csproj --no-build -nologo
