#!/usr/bin/env bash
# Store setup of the web app's stand-in database: runs scripts/seed-store.sql through the SQL Server
# stand-in (stubs/SqlServerStandIn, built by `dotnet build jalriren.slnx`) with Mono's `csharp`.
# The database file is made from the libvloja schema when it does not exist yet.
#
#   scripts/seed-store.sh [database file]     (default 007_jalrirenapp/App_Data/jalriren.db)
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
export SEED_DB="$(realpath -m "${1:-$here/007_jalrirenapp/App_Data/jalriren.db}")"
export SEED_SCHEMA="$here/006_jalrirenlibvloja/sql/schema.sql" SEED_SQL="$here/scripts/seed-store.sql"
mkdir -p "$(dirname "$SEED_DB")"
script="$(mktemp --suffix=.csx)"; trap 'rm -f "$script"' EXIT
cat > "$script" <<'CS'
System.Func<string, string> env = System.Environment.GetEnvironmentVariable;
using (var cn = new jalriren.stubs.sqlserver.StandInConnection("Database File=" + env("SEED_DB") + ";Schema=" + env("SEED_SCHEMA")))
{
    cn.Open();
    var cmd = cn.CreateCommand();
    cmd.CommandText = System.IO.File.ReadAllText(env("SEED_SQL"));
    cmd.ExecuteNonQuery();
}
System.Console.WriteLine("store set up in " + env("SEED_DB"));
CS
csharp -r:System.Data -r:"$here/stubs/SqlServerStandIn/bin/Debug/net48/jalriren.stubs.sqlserver.dll" "$script"
