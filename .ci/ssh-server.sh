#!/usr/bin/env bash
# SFTP/SCP test server: Debian's openssh-server with its own config and host keys, listening on
# 127.0.0.1:2222 only; local user sshtest (password sshtest) with an RSA key pair in PEM form.
# Idempotent; run as root. Tests read SSH_HOST/SSH_PORT/SSH_USER/SSH_PASS/SSH_KEY (defaults below).
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive

DIR=/etc/ssh-test
PORT=2222
USER_NAME=sshtest
KEY=$DIR/sshtest_rsa

if [ ! -x /usr/sbin/sshd ]; then
  # Keep the package from starting the system-wide sshd on port 22.
  policy_added=0
  if [ ! -e /usr/sbin/policy-rc.d ]; then
    printf '#!/bin/sh\nexit 101\n' > /usr/sbin/policy-rc.d
    chmod +x /usr/sbin/policy-rc.d
    policy_added=1
  fi
  apt-get install -y -qq openssh-server > /dev/null
  if [ "$policy_added" = 1 ]; then
    rm -f /usr/sbin/policy-rc.d
  fi
fi

mkdir -p "$DIR" /run/sshd
chmod 755 "$DIR"
for type in rsa ecdsa ed25519; do
  [ -f "$DIR/ssh_host_${type}_key" ] || ssh-keygen -q -t "$type" -N '' -f "$DIR/ssh_host_${type}_key"
done

echo "Dalratra SSH test server" > "$DIR/banner"
cat > "$DIR/sshd_config" <<EOF
Port $PORT
ListenAddress 127.0.0.1
HostKey $DIR/ssh_host_rsa_key
HostKey $DIR/ssh_host_ecdsa_key
HostKey $DIR/ssh_host_ed25519_key
PidFile /run/sshd-test.pid
LogLevel INFO
PasswordAuthentication yes
PubkeyAuthentication yes
KbdInteractiveAuthentication no
UsePAM no
PermitRootLogin no
AllowUsers $USER_NAME
AuthorizedKeysFile .ssh/authorized_keys
Banner $DIR/banner
Subsystem sftp internal-sftp
EOF

if ! id "$USER_NAME" > /dev/null 2>&1; then
  useradd -m -s /bin/bash "$USER_NAME"
fi
echo "$USER_NAME:$USER_NAME" | chpasswd
HOME_DIR=$(getent passwd "$USER_NAME" | cut -d: -f6)

[ -f "$KEY" ] || ssh-keygen -q -t rsa -b 2048 -m PEM -N '' -C "$USER_NAME" -f "$KEY"
chmod 644 "$KEY.pub"
chmod 600 "$KEY"
install -d -m 700 -o "$USER_NAME" -g "$USER_NAME" "$HOME_DIR/.ssh"
install -m 600 -o "$USER_NAME" -g "$USER_NAME" "$KEY.pub" "$HOME_DIR/.ssh/authorized_keys"

/usr/sbin/sshd -t -f "$DIR/sshd_config"
if [ -f /run/sshd-test.pid ] && kill -0 "$(cat /run/sshd-test.pid)" 2> /dev/null; then
  # Already running: reload the config written above.
  kill -HUP "$(cat /run/sshd-test.pid)"
  sleep 1
else
  /usr/sbin/sshd -f "$DIR/sshd_config" -E /var/log/sshd-test.log
fi

for _ in $(seq 1 50); do
  if (exec 3<> /dev/tcp/127.0.0.1/$PORT) 2> /dev/null; then
    echo "sshd up on 127.0.0.1:$PORT (user $USER_NAME, password $USER_NAME, SSH_KEY=$KEY)"
    exit 0
  fi
  sleep 0.2
done
echo "sshd did not start; see /var/log/sshd-test.log" >&2
exit 1
