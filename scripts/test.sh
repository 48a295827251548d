#!/usr/bin/env bash
# MyWeb's test command: installs what is missing, builds, starts the site on a fresh database folder,
# runs the xunit tests under Mono, and stops the site.
set -uo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
export MYWEB_DATA="$top/run/test-data"
rm -rf "$MYWEB_DATA"
"$top/scripts/site.sh" start || { "$top/scripts/site.sh" stop; exit 1; }
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    "$top/tests/MyWeb.Tests/bin/Debug/net48/MyWeb.Tests.dll" -parallel none -noshadow "$@" | tee "$top/run/tests.log"
status=${PIPESTATUS[0]}
"$top/scripts/site.sh" stop
# the plain closing line: N passed, N failed
sed -nE 's/.*Total: ([0-9]+), Errors: ([0-9]+), Failed: ([0-9]+), Skipped: ([0-9]+).*/\1 \2 \3 \4/p' "$top/run/tests.log" | tail -1 |
    awk '{ printf "%d passed, %d failed, %d skipped\n", $1 - $2 - $3 - $4, $2 + $3, $4 }'
exit $status
