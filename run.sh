#!/usr/bin/env bash
# Installs what is missing, builds, and starts PostgreSQL, the Paytm stand-in and the site.
set -e
cd "$(dirname "$0")"
if ! hash fastcgi-mono-server4 nginx pg_ctlcluster 2>/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mono-fastcgi-server4 nginx-light postgresql
fi
dotnet build src
pg_ctlcluster $(pg_lsclusters -h | head -1 | cut -d' ' -f1,2) start 2>/dev/null || true
runuser -u postgres -- psql -qc "CREATE USER paymentgateway PASSWORD 'paymentgateway'" 2>/dev/null || true
runuser -u postgres -- createdb -O paymentgateway paymentgateway 2>/dev/null || true
PGPASSWORD=paymentgateway psql -h 127.0.0.1 -U paymentgateway -qf src/App_Data/schema.sql
mkdir -p .run
pkill -f 'stubs/paytm.py|fastcgi-mono-server4|run/nginx.conf' || true
sleep 1
nohup python3 stubs/paytm.py >.run/paytm.log 2>&1 &
nohup fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9090 >.run/mono.log 2>&1 &
cat >.run/nginx.conf <<CONF
pid $PWD/.run/nginx.pid;
error_log $PWD/.run/nginx.log;
events {}
http {
    server {
        listen 127.0.0.1:8090;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME $PWD/src\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:9090;
        }
    }
}
CONF
nginx -c "$PWD/.run/nginx.conf"
for i in $(seq 60); do curl -sf -o /dev/null 127.0.0.1:8090/Error.aspx && break; sleep 2; done
echo "Started: http://127.0.0.1:8090/RequestPaytm.aspx?QS=..."
