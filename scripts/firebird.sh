#!/usr/bin/env bash
# Installs Firebird 3 from Debian's packages when missing, starts the server when it is not running,
# and creates the main and the STIR database from src/Baza/*.sql when they do not exist yet,
# with the user, password and paths that src/appsettings.json names. Safe to run again.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! command -v isql-fb >/dev/null || [ ! -x /usr/sbin/fbguard ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq firebird3.0-server firebird3.0-utils >/dev/null
fi

odpowiada() { (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null; }
if ! odpowiada; then
    # A server left from an ended session may still be shutting down: let it end before starting anew.
    pkill -x fbguard || true
    pkill -x firebird || true
    for _ in $(seq 1 20); do pgrep -x firebird >/dev/null || pgrep -x fbguard >/dev/null || break; sleep 1; done
    pkill -9 -x fbguard || true
    pkill -9 -x firebird || true
    mkdir -p /run/firebird3.0
    chown firebird:firebird /run/firebird3.0
    su -s /bin/sh firebird -c "/usr/sbin/fbguard -daemon"
    for _ in $(seq 1 30); do odpowiada && break; sleep 1; done
    odpowiada || { echo "Firebird does not answer on localhost:3050" >&2; exit 1; }
fi

# The connection strings of appsettings.json: "database=localhost:PATH;user=U;password=P;..."
ustawienie() {
    python3 -c 'import json,sys; c=json.load(open("src/appsettings.json"))[sys.argv[1]]; d=dict(p.split("=",1) for p in c.split(";") if "=" in p); print(d[sys.argv[2]].strip())' "$1" "$2"
}
UZYTKOWNIK=$(ustawienie PolaczenieFB user)
HASLO=$(ustawienie PolaczenieFB password)

# The security database takes no remote connection: SYSDBA creates the user from a scratch database.
set -a; . /etc/firebird/3.0/SYSDBA.password; set +a
robocza=/var/lib/firebird/3.0/data/uzytkownik.fdb
isql-fb -q <<SQL
create database 'localhost:$robocza';
create or alter user $UZYTKOWNIK password '$HASLO' grant admin role;
drop database;
SQL

for baza in PolaczenieFB:main PolaczenieFB_STIR:stir; do
    sciezka=$(ustawienie "${baza%%:*}" database)
    plik=${sciezka#*:}
    [ -f "$plik" ] && continue
    {
        echo "create database '$sciezka' user '$UZYTKOWNIK' password '$HASLO' role 'RDB\$ADMIN' default character set UTF8;"
        cat "src/Baza/${baza#*:}.sql"
    } | ISC_USER= ISC_PASSWORD= isql-fb -q -bail
done
