#!/usr/bin/env bash
# Builds the modem-line shim and the solution.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p stubs/ptyshim/bin
gcc -shared -fPIC -Wall -o stubs/ptyshim/bin/ptyshim.so stubs/ptyshim/ptyshim.c -ldl
dotnet build Radio.slnx
