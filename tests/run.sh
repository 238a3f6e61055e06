#!/usr/bin/env bash
# Runs the tests, each test class in a process of its own: the classes share the program's services
# and its data folder, which some of them point elsewhere.
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build StabilityMatrix.slnx -v q -nologo || exit 1
passed=0; failed=0
for class in $(grep -rhoE "^public (sealed )?class [A-Za-z]+Tests\b" tests/StabilityMatrix.Tests --include=*.cs | awk '{print $NF}' | sort -u); do
  out=$(dotnet test tests/StabilityMatrix.Tests --no-build --filter "FullyQualifiedName~.$class." 2>&1)
  echo "$out" | grep -E "\[FAIL\]|Error Message|Assert|Exception|Passed!|Failed!" | head -20
  p=$(echo "$out" | grep -oE "Passed: +[0-9]+" | grep -oE "[0-9]+" | tail -1); f=$(echo "$out" | grep -oE "Failed: +[0-9]+" | grep -oE "[0-9]+" | tail -1)
  passed=$((passed + ${p:-0})); failed=$((failed + ${f:-0}))
  [ -z "$p" ] && [ -z "$f" ] && { echo "$class: no result"; failed=$((failed + 1)); }
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
