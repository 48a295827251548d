#!/usr/bin/env bash
# MyWeb's start and stop: installs what is missing, builds, and runs the SQL Server stand-in (127.0.0.1:1433),
# fastcgi-mono-server4 on a copy of the web root (run/site) and nginx on 127.0.0.1:8080.
#   scripts/site.sh start   build and start everything, print the address
#   scripts/site.sh stop    stop what start started
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
run="$top/run"
data="${MYWEB_DATA:-$run/data}"
webroot="$top/src/MyWeb"
sqlserver="$top/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll"

install_missing()
{
    local missing=()
    command -v mono >/dev/null || missing+=(mono-devel)
    command -v fastcgi-mono-server4 >/dev/null || missing+=(mono-fastcgi-server4)
    command -v nginx >/dev/null || missing+=(nginx-light)
    ls /usr/lib/libgdiplus.so* /usr/lib/*/libgdiplus.so* >/dev/null 2>&1 || missing+=(libgdiplus)
    [ -d /usr/share/fonts/truetype/dejavu ] || missing+=(fonts-dejavu-core)
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
    fi
}

build()
{
    dotnet build "$top/MyWeb.slnx" -nologo -v q
}

wait_port()
{
    for _ in $(seq 1 120); do
        (echo >"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 0.5
    done
    echo "port $1 did not open" >&2
    return 1
}

start()
{
    install_missing
    build
    stop
    mkdir -p "$run/logs" "$run/tmp" "$data"
    # the install wizard rewrites ~/web.config: serve a copy of the web root
    rm -rf "$run/site"
    mkdir -p "$run/site"
    (cd "$webroot" && tar cf - --exclude=obj --exclude='*.cs' --exclude='*.csproj' .) | (cd "$run/site" && tar xf -)
    if [ -f "$data/site.web.config" ]; then
        cp "$data/site.web.config" "$run/site/web.config"
    fi
    nohup dotnet "$sqlserver" "$data" </dev/null >"$run/logs/sqlserver.log" 2>&1 &
    echo $! >"$run/sqlserver.pid"
    wait_port 1433
    # the blood-donation pages' own database: its schema once
    [ -f "$data/DBEntities.db" ] || dotnet "$sqlserver" "$data" --run DBEntities "$webroot/App_Data/DBEntities.sql"
    # the install wizard rewrites web.config and the site restarts: Mono's polling file watcher lets the answer go out first
    MONO_MANAGED_WATCHER=enabled nohup fastcgi-mono-server4 /applications=/:"$run/site" /socket=tcp:127.0.0.1:9000 /printlog=False \
        </dev/null >"$run/logs/fastcgi.log" 2>&1 &
    echo $! >"$run/fastcgi.pid"
    sed "s|SITE_ROOT|$run/site|" "$top/scripts/nginx.conf" >"$run/nginx.conf"
    nginx -p "$run" -c "$run/nginx.conf" </dev/null >"$run/logs/nginx.log" 2>&1
    wait_port 9000
    wait_port 8080
    echo "MyWeb is running at http://127.0.0.1:8080/"
}

stop()
{
    if [ -f "$run/site/web.config" ] && [ -d "$data" ]; then
        cp "$run/site/web.config" "$data/site.web.config"
    fi
    [ -f "$run/nginx.pid" ] && nginx -p "$run" -c "$run/nginx.conf" -s stop 2>/dev/null || true
    for name in fastcgi sqlserver; do
        if [ -f "$run/$name.pid" ]; then
            kill "$(cat "$run/$name.pid")" 2>/dev/null || true
            rm -f "$run/$name.pid"
        fi
    done
    rm -f "$run/nginx.pid"
}

case "${1:-start}" in
    start) start ;;
    stop) stop ;;
    *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
