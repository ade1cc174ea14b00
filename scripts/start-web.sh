#!/usr/bin/env bash
# Starts the store web app (007_jalrirenapp) on 127.0.0.1: nginx in front of fastcgi-mono-server4
# (Debian packages nginx and mono-fastcgi-server4), in place of IIS. Builds nothing: run
# `dotnet build jalriren.slnx` first. Both servers run in the background; pids and logs go to
# the run folder (printed at the start).
#
#   scripts/start-web.sh [start|stop|restart|status]
#
# Settings (environment):
#   PORT           HTTP port of nginx on 127.0.0.1 (default 8080)
#   FASTCGI_PORT   port of fastcgi-mono-server4 on 127.0.0.1 (default PORT+1000)
#   CONFIGURATION  build configuration whose output is served (default Debug)
#   WEB_ROOT       the app's root: Global.asax, web.config, Views/ (default 007_jalrirenapp)
#   BUILD_OUT      build output copied into WEB_ROOT/bin (default WEB_ROOT/bin/CONFIGURATION/net48)
#   RUN_DIR        pids, logs, nginx config (default ${TMPDIR:-/tmp}/jalriren-web-PORT)
set -euo pipefail

here="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
PORT="${PORT:-8080}"
FASTCGI_PORT="${FASTCGI_PORT:-$((PORT + 1000))}"
CONFIGURATION="${CONFIGURATION:-Debug}"
WEB_ROOT="$(cd "${WEB_ROOT:-$here/007_jalrirenapp}" && pwd)"
BUILD_OUT="${BUILD_OUT:-$WEB_ROOT/bin/$CONFIGURATION/net48}"
RUN_DIR="${RUN_DIR:-${TMPDIR:-/tmp}/jalriren-web-$PORT}"

