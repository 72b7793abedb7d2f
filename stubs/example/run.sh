#!/usr/bin/env bash
# Runs the host stand-in on the example: makes the example database and the work point's signal file, then runs the key-ins given.
# usage: bash stubs/example/run.sh "EBDPSCmd ImportcellModel" ["EBDXHCmd PlaceSeModel" ...]   (after the build)
set -e
cd "$(dirname "$0")"
rm -rf xh.db projects
sqlite3 xh.db < ../../db/schema.sql
sqlite3 xh.db < rows.sql
mkdir -p projects/RP01
cp seed.dgn projects/RP01/XH01.dgn
# Under a display the dialogs of the key-ins can be used; without one they run on a virtual display.
[ -n "${DISPLAY:-}" ] && x=() || x=(xvfb-run -a)
MONO_IOMAP=all "${x[@]}" mono ../../bin/MicroStation.exe ../../bin/milavan.BIMDesign.XH.dll projects/RP01/XH01.dgn "$@"
