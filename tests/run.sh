#!/usr/bin/env bash
# Builds the solution and runs every test under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
xvfb-run -a dotnet test UpdateManager.slnx