stop_pid() { # name pidfile
    local pid
    [ -f "$2" ] || return 0
    pid="$(cat "$2")"
    if kill -0 "$pid" 2>/dev/null; then
        kill "$pid" 2>/dev/null || true
        for _ in $(seq 1 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
        kill -0 "$pid" 2>/dev/null && kill -9 "$pid" 2>/dev/null || true
        echo "stopped $1 ($pid)"
    fi
    rm -f "$2"
}

stop() {
    stop_pid nginx "$RUN_DIR/nginx.pid"
    stop_pid fastcgi-mono-server4 "$RUN_DIR/fastcgi.pid"
    for f in "$RUN_DIR"/standin-*.pid; do if [ -f "$f" ]; then stop_pid "$(basename "$f" .pid)" "$f"; fi; done
}

status() {
    local up=0
    for n in nginx fastcgi; do
        if [ -f "$RUN_DIR/$n.pid" ] && kill -0 "$(cat "$RUN_DIR/$n.pid")" 2>/dev/null; then
            echo "$n running ($(cat "$RUN_DIR/$n.pid"))"
        else
            echo "$n not running"; up=1
        fi
    done
    return $up
}

wait_port() { # port seconds
    for _ in $(seq 1 $(($2 * 10))); do
        (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 0.1
    done
    return 1
}

start() {
    command -v nginx >/dev/null || { echo "nginx missing (apt-get install nginx)" >&2; exit 1; }
    command -v fastcgi-mono-server4 >/dev/null || { echo "fastcgi-mono-server4 missing (apt-get install mono-fastcgi-server4)" >&2; exit 1; }
    [ -f "$WEB_ROOT/Global.asax" ] || { echo "no Global.asax in $WEB_ROOT" >&2; exit 1; }
    ls "$BUILD_OUT"/*.dll >/dev/null 2>&1 || { echo "no build output in $BUILD_OUT: run dotnet build jalriren.slnx first" >&2; exit 1; }

    stop
    mkdir -p "$RUN_DIR"/tmp "$WEB_ROOT/bin" "$WEB_ROOT/App_Data"

    # The web root's bin/ (git-ignored) holds the build output; ASP.NET loads bin/*.dll only.
    if [ "$(cd "$BUILD_OUT" && pwd)" != "$WEB_ROOT/bin" ]; then
        cp -f "$BUILD_OUT"/*.dll "$WEB_ROOT/bin/"
        cp -f "$BUILD_OUT"/*.pdb "$WEB_ROOT/bin/" 2>/dev/null || true
    fi
    # Stand-ins of outside servers that the app loads by name (ADO.NET provider of web.config).
    for d in "$here"/stubs/*/bin/"$CONFIGURATION"/net48; do
        [ -d "$d" ] && cp -f "$d"/*.dll "$WEB_ROOT/bin/" 2>/dev/null || true
        # ... and the request modules that some of them hold (web.config system.net/webRequestModules).
        [ -d "$d" ] && cp -f "$d"/*.server.exe "$WEB_ROOT/bin/" 2>/dev/null || true
    done
    # Schemas a new stand-in database is made from (web.config's Schema=).
    cp -f "$here/005_jalrirennativedata/sql/schema.sql" "$WEB_ROOT/App_Data/nativedata.sql"
    cp -f "$here/006_jalrirenlibvloja/sql/schema.sql" "$WEB_ROOT/App_Data/libvloja.sql"

    cat > "$RUN_DIR/nginx.conf" <<EOF
worker_processes 1;
pid $RUN_DIR/nginx.pid;
error_log $RUN_DIR/nginx-error.log;
events { worker_connections 256; }
http {
    include /etc/nginx/mime.types;
    access_log $RUN_DIR/nginx-access.log;
    client_body_temp_path $RUN_DIR/tmp/body;
    fastcgi_temp_path $RUN_DIR/tmp/fastcgi;
    proxy_temp_path $RUN_DIR/tmp/proxy;
    uwsgi_temp_path $RUN_DIR/tmp/uwsgi;
    scgi_temp_path $RUN_DIR/tmp/scgi;
    client_max_body_size 50m;
    server {
        listen 127.0.0.1:$PORT;
        server_name localhost;
        root $WEB_ROOT;
        location / {
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
            # Debian's fastcgi_params sends HTTP_HOST without the port (redirects would lose it).
            fastcgi_param QUERY_STRING \$query_string;
            fastcgi_param REQUEST_METHOD \$request_method;
            fastcgi_param CONTENT_TYPE \$content_type;
            fastcgi_param CONTENT_LENGTH \$content_length;
            fastcgi_param SCRIPT_NAME \$fastcgi_script_name;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_param REQUEST_URI \$request_uri;
            fastcgi_param DOCUMENT_URI \$document_uri;
            fastcgi_param DOCUMENT_ROOT \$document_root;
            fastcgi_param SERVER_PROTOCOL \$server_protocol;
            fastcgi_param REQUEST_SCHEME \$scheme;
            fastcgi_param GATEWAY_INTERFACE CGI/1.1;
            fastcgi_param SERVER_SOFTWARE nginx/\$nginx_version;
            fastcgi_param REMOTE_ADDR \$remote_addr;
            fastcgi_param REMOTE_PORT \$remote_port;
            fastcgi_param SERVER_ADDR \$server_addr;
            fastcgi_param SERVER_PORT \$server_port;
            fastcgi_param SERVER_NAME \$server_name;
            fastcgi_param HTTP_HOST \$host:\$server_port;
            fastcgi_read_timeout 300s;
        }
    }
}
EOF

    # MONO_IOMAP=all lets the code's backslash paths and file-name case stand; c:\temp\... then
    # resolves under the server's working directory: the run folder, which has c:/temp.
    mkdir -p "$RUN_DIR/c:/temp" && cd "$RUN_DIR"
    MONO_IOMAP=all setsid fastcgi-mono-server4 \
        /applications=/:"$WEB_ROOT" \
        /socket=tcp:127.0.0.1:"$FASTCGI_PORT" \
        /logfile="$RUN_DIR/fastcgi-server.log" /loglevels=Standard \
        >"$RUN_DIR/fastcgi.log" 2>&1 </dev/null &
    echo $! > "$RUN_DIR/fastcgi.pid"

    nginx -e "$RUN_DIR/nginx-error.log" -c "$RUN_DIR/nginx.conf" -p "$RUN_DIR"

    # Stand-ins of outside web services (stubs/*/bin/.../*.server.exe): each listens on this machine
    # at the address of its own .exe.config, which the app's settings point at.
    for exe in "$here"/stubs/*/bin/"$CONFIGURATION"/net48/*.server.exe; do
        [ -f "$exe" ] || continue
        name="$(basename "$exe" .exe)"
        (cd "$(dirname "$exe")"; setsid mono "$exe" >"$RUN_DIR/standin-$name.log" 2>&1 </dev/null & echo $! > "$RUN_DIR/standin-$name.pid")
    done

    wait_port "$FASTCGI_PORT" 30 || { echo "fastcgi-mono-server4 did not start: see $RUN_DIR/fastcgi.log" >&2; stop; exit 1; }
    wait_port "$PORT" 10 || { echo "nginx did not start: see $RUN_DIR/nginx-error.log" >&2; stop; exit 1; }
    echo "web app: http://127.0.0.1:$PORT/  (root $WEB_ROOT; pids and logs in $RUN_DIR)"
}

case "${1:-start}" in
    start) start ;;
    stop) stop ;;
    restart) stop; start ;;
    status) status ;;
    *) echo "usage: $0 [start|stop|restart|status]" >&2; exit 2 ;;
esac
