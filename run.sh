#!/usr/bin/env bash
# EnergyUsageManager, built and run under Mono with its stand-ins.
#   ./run.sh test    builds everything and runs the tests
#   ./run.sh start   builds everything and starts the DALDARA Data Service; Enter stops it
# Run data (the ODBC driver stand-in, registry, UPS status file, what the DALDARA server stand-in
# received) lives in run/, which git ignores.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
run="$root/run"
bin="$root/src/bin/Debug/net48"
odbcdir=/usr/lib/$(gcc -print-multiarch)/odbc
mkdir -p "$run"

# The Microsoft Access ODBC driver stand-in, registered under the Access driver's name.
gcc -shared -fPIC -o "$run/libaccessodbc.so" "$root/stubs/AccessOdbcDriver/access_odbc.c" \
    -DSQLITE_ODBC_LIBRARY="\"$odbcdir/libsqlite3odbc.so\"" \
    -Wl,--no-as-needed "$odbcdir/libsqlite3odbc.so" -Wl,-rpath,"$odbcdir" -ldl -lpthread
printf '[Microsoft Access Driver (*.mdb)]\nDescription=Stand-in for the Microsoft Access ODBC driver\nDriver=%s\n' \
    "$run/libaccessodbc.so" > "$run/odbcinst.ini"
export ODBCSYSINI="$run"

dotnet build "$root/EnergyUsageManager.slnx" -nologo -v quiet

if [ "${1:-}" = test ]; then
    export MONO_REGISTRY_PATH="$run/test-registry" UPS_STATUS_FILE="$run/test-ups-status.txt" LANG=en_US.UTF-8
    rm -rf "$MONO_REGISTRY_PATH"
    exec dotnet test "$root/EnergyUsageManager.slnx" --no-build -nologo
fi

# The installer's registry settings, where missing (Mono keeps each key as a folder with a values.xml).
export MONO_REGISTRY_PATH="$run/registry"
port=${DALDARA_PORT:-8765}
pcpe="$MONO_REGISTRY_PATH/LocalMachine/software/daldara/pcpe"
write_key() { # $1 folder, then name type value triples
    local dir=$1; shift
    [ -f "$dir/values.xml" ] && return
    mkdir -p "$dir"
    { echo '<values>'; while [ $# -gt 0 ]; do echo "<value name=\"$1\" type=\"$2\">$3</value>"; shift 3; done; echo '</values>'; } > "$dir/values.xml"
}
write_key "$pcpe" InstallPath string "$bin/"
write_key "$pcpe/webservices" DaldaraWebServer string "http://127.0.0.1:$port/" \
    EnergyParams string energyparams.php EnergyUsage string energyusage.php GreenFeatures string greenfeatures.php
write_key "$pcpe/settings" AdvancedUPS int 1 "Application Data Collection" int 1 IsGreenModeEnabled int 1 \
    ClientLoadThreshold int 20 UPSOutletsTurnOnDelay int 30 UPSOutletsTurnOffDelay int 60 IsCostPerUnitCustomized int 0
write_key "$pcpe/technical data" TestUsage int 1

# The energy log database and the UPS, where missing.
[ -f "$bin/EnergyLog.mdb" ] || sqlite3 "$bin/EnergyLog.mdb" < "$root/src/EnergyLog.sql"
export UPS_STATUS_FILE="$run/ups-status.txt"
[ -f "$UPS_STATUS_FILE" ] || printf 'PercentLoad=25\nActivePower=600\n' > "$UPS_STATUS_FILE"

# The DALDARA web server stand-in, in the background while the service runs.
mono "$root/stubs/DaldaraServer/bin/Debug/net48/DaldaraServer.exe" "$port" "$run/DaldaraPosts.log" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 1

cd "$bin"
mono EnergyUsageManager.exe
