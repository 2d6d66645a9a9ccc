#!/usr/bin/env bash
# Builds the solution and runs every test under mono, each run with its own emulated registry and HOME.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build K3CloudAssistant.sln -c Release -nologo -v q
tmp=$(mktemp -d)
mkdir -p "$tmp/home" "$tmp/registry"
cd tests/bin/Release/net48
HOME="$tmp/home" MONO_IOMAP=all MONO_REGISTRY_PATH="$tmp/registry" \
  mono xunit.console.exe K3CloudAssistant.Common.Tests.dll -noappdomain -parallel none "$@"
