#!/bin/sh
# Starts the FTP test servers on 127.0.0.1 (Debian's vsftpd), for the FTP library's tests and tries.
# Idempotent; run as root. Exits 0 when both listeners answer.
#   127.0.0.1:2121  plain FTP + explicit TLS (AUTH TLS)
#   127.0.0.1:9990  implicit TLS
#   passive ports 30000-30100, user ftptest / password ftptest, home /srv/ftptest
# Tests read FTP_HOST, FTP_PORT, FTP_IMPLICIT_PORT, FTP_USER, FTP_PASS (defaults as above).
set -e

DIR=/etc/vsftpd-test
HOME_DIR=/srv/ftptest

command -v vsftpd >/dev/null 2>&1 || apt-get install -y -qq vsftpd openssl >/dev/null
command -v openssl >/dev/null 2>&1 || apt-get install -y -qq openssl >/dev/null

# Local test user with a writable home.
if ! id ftptest >/dev/null 2>&1; then
	useradd -d "$HOME_DIR" -s /bin/sh ftptest
fi
echo 'ftptest:ftptest' | chpasswd
mkdir -p "$HOME_DIR"
chown ftptest:ftptest "$HOME_DIR"
chmod 755 "$HOME_DIR"
# vsftpd's PAM service checks /etc/shells for the user's shell.
grep -qx /bin/sh /etc/shells || echo /bin/sh >> /etc/shells
mkdir -p /var/run/vsftpd/empty

# Self-signed certificate (CN localhost, SAN localhost and 127.0.0.1).
mkdir -p "$DIR"
if [ ! -f "$DIR/vsftpd.pem" ]; then
	openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
		-addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
		-keyout "$DIR/vsftpd.key" -out "$DIR/vsftpd.crt" 2>/dev/null
	cat "$DIR/vsftpd.crt" "$DIR/vsftpd.key" > "$DIR/vsftpd.pem"
	chmod 600 "$DIR/vsftpd.pem" "$DIR/vsftpd.key"
fi

common() {
	cat <<EOF
listen=YES
listen_ipv6=NO
listen_address=127.0.0.1
background=YES
anonymous_enable=NO
local_enable=YES
write_enable=YES
local_umask=022
chroot_local_user=NO
pasv_enable=YES
pasv_min_port=30000
pasv_max_port=30100
pasv_address=127.0.0.1
port_enable=YES
connect_from_port_20=NO
seccomp_sandbox=NO
isolate=NO
isolate_network=NO
pam_service_name=vsftpd
secure_chroot_dir=/var/run/vsftpd/empty
use_localtime=NO
xferlog_enable=YES
xferlog_std_format=NO
log_ftp_protocol=YES
ssl_enable=YES
allow_anon_ssl=NO
force_local_logins_ssl=NO
force_local_data_ssl=NO
require_ssl_reuse=NO
ssl_ciphers=HIGH
ssl_tlsv1=YES
ssl_sslv2=NO
ssl_sslv3=NO
rsa_cert_file=$DIR/vsftpd.crt
rsa_private_key_file=$DIR/vsftpd.key
EOF
}

{ common; echo "listen_port=2121"; echo "vsftpd_log_file=/tmp/vsftpd-2121.log"; } > "$DIR/plain.conf"
{ common; echo "listen_port=9990"; echo "implicit_ssl=YES"; echo "vsftpd_log_file=/tmp/vsftpd-9990.log"; } > "$DIR/implicit.conf"

listening() {
	# True when something listens on 127.0.0.1:$1.
	port_hex=$(printf '%04X' "$1")
	grep -q "0100007F:$port_hex 00000000:0000 0A" /proc/net/tcp 2>/dev/null
}

for conf in plain implicit; do
	case $conf in plain) port=2121 ;; implicit) port=9990 ;; esac
	if ! listening $port; then
		vsftpd "$DIR/$conf.conf"
	fi
done

for i in $(seq 1 50); do
	if listening 2121 && listening 9990; then
		break
	fi
	sleep 0.2
done
listening 2121 && listening 9990 || { echo "vsftpd did not start" >&2; exit 1; }
echo "vsftpd: 127.0.0.1:2121 (plain+explicit TLS), 127.0.0.1:9990 (implicit TLS); user ftptest/ftptest; home $HOME_DIR"
