#!/bin/sh
# Runs the program against stand-ins for its hardware: the simulated servo drive (stubs/DriveSim),
# reachable through an SLCAN pseudo-terminal linked as a serial port and through the stand-in
# libControlCANFD.so (CX adapter); the stand-ins stop when the program exits.
# Usage: stubs/run-with-standins.sh [program arguments...]
# Environment: IMOTION_EXE (program, default Bravevia.IMotion.CAN/bin/Debug/Bravevia.IMotion.CAN.exe),
#   DRIVESIM_PTY_LINK (/dev/ttyACM9; "none" = no SLCAN), DRIVESIM_CX_ADDR (127.0.0.1:29536; "none" = no CX),
#   DRIVESIM_NODE (1), DRIVESIM_MODEL (CDA042), DRIVESIM_ARGS (more simulator arguments, e.g. --verbose),
#   DRIVESIM_LOG (simulator output file), CXSIM_TYPE (41), CXSIM_SERIAL, CXSIM_CHANNEL (0).
set -eu
HERE=$(cd "$(dirname "$0")" && pwd)
ROOT=$(dirname "$HERE")
EXE=${IMOTION_EXE:-$ROOT/Bravevia.IMotion.CAN/bin/Debug/Bravevia.IMotion.CAN.exe}
SIM=$HERE/DriveSim/bin/Debug/DriveSim.exe
export DRIVESIM_PTY_LINK="${DRIVESIM_PTY_LINK:-/dev/ttyACM9}"
export DRIVESIM_CX_ADDR="${DRIVESIM_CX_ADDR:-127.0.0.1:29536}"
LOG=${DRIVESIM_LOG:-${TMPDIR:-/tmp}/drivesim.$$.log}

[ -f "$EXE" ] || { echo "program not built: $EXE" >&2; exit 1; }
make -s -C "$HERE/native"
if [ ! -f "$SIM" ] || [ -n "$(find "$HERE/DriveSim" -maxdepth 1 \( -name '*.cs' -o -name '*.csproj' \) -newer "$SIM")" ]; then
  dotnet build "$HERE/DriveSim/DriveSim.csproj" -nologo -v q >&2
fi

# shellcheck disable=SC2086
mono "$SIM" ${DRIVESIM_ARGS:-} >"$LOG" 2>&1 &
SIM_PID=$!
cleanup() {
  kill "$SIM_PID" 2>/dev/null || true
  wait "$SIM_PID" 2>/dev/null || true
  if [ "$DRIVESIM_PTY_LINK" != none ] && [ -L "$DRIVESIM_PTY_LINK" ]; then
    rm -f "$DRIVESIM_PTY_LINK" 2>/dev/null || sudo -n rm -f "$DRIVESIM_PTY_LINK" 2>/dev/null || true
  fi
}
trap cleanup EXIT
trap 'exit 130' INT TERM

i=0
until grep -q '^READY' "$LOG" 2>/dev/null; do
  i=$((i + 1))
  if [ $i -gt 150 ] || ! kill -0 "$SIM_PID" 2>/dev/null; then
    cat "$LOG" >&2; echo "drive stand-in did not start" >&2; exit 1
  fi
  sleep 0.1
done
# The simulator links the pty itself when it may write there; otherwise try sudo.
PTS=$(sed -n 's/^PTY \([^ ]*\) .*/\1/p' "$LOG")
if [ -n "$PTS" ] && [ "$(readlink "$DRIVESIM_PTY_LINK" 2>/dev/null || true)" != "$PTS" ]; then
  sudo -n ln -sfn "$PTS" "$DRIVESIM_PTY_LINK" 2>/dev/null \
    || echo "warning: cannot link $DRIVESIM_PTY_LINK -> $PTS (needs root); SLCAN will not be found" >&2
fi
sed 's/^/drive stand-in: /' "$LOG" >&2
echo "drive stand-in: log $LOG" >&2

RUN=""
[ -n "${DISPLAY:-}" ] || RUN="xvfb-run -a"
cd "$(dirname "$EXE")"
status=0
$RUN env MONO_IOMAP=all \
  LD_PRELOAD="$HERE/native/libptyshim.so${LD_PRELOAD:+:$LD_PRELOAD}" \
  LD_LIBRARY_PATH="$HERE/native${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" \
  mono "$EXE" "$@" || status=$?
exit $status
