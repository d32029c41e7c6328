#!/usr/bin/env bash
# Builds every part into bin/ and runs the tests under Mono; prints "N passed, N failed".
set -o pipefail
cd "$(dirname "$0")"
dotnet build VallaTor.sln -nologo -v q || exit 1
runner=~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
export MONO_IOMAP=all
out=$(mktemp)
timeout 1500 xvfb-run -a mono "$runner" bin/VallaTor.Tests.dll -parallel none -noshadow "$@" 2>&1 | tee "$out"
total=$(grep -oP 'Total: \K[0-9]+' "$out" | tail -1)
failed=$(grep -oP 'Failed: \K[0-9]+' "$out" | tail -1)
errors=$(grep -oP 'Errors: \K[0-9]+' "$out" | tail -1)
total=${total:-0}; passed=$(( total - ${failed:-0} )); failed=$(( ${failed:-0} + ${errors:-0} ))
echo "$passed passed, $failed failed"
[ "$total" -gt 0 ] && [ "$failed" -eq 0 ]
