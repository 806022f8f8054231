#!/usr/bin/env bash
# Runs a command with what the program needs here: the directory server's account for the ADSI
# stand-in, MONO_IOMAP, the stand-ins' settings, stubs/bin on PATH, and a display (Xvfb when
# there is none).
top=$(cd "$(dirname "$0")/.." && pwd)
export ADSI_SERVER=127.0.0.1
export ADSI_USER='CORP\Administrator'
export ADSI_PASSWORD='Adm1n!Passw0rd'
export MONO_IOMAP=all
export PATH="$top/stubs/bin:$PATH"
xvfb=
if [ -z "$DISPLAY" ]; then
	for n in $(seq 90 99); do [ -e /tmp/.X11-unix/X$n ] || break; done
	Xvfb :$n -screen 0 1280x1024x24 >/dev/null 2>&1 &
	xvfb=$!
	export DISPLAY=:$n
	for i in $(seq 50); do [ -e /tmp/.X11-unix/X$n ] && break; sleep 0.1; done
fi
"$@"
rc=$?
[ -n "$xvfb" ] && kill $xvfb 2>/dev/null
exit $rc
