#!/usr/bin/env bash
# Builds the whole solution and runs every test under Mono (UI tests need a display: xvfb-run).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Novapoint.sln
if [ -f tests/Tests.csproj ]; then
    runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3" -name xunit.console.exe -path '*net48*' | head -1)
    MONO_IOMAP=all xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -parallel none
fi
