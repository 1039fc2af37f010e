#!/usr/bin/env bash
# Starts the SQL Server stand-in, the Mono FastCGI server and nginx, and serves the site at
# http://127.0.0.1:8080/ until stopped. "bash start.sh test" runs tests/ against them instead.
set -u
cd "$(dirname "$0")"
root=$PWD
tmp=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
python3 stubs/tds.py &
fastcgi-mono-server4 --applications=/:"$root" --socket=tcp:127.0.0.1:9000 > "$tmp/mono.log" 2>&1 &
cat > "$tmp/nginx.conf" <<CONF
daemon off;
pid $tmp/nginx.pid;
error_log $tmp/error.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:8080;
        root $root;
        location / {
            index Default.aspx;
            fastcgi_index Default.aspx;
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
nginx -p "$tmp" -c "$tmp/nginx.conf" &
if [ "${1:-}" = test ]; then
    python3 -m unittest discover -v -s tests
else
    wait
fi
