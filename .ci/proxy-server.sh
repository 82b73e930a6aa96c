#!/bin/sh
# Starts the proxies for the FTP proxy tests on 127.0.0.1 (Debian's dante-server, tinyproxy and
# OpenSSH). Idempotent; run as root. Exits 0 when all listeners answer.
#   127.0.0.1:1080  SOCKS4/5, no authentication (CONNECT and BIND) - dante
#   127.0.0.1:1081  SOCKS5 with user name/password: sockstest / sockstest (a local system user) - dante
#   127.0.0.1:1082  SOCKS4/4A/5 - OpenSSH's `ssh -D` (dante 1.4 has no SOCKS4A host names), over an
#                   `sshd -i` of its own that the client starts as its ProxyCommand
#   127.0.0.1:8888  HTTP CONNECT with Basic authentication: proxy / proxy - tinyproxy
# Tests read SOCKS_PORT, SOCKS_AUTH_PORT, SOCKS4A_PORT, SOCKS_USER, SOCKS_PASS, HTTP_PROXY_PORT,
# HTTP_PROXY_USER, HTTP_PROXY_PASS (defaults as above).
set -e

DIR=/etc/proxy-test

command -v danted >/dev/null 2>&1 || apt-get install -y -qq dante-server >/dev/null
command -v tinyproxy >/dev/null 2>&1 || apt-get install -y -qq tinyproxy >/dev/null
if [ ! -x /usr/sbin/sshd ] || ! command -v ssh >/dev/null 2>&1; then
	# Keep the package from starting the system-wide sshd.
	policy_added=0
	if [ ! -e /usr/sbin/policy-rc.d ]; then
		printf '#!/bin/sh\nexit 101\n' > /usr/sbin/policy-rc.d
		chmod +x /usr/sbin/policy-rc.d
		policy_added=1
	fi
	apt-get install -y -qq openssh-server openssh-client >/dev/null
	[ "$policy_added" = 1 ] && rm -f /usr/sbin/policy-rc.d
fi

# dante's user name method checks the system password database; ssh -D logs in as this user too.
if ! id sockstest >/dev/null 2>&1; then
	useradd -M -d /nonexistent -s /usr/sbin/nologin sockstest
fi
echo 'sockstest:sockstest' | chpasswd

mkdir -p "$DIR"
dante_conf() {
	cat <<EOF
logoutput: /tmp/danted-$1.log
internal: 127.0.0.1 port = $1
external: 127.0.0.1
clientmethod: none
socksmethod: $2
user.privileged: root
user.unprivileged: nobody
client pass {
	from: 127.0.0.0/8 to: 0.0.0.0/0
}
socks pass {
	from: 0.0.0.0/0 to: 0.0.0.0/0
	command: bind connect bindreply
}
EOF
}
dante_conf 1080 none > "$DIR/danted-1080.conf"
dante_conf 1081 username > "$DIR/danted-1081.conf"

cat > "$DIR/tinyproxy.conf" <<EOF
User nobody
Group nogroup
Port 8888
Listen 127.0.0.1
Timeout 600
LogFile "/tmp/tinyproxy.log"
LogLevel Info
PidFile "/tmp/tinyproxy.pid"
MaxClients 50
Allow 127.0.0.1
BasicAuth proxy proxy
DisableViaHeader Yes
EOF

# ssh -D: its own host key, client key and sshd config; sshd runs for the one connection (-i).
mkdir -p /run/sshd
[ -f "$DIR/ssh_host_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$DIR/ssh_host_key"
[ -f "$DIR/socks_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$DIR/socks_key"
cp "$DIR/socks_key.pub" "$DIR/socks_authorized_keys"
cat > "$DIR/sshd_config" <<EOF
HostKey $DIR/ssh_host_key
AuthorizedKeysFile $DIR/socks_authorized_keys
AllowUsers sockstest
PasswordAuthentication no
KbdInteractiveAuthentication no
UsePAM no
AllowTcpForwarding yes
PidFile none
LogLevel ERROR
EOF

listening() {
	# True when something listens on 127.0.0.1:$1.
	port_hex=$(printf '%04X' "$1")
	grep -q "0100007F:$port_hex 00000000:0000 0A" /proc/net/tcp 2>/dev/null
}

for port in 1080 1081; do
	listening $port || danted -D -f "$DIR/danted-$port.conf" -p "/tmp/danted-$port.pid"
done
listening 1082 || ssh -f -N -D 127.0.0.1:1082 -i "$DIR/socks_key" \
	-o "ProxyCommand=/usr/sbin/sshd -i -f $DIR/sshd_config" -o StrictHostKeyChecking=no \
	-o UserKnownHostsFile=/dev/null -o BatchMode=yes -o LogLevel=ERROR -o ExitOnForwardFailure=yes \
	sockstest@localhost
touch /tmp/tinyproxy.log
chown nobody /tmp/tinyproxy.log
listening 8888 || tinyproxy -c "$DIR/tinyproxy.conf"

for i in $(seq 1 50); do
	if listening 1080 && listening 1081 && listening 1082 && listening 8888; then
		break
	fi
	sleep 0.2
done
listening 1080 && listening 1081 && listening 1082 && listening 8888 || { echo "proxies did not start" >&2; exit 1; }
echo "proxies: SOCKS 127.0.0.1:1080 (no auth), SOCKS5 127.0.0.1:1081 (sockstest/sockstest), SOCKS4A 127.0.0.1:1082, HTTP CONNECT 127.0.0.1:8888 (proxy/proxy)"
