#!/bin/sh
# Starts Debian's ftp-proxy on 127.0.0.1:2100 for the FTP "User" proxy test: the client logs in
# to it as USER user@host:port and it relays to that server. Idempotent; run as root. Exits 0
# when it listens. Tests read FTP_PROXY_PORT (default 2100).
set -e

DIR=/etc/proxy-test
PORT=2100

command -v ftp-proxy >/dev/null 2>&1 || [ -x /usr/sbin/ftp-proxy ] || apt-get install -y -qq ftp-proxy >/dev/null

mkdir -p "$DIR"
# ForceMagicUser: the target always comes from the login name; the destination (nothing listens
# on port 1) is only what the program requires to start.
cat > "$DIR/ftp-proxy.conf" <<EOF
[-Global-]
ServerType		standalone
Listen			127.0.0.1
Port			$PORT
ForceMagicUser		yes
DestinationAddress	127.0.0.1
DestinationPort		1
User			nobody
Group			nogroup
PidFile			/tmp/ftp-proxy.pid
LogDestination		/tmp/ftp-proxy.log
EOF

listening() {
	grep -q "0100007F:$(printf '%04X' "$1") 00000000:0000 0A" /proc/net/tcp 2>/dev/null
}

listening $PORT || /usr/sbin/ftp-proxy -d -f "$DIR/ftp-proxy.conf"
for i in $(seq 1 50); do
	listening $PORT && break
	sleep 0.2
done
listening $PORT || { echo "ftp-proxy did not start" >&2; exit 1; }
echo "ftp-proxy: 127.0.0.1:$PORT (USER user@host:port)"
