#!/usr/bin/env bash
# Builds DradaRel, starts what its jobs call on localhost (the report-server stand-in on port
# 8085, smtp4dev on 587 with its API on 5080), runs the tests or the example, and stops what it
# started.
#   ./run.sh test                 all tests
#   ./run.sh example ARGS...      examples/Example with ARGS (see README.md)
set -euo pipefail
cd "$(dirname "$0")"
mode=${1:-test}
shift || true
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT

if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:97
    Xvfb "$DISPLAY" -nolisten tcp >/dev/null 2>&1 &
    pids+=($!)
fi

dotnet build stubs/ReportServer -v q -nologo
if [ "$mode" = example ]; then dotnet build examples/Example -v q -nologo; else dotnet build tests -v q -nologo; fi

mono stubs/ReportServer/bin/Debug/net48/ReportServer.exe 8085 stubs/ReportServer/Reports &
pids+=($!)
OPENSSL_CONF="$PWD/.ci/smtp4dev-openssl.cnf" .tools/smtp4dev/smtp4dev --smtpport=587 --tlsmode=StartTls --db= \
    --tlscertificate="$PWD/.tools/localhost.pem" --tlscertificateprivatekey="$PWD/.tools/localhost.key" \
    --urls=http://127.0.0.1:5080 --imapport=0 --pop3port=0 --smtpallowanycredentials- --user=payroll@localhost=secret >/dev/null &
pids+=($!)
for port in 8085 587 5080; do
    for _ in $(seq 60); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.5; done
done

if [ "$mode" = example ]; then
    mono examples/Example/bin/Debug/net48/Example.exe "$@"
    exit
fi

status=0
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Debug/net48/DradaRel.Tests.dll -parallel none | tee tests/bin/xunit.log || status=$?
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' tests/bin/xunit.log |
    { read -r total errors failed skipped; echo "xunit: $((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"; }
exit $status
