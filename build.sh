#!/usr/bin/env bash
# Builds every part of the suite and runs all tests under Mono; ends with "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

# Native stand-ins (stubs/native/NAME.c -> stubs/native/bin/libNAME.so), mapped for Mono by <dllmap>.
mkdir -p stubs/native/bin
for src in stubs/native/*.c; do
    [ -e "$src" ] || continue
    gcc -shared -fPIC -O2 -o "stubs/native/bin/lib$(basename "$src" .c).so" "$src"
done

dotnet build EVVOTIA.V5.sln -nologo -v q -clp:ErrorsOnly

runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
# The tray's tests (010) run in a process of their own, which reads the monitor's ports once, and
# need an X display for the tray icon: Xvfb where there is none.
tray=tests/EVVOTIA.V5.V5Monitor.UI.Tests/bin/Debug/net48/EVVOTIA.V5.V5Monitor.UI.Tests.dll
tests=$(ls tests/*/bin/Debug/net48/*.Tests.dll | grep -vxF "$tray")
x=; [ -n "${DISPLAY:-}" ] || x="xvfb-run -a"
result=$(mktemp) trayresult=$(mktemp)
status=0
# Mono keeps the registry in files: HKEY_CURRENT_USER under $HOME/.mono/registry (HOME read at
# start), HKEY_LOCAL_MACHINE under $MONO_REGISTRY_PATH. The tests get a new folder for both.
home=$(mktemp -d)
HOME="$home" MONO_REGISTRY_PATH="$home/registry" mono "$runner" $tests -noappdomain -xml "$result" || status=$?
HOME="$home" MONO_REGISTRY_PATH="$home/registry" $x mono "$runner" $tray -noappdomain -xml "$trayresult" || status=$?
rm -rf "$home"
python3 - "$result" "$trayresult" <<'PY'
import sys, xml.etree.ElementTree as ET
runs = [a for f in sys.argv[1:] for a in ET.parse(f).getroot().findall('assembly')]
passed = sum(int(a.get('passed')) for a in runs)
failed = sum(int(a.get('failed')) + int(a.get('errors', 0)) for a in runs)
print(f'{passed} passed, {failed} failed')
PY
exit $status
