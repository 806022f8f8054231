#!/usr/bin/env bash
# Runs a command with what the program needs here: the directory server's account for the ADSI
# stand-in, MONO_IOMAP, the stand-ins' settings, stubs/bin on PATH, and a display (Xvfb when
# there is none).
top=$(cd "$(dirname "$0")/.." && pwd)
export ADSI_SERVER=127.0.0.1
export ADSI_USER='CORP\Administrator'
export ADSI_PASSWORD='Adm1n!Passw0rd'
export MONO_IOMAP=all
export WOL_BROADCAST=127.0.0.1
export PATH="$top/stubs/bin:$PATH"
# The installer's key HKLM\SOFTWARE\TELDARA Software\WinRadar_v2 LogDirectory (the Bulk User
# Update log folder), written where Mono's registry emulation keeps HKLM: here .run/registry.
export MONO_REGISTRY_PATH="$top/.run/registry"
key="$MONO_REGISTRY_PATH/LocalMachine/software/teldara software/winradar_v2"
mkdir -p "$top/.run/logs" "$key"
printf '<values>\n<value name="LogDirectory" type="string">%s</value>\n</values>\n' "$top/.run/logs" >"$key/values.xml"
xvfb=
if [ -z "$DISPLAY" ]; then
	for n in $(seq 90 99); do [ -e /tmp/.X11-unix/X$n ] || [ -e /tmp/.X$n-lock ] || break; done
	Xvfb :$n -screen 0 1280x1024x24 >/dev/null 2>&1 &
	xvfb=$!
	export DISPLAY=:$n
	for i in $(seq 50); do [ -e /tmp/.X11-unix/X$n ] && break; sleep 0.1; done
fi
"$@"
rc=$?
[ -n "$xvfb" ] && kill $xvfb 2>/dev/null
exit $rc
