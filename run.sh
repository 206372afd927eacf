#!/usr/bin/env bash
# The site's commands: ./run.sh install | build | start | stop | test
# start brings up, on 127.0.0.1 only: PostgreSQL loaded with db/, the SQL Server stand-in, the CRM stand-in,
# fastcgi-mono-server4 and nginx serving WebOrder/. stop ends them by process id.
set -eu
top=$(cd "$(dirname "$0")" && pwd)
run=${WO_RUN:-/tmp/weborder-run}
pgport=55432 tdsport=14330 crmport=18080 fcgiport=9000 webport=8080
pgbin=/usr/lib/postgresql/15/bin

install() {
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete mono-fastcgi-server4 nginx-light postgresql
}

build() {
    cd "$top"
    for p in WebOrder stubs/SqlServerStandIn stubs/CrmStandIn tests; do
        dotnet build -nologo -v q "$p" || return 1
    done
}

waitport() {
    for _ in $(seq 120); do
        (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0
        sleep 0.5
    done
    echo "port $1 did not open" >&2; return 1
}

start() {
    [ -f "$run/pids" ] && stop
    rm -rf "$run" && mkdir -p "$run/pg" "$run/crm" && chmod 777 "$run" && chown postgres "$run/pg"
    runuser -u postgres -- "$pgbin/initdb" -D "$run/pg" -A trust -U postgres >/dev/null
    runuser -u postgres -- "$pgbin/pg_ctl" -D "$run/pg" -l "$run/pg.log" -w \
        -o "-p $pgport -k $run -c listen_addresses=127.0.0.1" start >/dev/null
    echo "$run/pg" > "$run/pgdata"
    psql -q -h 127.0.0.1 -p $pgport -U postgres -c "create role weborder login superuser password 'weborder'"
    psql -q -h 127.0.0.1 -p $pgport -U postgres -c "create database weborder owner weborder"
    for f in "$top"/db/*.sql; do
        psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p $pgport -U weborder -d weborder -f "$f" >/dev/null
    done
    dotnet "$top"/stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll $tdsport 127.0.0.1 $pgport \
        > "$run/tds.log" 2>&1 & echo $! >> "$run/pids"
    (cd "$run/crm" && exec dotnet "$top"/stubs/CrmStandIn/bin/Debug/net10.0/CrmStandIn.dll $crmport \
        --users crmuser:crm123 --versions 2.1 \
        > "$run/crm.log" 2>&1) & echo $! >> "$run/pids"
    LANG=en_GB.UTF-8 MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$top/WebOrder" /socket=tcp:127.0.0.1:$fcgiport \
        /logfile="$run/fastcgi.log" /loglevels=Standard > "$run/fastcgi.out" 2>&1 & echo $! >> "$run/pids"
    sed -e "s#@RUN@#$run#g" -e "s#@ROOT@#$top/WebOrder#g" -e "s#@WEB@#$webport#g" -e "s#@FCGI@#$fcgiport#g" \
        "$top/nginx.conf" > "$run/nginx.conf"
    nginx -c "$run/nginx.conf"
    waitport $tdsport && waitport $crmport && waitport $fcgiport && waitport $webport
    echo "site: http://127.0.0.1:$webport/Stockorder.aspx"
}

stop() {
    [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
    [ -f "$run/pids" ] && for p in $(cat "$run/pids"); do kill "$p" 2>/dev/null || true; done
    rm -f "$run/pids"
    [ -f "$run/pgdata" ] && runuser -u postgres -- "$pgbin/pg_ctl" -D "$(cat "$run/pgdata")" -m fast stop >/dev/null || true
    rm -f "$run/pgdata"
}

test() {
    build
    start
    trap stop EXIT
    local runner
    runner=$(ls ~/.nuget/packages/xunit.runner.console/*/tools/net48/xunit.console.exe | tail -1)
    set +e
    MONO_IOMAP=all mono "$runner" "$top/tests/bin/WebOrder.Tests.dll" -noshadow -parallel none | tee "$run/tests.log"
    local rc=${PIPESTATUS[0]}
    set -e
    local sum; sum=$(grep -E '^ *=== TEST EXECUTION SUMMARY|Total: ' "$run/tests.log" | tail -1)
    local total failed errors skipped
    total=$(echo "$sum" | sed -n 's/.*Total: \([0-9]*\).*/\1/p'); failed=$(echo "$sum" | sed -n 's/.*Failed: \([0-9]*\).*/\1/p')
    errors=$(echo "$sum" | sed -n 's/.*Errors: \([0-9]*\).*/\1/p'); skipped=$(echo "$sum" | sed -n 's/.*Skipped: \([0-9]*\).*/\1/p')
    echo "$(( ${total:-0} - ${failed:-0} - ${skipped:-0} )) passed, $(( ${failed:-0} + ${errors:-0} )) failed"
    [ "$rc" = 0 ] && [ "${total:-0}" -gt 0 ]
}

"${1:?usage: ./run.sh install|build|start|stop|test}"
