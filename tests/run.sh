#!/usr/bin/env bash
# Builds the solution and the Windows API stand-in, and runs every test under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
make -s -C stubs/WinApi
export MONO_IOMAP=all
export LD_LIBRARY_PATH="$PWD/stubs/WinApi/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
# One test collection at a time: Debian's Mono now and then crashes (SIGSEGV while loading classes)
# when several collections load types at once, which aborts the whole run.
xvfb-run -a dotnet test UpdateManager.slnx -- xUnit.ParallelizeTestCollections=false
