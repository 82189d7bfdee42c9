#!/usr/bin/env bash
# Builds the solution and runs every test, with the modem-line shim preloaded.
set -euo pipefail
cd "$(dirname "$0")"
bash build.sh
LD_PRELOAD="$PWD/stubs/ptyshim/bin/ptyshim.so" dotnet test Radio.slnx --no-build
