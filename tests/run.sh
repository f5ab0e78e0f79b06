#!/bin/bash
# Builds, then runs SetupAssembler.exe under Mono as a user would, on folders made outside the repository.
cd "$(dirname "$0")/.." && dotnet build -nologo -v q >/dev/null || exit 1
exe=$PWD/bin/Debug/net48/SetupAssembler.exe
export PATH=$PWD/stubs:$PATH
base=$(mktemp -d); trap 'rm -rf "$base"' EXIT
pass=0 fail=0
new() { d=$(mktemp -d "$base/in folder.XXX")/; }
bat() { printf '#!/bin/sh\necho "%s: $1"\n' "$1" > "$d$1"; chmod +x "$d$1"; }
ok() { if "$1"; then ((pass++)); echo "ok: $1"; else ((fail++)); echo "FAIL: $1"; fi; }

mode0_writes_config_only() {
	new; bat Clean.bat
	out=$(mono "$exe" "$d~0") && [ -z "$out" ] && [ "$(ls "$d")" = "Clean.bat
Config.ini" ] && [ "$(python3 -c 'import sys,xml.etree.ElementTree as E
r=E.parse(sys.argv[1]).getroot();print(r.tag,r.findtext("SERVERPORT"),r.findtext("SERVERNAME"))' "${d}Config.ini")" = "NetInfo 6606 $(uname -n)" ]
}
mode0_builds_installs_cleans() {
	new; bat Clean.bat; cp stubs/cabwiz.exe "$d"; echo '[Version]' > "${d}TotalInput_PPC.inf"
	printf 'CabFiles=TotalInput_PPC.ARMV4.CAB,TotalInput_PPC.X86.CAB\r\n' > "${d}Setup.ini"
	out=$(mono "$exe" "$d~0") && [[ $out == *"wrote ${d}TotalInput_PPC.X86.CAB"*"installs ${d}TotalInput_PPC.ARMV4.CAB from ${d}Setup.ini"*"installs ${d}TotalInput_PPC.X86.CAB"*"Clean.bat: $d" ]] &&
		[ ! -e "${d}Clean.bat" ] && [ -f "${d}Config.ini" ]
}
mode0_stops_when_cabwiz_fails() {
	new; bat Clean.bat; cp stubs/cabwiz.exe "$d"; touch "${d}Old.CAB"; echo CabFiles=Old.CAB > "${d}Setup.ini"
	! out=$(mono "$exe" "$d~0" 2>&1) && [[ $out != *installs* ]] && [ -e "${d}Clean.bat" ]
}
mode1_installs_network_and_cleans() {
	new; bat CleanNet.bat; touch "${d}Net.CAB"; echo CabFiles=Net.CAB > "${d}SetupNet.ini"
	out=$(mono "$exe" "$d~1") && [[ $out == *"installs ${d}Net.CAB from ${d}SetupNet.ini"*"CleanNet.bat: $d" ]] && [ ! -e "${d}CleanNet.bat" ]
}
mode2_deletes_own_copy() {
	new; cp "$exe" "$d"; touch "${d}Config.ini"
	mono "${d}SetupAssembler.exe" "$d~2" && [ "$(ls "$d")" = Config.ini ]
}
mistakes_do_nothing() {
	new; (cd "$d" && ! mono "$exe" && ! mono "$exe" "$d" && ! mono "$exe" "${d}no/~0" && mono "$exe" "$d~9") && [ -z "$(ls -A "$d")" ]
}
for t in mode0_writes_config_only mode0_builds_installs_cleans mode0_stops_when_cabwiz_fails mode1_installs_network_and_cleans mode2_deletes_own_copy mistakes_do_nothing; do ok $t; done
echo "$pass passed, $fail failed"
[ $fail = 0 ]
