#!/usr/bin/env bash
# Starts a program of this project with its stand-ins, in run/NAME:
#   bash start.sh dabradio    the module stand-in, then the DABRadio example
#   bash start.sh hdradio     the front-end stand-in with the HD Radio plug-in, commands on stdin
#   bash start.sh venice5     the module stand-in, then the front-end stand-in with the Venice5
#                             plug-in on COM3, commands on stdin
#   bash start.sh mixer       the SYRETIA mixer example on the Core Audio stand-in
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
name=${1:?"usage: bash start.sh dabradio|hdradio|venice5|mixer"}
bash "$root/build.sh" >/dev/null
mkdir -p "$root/run/$name"
cd "$root/run/$name"
export LD_PRELOAD="$root/stubs/ptyshim/bin/ptyshim.so"
dll() { echo "$root/$1/bin/Debug/net10.0/$(basename "$1").dll"; }

# Starts the module stand-in on COM3 here and waits for its link.
module() {
    rm -f COM3
    dotnet "$(dll stubs/Venice5Module)" 3 &
    trap "kill $!" EXIT
    until [ -e COM3 ]; do sleep 0.1; done
}

case "$name" in
    dabradio)
        module
        dotnet "$(dll examples/DABRadioExample)"
        ;;
    hdradio)
        { echo "set radioport ${HDRADIOCOMM_PORT:-1}"; cat; } | dotnet "$(dll stubs/RoadRunner)" HDRadio
        ;;
    venice5)
        module
        { echo "set radioport 3"; cat; } | dotnet "$(dll stubs/RoadRunner)" Venice5
        ;;
    mixer)
        dotnet "$(dll examples/MixerExample)"
        ;;
    *)
        echo "unknown program: $name" >&2
        exit 2
        ;;
esac
