# Starts what RegDoc needs on this machine; source it from bash.
# A private MariaDB on 127.0.0.1:33061 loaded from db/, the CUPS-PDF printer as default printer,
# an FTP server on 127.0.0.1:2121 serving tests/data/ftp as the cloud folder, and Xvfb on :99.
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
RUN=${REGDOC_RUN:-/tmp/regdoc-run}
mkdir -p "$RUN"
export MONO_IOMAP=all

if ! mariadb -h127.0.0.1 -P33061 -uregdoc -pregdoc -e 'select 1' >/dev/null 2>&1; then
  rm -rf "$RUN/db" && mkdir -p "$RUN/db"
  mariadb-install-db --no-defaults --datadir="$RUN/db" --user=root --auth-root-authentication-method=normal >"$RUN/db-install.log" 2>&1
  mariadbd --no-defaults --datadir="$RUN/db" --socket="$RUN/db.sock" --port=33061 --bind-address=127.0.0.1 \
    --user=root --pid-file="$RUN/db.pid" >"$RUN/db.log" 2>&1 &
  for i in $(seq 60); do mariadb --socket="$RUN/db.sock" -uroot -e 'select 1' >/dev/null 2>&1 && break; sleep 1; done
  mariadb --socket="$RUN/db.sock" -uroot <<SQL
CREATE DATABASE IF NOT EXISTS regdoc;
CREATE DATABASE IF NOT EXISTS telbelia_global;
CREATE USER IF NOT EXISTS 'regdoc'@'127.0.0.1' IDENTIFIED BY 'regdoc';
CREATE USER IF NOT EXISTS 'regdoc'@'localhost' IDENTIFIED BY 'regdoc';
GRANT ALL ON *.* TO 'regdoc'@'127.0.0.1';
GRANT ALL ON *.* TO 'regdoc'@'localhost';
SQL
  mariadb --socket="$RUN/db.sock" -uroot regdoc < "$ROOT/db/local.sql"
  mariadb --socket="$RUN/db.sock" -uroot telbelia_global < "$ROOT/db/cloud.sql"
fi

if ! lpstat -d 2>/dev/null | grep -q PDF; then
  (cupsd || /usr/sbin/cupsd) >/dev/null 2>&1
  sleep 2
  lpadmin -p PDF -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd -E && lpadmin -d PDF
fi

if ! (exec 3<>/dev/tcp/127.0.0.1/2121) 2>/dev/null; then
  /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -d "$ROOT/tests/data/ftp" -u regdoc -P regdoc >"$RUN/ftp.log" 2>&1 &
  sleep 1
fi

if [ -z "${DISPLAY:-}" ]; then
  Xvfb :99 -screen 0 1600x1000x24 >"$RUN/xvfb.log" 2>&1 &
  export DISPLAY=:99
  sleep 1
fi
