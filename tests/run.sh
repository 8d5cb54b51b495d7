#!/bin/bash
# Builds everything and runs the tests under Mono, in a network namespace of their own so that
# no test traffic (HA multicast included) leaves this machine. A veth pair gives the namespace the
# Ethernet interface whose MAC address the licence's machine id reads.
set -e
cd "$(dirname "$0")/.."
# the tests change their config file: start from the one in the sources
rm -f tests/TorroVo.Tests/bin/Release/net48/TorroVo.Tests.dll.config
dotnet build tests/TorroVo.Tests/TorroVo.Tests.csproj -c Release -nologo -v quiet
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
cd tests/TorroVo.Tests/bin/Release/net48
unshare -n bash -c "ip link set lo up && ip link set lo multicast on && ip route add 224.0.0.0/4 dev lo &&
  ip link add veth0 type veth peer name veth1 &&
  MONO_IOMAP=all mono '$runner' TorroVo.Tests.dll $*" | tee ../test-output.txt
summary=$(grep -E 'Total: [0-9]+' ../test-output.txt | tail -1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+), Failed: ([0-9]+).*/\1 + \2/')
failed=$((failed))
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
echo "$((total - failed - skipped)) passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$total" -gt 0 ]
