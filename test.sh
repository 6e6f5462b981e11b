#!/usr/bin/env bash
# Builds Zalbefen and runs every test under Mono, with PostgreSQL on 127.0.0.1 for the sign-in test.
set -eu
cd "$(dirname "$0")"

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v pg_ctlcluster >/dev/null || need+=(postgresql)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${need[@]}"
fi

# The sign-in test signs in as zalbefen/zalbefen; see tests/AuthenticatorTests.cs.
read -r version cluster _ < <(pg_lsclusters -h | head -n 1)
pg_ctlcluster "$version" "$cluster" start 2>/dev/null || true
until pg_isready -q -h 127.0.0.1; do sleep 1; done
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname = 'zalbefen'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"CREATE ROLE zalbefen LOGIN PASSWORD 'zalbefen'\""

log=$(mktemp)
status=0
dotnet test Zalbefen.sln 2>&1 | tee "$log" || status=$?
passed=$(grep -Eo 'Passed: +[0-9]+' "$log" | awk '{ s += $2 } END { print s + 0 }')
failed=$(grep -Eo 'Failed: +[0-9]+' "$log" | awk '{ s += $2 } END { print s + 0 }')
rm -f "$log"
echo "$passed passed, $failed failed"
exit "$status"
