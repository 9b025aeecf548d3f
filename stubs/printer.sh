#!/usr/bin/env bash
# Starts the printer's stand-in: net-snmp's snmpd with stubs/printer.conf alone, listening on 127.0.0.1:161.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
if ! command -v snmpd >/dev/null || ! command -v snmpget >/dev/null; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q snmpd snmp
fi
answers() { snmpget -v1 -c canon_admin -t 1 -r 0 127.0.0.1 1.3.6.1.2.1.1.5.0 >/dev/null 2>&1; }
answers && exit 0
dir=$(mktemp -d)
SNMP_PERSISTENT_DIR=$dir snmpd -C -c "$here/printer.conf" -Lf "$dir/snmpd.log" -p "$dir/snmpd.pid"
for _ in $(seq 30); do answers && exit 0; sleep 1; done
echo "the printer stand-in did not answer; see $dir/snmpd.log" >&2
exit 1
