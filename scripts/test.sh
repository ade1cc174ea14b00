#!/usr/bin/env bash
# Builds every part and runs the tests under Mono; the last line is "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
# The SAT device and printer stand-ins (native libraries that Mono maps the vendor SAT libraries and winspool.Drv to).
mkdir -p stubs/SAT/bin && gcc -shared -fPIC -O2 -o stubs/SAT/bin/libsatstub.so stubs/SAT/satstub.c
mkdir -p stubs/Printer/bin && gcc -shared -fPIC -O2 -o stubs/Printer/bin/libwinspoolstub.so stubs/Printer/winspoolstub.c
mkdir -p stubs/SiTef/bin && gcc -shared -fPIC -O2 -o stubs/SiTef/bin/libsitefstub.so stubs/SiTef/sitefstub.c
mkdir -p stubs/PayGo/bin && gcc -shared -fPIC -O2 -o stubs/PayGo/bin/libpaygostub.so stubs/PayGo/paygostub.c
dotnet build jalriren.slnx -nologo -v q
log=$(mktemp)
set +e
dotnet test tests/jalriren.tests --no-build -nologo 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
set -e
line=$(grep -E 'Failed: +[0-9]+, Passed: +[0-9]+' "$log" | tail -1)
failed=$(sed -E 's/.*Failed: +([0-9]+).*/\1/' <<<"$line")
passed=$(sed -E 's/.*Passed: +([0-9]+).*/\1/' <<<"$line")
rm -f "$log"
echo "${passed:-0} passed, ${failed:-0} failed"
exit "$rc"
