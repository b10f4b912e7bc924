#!/usr/bin/env bash
# Installs what is missing (Debian's Mono, Xvfb, the mail and file-transfer servers), builds every
# project, starts the stand-ins and servers and runs every test.
set -euo pipefail
cd "$(dirname "$0")"

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb xauth)
command -v update-ca-certificates >/dev/null || need+=(ca-certificates)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

dotnet build Backend.sln -nologo -v quiet
dotnet build stubs/WebApis -nologo -v quiet -o out/stubs/WebApis

# The web services' stand-in: an HTTP proxy on 127.0.0.1 whose TLS certificates come from a local
# test CA, trusted by the machine and by Mono. Tests reach it through the program's proxy setting.
# WEBAPIS_PROXY and WEBAPIS_CA may name another port and CA folder (a second checkout beside this one).
export WEBAPIS_PROXY=${WEBAPIS_PROXY:-127.0.0.1:8877}
ca=${WEBAPIS_CA:-out/ca}
port=${WEBAPIS_PROXY##*:}
dotnet out/stubs/WebApis/WebApis.dll make-ca "$ca" >/dev/null
if ! cmp -s "$ca/ca.crt" /usr/local/share/ca-certificates/backend-webapis-test-ca.crt; then
    cp "$ca/ca.crt" /usr/local/share/ca-certificates/backend-webapis-test-ca.crt
    update-ca-certificates >/dev/null 2>&1
    cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
fi
dotnet out/stubs/WebApis/WebApis.dll "$port" "$ca" > out/webapis.log 2>&1 &
webapis=$!
trap 'kill $webapis 2>/dev/null || true' EXIT
for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done

# The MongoDB stand-in (stubs/MongoServer): a MongoDB wire-protocol server on 127.0.0.1 over its own
# data file. MONGOSERVER may name another port; the tests read it. It stops with the WebApis stand-in.
export MONGOSERVER=${MONGOSERVER:-127.0.0.1:27821}
dotnet build stubs/MongoServer -nologo -v quiet -o out/stubs/MongoServer
dotnet out/stubs/MongoServer/MongoServer.dll "${MONGOSERVER##*:}" > out/mongoserver.log 2>&1 &
mongoserver=$!
trap 'kill $webapis $mongoserver 2>/dev/null || true' EXIT
for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/${MONGOSERVER##*:}) 2>/dev/null && break; sleep 0.2; done

# ---- Mail and file-transfer servers (for the IMAP, POP3, Notification and FTP/SFTP connectors) ----
# Debian's servers, each a private instance on 127.0.0.1 with its own config and port, for a
# throwaway user: dovecot (IMAP, POP3), aiosmtpd (SMTP, delivering into that user's Maildir), vsftpd
# (FTP), openssh's sshd (SFTP). Each run stops what the last run left, empties the mailbox and the
# FTP folder, and starts them anew; they stop when the tests end. The tests read MAILFTP_*.
mneed=()
command -v dovecot >/dev/null || mneed+=(dovecot-imapd dovecot-pop3d)
[ -x /usr/bin/aiosmtpd ] || mneed+=(python3-aiosmtpd)
[ -x /usr/sbin/vsftpd ] || mneed+=(vsftpd)
[ -x /usr/sbin/sshd ] || mneed+=(openssh-server)
if [ ${#mneed[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends "${mneed[@]}" >/dev/null
fi
export MAILFTP_HOST=127.0.0.1 MAILFTP_USER=backendtest MAILFTP_PASSWORD=backend-test-pw
export MAILFTP_IMAP=10143 MAILFTP_POP3=10110 MAILFTP_SMTP=10025 MAILFTP_FTP=10021 MAILFTP_SFTP=10022
export MAILFTP_HOME=/home/$MAILFTP_USER MAILFTP_MAILDIR=/home/$MAILFTP_USER/Maildir
run=/run/backend-mailftp
stop_mailftp() {
    for f in "$run"/*.pid; do
        [ -f "$f" ] || continue
        p=$(cat "$f"); kill "$p" 2>/dev/null || true
        for _ in $(seq 50); do s=$(ps -o stat= -p "$p" 2>/dev/null || true); { [ -z "$s" ] || [[ $s == Z* ]]; } && break; sleep 0.1; done
        rm -f "$f"
    done
    rm -f "$run/dovecot/master.pid"
}
mkdir -p "$run" /run/sshd /var/run/vsftpd/empty
stop_mailftp
id "$MAILFTP_USER" >/dev/null 2>&1 || useradd -m -s /bin/bash "$MAILFTP_USER"
echo "$MAILFTP_USER:$MAILFTP_PASSWORD" | chpasswd
rm -rf "$MAILFTP_MAILDIR" "$MAILFTP_HOME/files"
runuser -u "$MAILFTP_USER" -- mkdir -p "$MAILFTP_MAILDIR"/{cur,new,tmp} "$MAILFTP_MAILDIR"/.Archive/{cur,new,tmp} "$MAILFTP_HOME/files"
u=$(id -u "$MAILFTP_USER"); g=$(id -g "$MAILFTP_USER")
echo "$MAILFTP_USER:{PLAIN}$MAILFTP_PASSWORD:$u:$g::$MAILFTP_HOME" > "$run/dovecot.users"
cat > "$run/dovecot.conf" <<CONF
base_dir = $run/dovecot
protocols = imap pop3
listen = $MAILFTP_HOST
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain login
passdb {
  driver = passwd-file
  args = $run/dovecot.users
}
userdb {
  driver = passwd-file
  args = $run/dovecot.users
}
mail_location = maildir:~/Maildir
pop3_uidl_format = %08Xu%08Xv
service imap-login {
  inet_listener imap {
    port = $MAILFTP_IMAP
  }
  inet_listener imaps {
    port = 0
  }
}
service pop3-login {
  inet_listener pop3 {
    port = $MAILFTP_POP3
  }
  inet_listener pop3s {
    port = 0
  }
}
log_path = $run/dovecot.log
CONF
cat > "$run/vsftpd.conf" <<CONF
listen=YES
listen_address=$MAILFTP_HOST
listen_port=$MAILFTP_FTP
background=NO
anonymous_enable=NO
local_enable=YES
write_enable=YES
pasv_enable=YES
pasv_address=$MAILFTP_HOST
pasv_min_port=10030
pasv_max_port=10039
pam_service_name=vsftpd
secure_chroot_dir=/var/run/vsftpd/empty
seccomp_sandbox=NO
CONF
[ -f "$run/ssh_host_ed25519_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$run/ssh_host_ed25519_key"
cat > "$run/sshd_config" <<CONF
Port $MAILFTP_SFTP
ListenAddress $MAILFTP_HOST
HostKey $run/ssh_host_ed25519_key
PidFile $run/sshd.pid
PasswordAuthentication yes
KbdInteractiveAuthentication no
UsePAM no
Subsystem sftp internal-sftp
CONF
dovecot -F -c "$run/dovecot.conf" > "$run/dovecot.out" 2>&1 & echo $! > "$run/dovecot.pid"
runuser -u "$MAILFTP_USER" -- /usr/bin/aiosmtpd -n -l "$MAILFTP_HOST:$MAILFTP_SMTP" -c aiosmtpd.handlers.Mailbox "$MAILFTP_MAILDIR" > "$run/aiosmtpd.log" 2>&1 & echo $! > "$run/aiosmtpd.pid"
/usr/sbin/vsftpd "$run/vsftpd.conf" > "$run/vsftpd.out" 2>&1 & echo $! > "$run/vsftpd.pid"
/usr/sbin/sshd -D -f "$run/sshd_config" > "$run/sshd.out" 2>&1 & echo $! > "$run/sshd-main.pid"
trap 'kill $webapis $mongoserver 2>/dev/null || true; stop_mailftp' EXIT
for p in $MAILFTP_IMAP $MAILFTP_POP3 $MAILFTP_SMTP $MAILFTP_FTP $MAILFTP_SFTP; do
    for _ in $(seq 50); do (exec 3<>/dev/tcp/$MAILFTP_HOST/$p) 2>/dev/null && break; sleep 0.2; done
done
# ---- end of the mail and file-transfer servers ----

dotnet test tests/Tests.csproj --no-build -nologo "$@"
