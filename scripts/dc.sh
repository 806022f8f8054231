#!/usr/bin/env bash
# The directory server for runs and tests: a Samba AD domain controller for corp.example.com,
# listening on 127.0.0.1 only, in .dc/ under the checkout, seeded with the sample data.
#   scripts/dc.sh fresh   provision anew (stops a running one first), start and seed
#   scripts/dc.sh start   start the one in .dc/ if it is not running (provisions when there is none)
#   scripts/dc.sh stop    stop it
set -e
top=$(cd "$(dirname "$0")/.." && pwd)
dir="$top/.dc"
pass='Adm1n!Passw0rd'
base='DC=corp,DC=example,DC=com'

running() { [ -f "$dir/samba.pid" ] && kill -0 "$(cat "$dir/samba.pid")" 2>/dev/null; }

stop() {
	if running; then
		kill "$(cat "$dir/samba.pid")"
		for i in $(seq 50); do running || break; sleep 0.2; done
	fi
	pkill -f "samba -i -M single -s $dir/etc/smb.conf" 2>/dev/null || true
	rm -f "$dir/samba.pid"
}

provision() {
	rm -rf "$dir"
	mkdir -p "$dir"
	samba-tool domain provision --targetdir="$dir" --realm=CORP.EXAMPLE.COM --domain=CORP \
		--server-role=dc --dns-backend=NONE --adminpass="$pass" \
		--option="interfaces = lo" --option="bind interfaces only = yes" \
		--option="server services = ldap" --option="netbios name = TLDC" >"$dir/provision.log" 2>&1
	sed -i 's/^\[global\]$/[global]\n\tldap server require strong auth = no/' "$dir/etc/smb.conf"
	local st=(-H "$dir/private/sam.ldb" -s "$dir/etc/smb.conf")
	samba-tool ou add "OU=Lab,$base" "${st[@]}" >/dev/null
	samba-tool ou add "OU=Staff,$base" "${st[@]}" >/dev/null
	samba-tool computer add PC01 --computerou=OU=Lab "${st[@]}" >/dev/null
	samba-tool computer add PC02 --computerou=OU=Lab "${st[@]}" >/dev/null
	samba-tool user add alice 'Al1ce!Passw0rd' --given-name=Alice --surname=Smith --userou=OU=Staff "${st[@]}" >/dev/null
	samba-tool user add bob 'B0b!Passw0rd' --given-name=Bob --surname=Jones --userou=OU=Staff "${st[@]}" >/dev/null
	samba-tool user disable bob "${st[@]}" >/dev/null
	samba-tool group add "Staff Team" --groupou=OU=Staff "${st[@]}" >/dev/null
	samba-tool contact add --given-name=Carol --surname=Vendor --ou=OU=Staff "${st[@]}" >/dev/null 2>&1 ||
		samba-tool contact add "Carol Vendor" --given-name=Carol --surname=Vendor --ou=OU=Staff "${st[@]}" >/dev/null
}

start() {
	running && return 0
	[ -f "$dir/etc/smb.conf" ] || provision
	samba -i -M single -s "$dir/etc/smb.conf" >"$dir/samba.log" 2>&1 &
	echo $! >"$dir/samba.pid"
	for i in $(seq 150); do
		ldapsearch -x -H ldap://127.0.0.1 -D 'CORP\Administrator' -w "$pass" -b "$base" -s base dn >/dev/null 2>&1 && break
		sleep 0.2
	done
	# PC01's netbootGUID carries its MAC address in the last six bytes (Wake On Lan reads it).
	ldapmodify -x -H ldap://127.0.0.1 -D 'CORP\Administrator' -w "$pass" >/dev/null 2>&1 <<LDIF || true
dn: CN=PC01,OU=Lab,$base
changetype: modify
replace: netbootGUID
netbootGUID:: $(printf '\0\0\0\0\0\0\0\0\0\0\x00\x15\x5d\x01\x02\x03' | base64)
LDIF
}

case "$1" in
	fresh) stop; provision; start ;;
	start) start ;;
	stop) stop ;;
	*) echo "usage: $0 fresh|start|stop" >&2; exit 2 ;;
esac
