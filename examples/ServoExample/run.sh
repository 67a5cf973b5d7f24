#!/usr/bin/env bash
# Builds and runs the servo example against the stand-ins in stubs/ServoSim (drive and power supply on ptys).
# Linking the ptys under /dev needs root. Ports: SERVOSIM_LINK (/dev/ttyS40), SERVOSIM_PSU_LINK (/dev/ttyS41).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"; root="$here/../.."
export SERVOSIM_LINK="${SERVOSIM_LINK:-/dev/ttyS40}" SERVOSIM_PSU_LINK="${SERVOSIM_PSU_LINK:-/dev/ttyS41}"
make -s -C "$root/stubs/native" libptyshim.so
dotnet build "$root/stubs/ServoSim/ServoSim.csproj" -nologo -v q
dotnet build "$here/ServoExample.csproj" -nologo -v q
log=$(mktemp)
mono "$root/stubs/ServoSim/bin/Debug/ServoSim.exe" >"$log" 2>&1 &
sim=$!
trap 'kill $sim 2>/dev/null; rm -f "$log"' EXIT
for _ in $(seq 50); do grep -q READY "$log" && break; sleep 0.2; done
cat "$log"
cd "$here/bin/Debug"
LD_PRELOAD="$root/stubs/native/libptyshim.so" MONO_IOMAP=all mono ServoExample.exe "$SERVOSIM_LINK" "$SERVOSIM_PSU_LINK"
