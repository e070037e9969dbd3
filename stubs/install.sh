#!/bin/sh
# Stand-in for the installer's part: writes HKLM SOFTWARE\NORRIDOR InstallPath and ProgramData into
# Mono's registry (/etc/mono/registry/LocalMachine, or $MONO_REGISTRY_PATH) and creates the folders, for a given install
# folder. Usage: stubs/install.sh INSTALL_FOLDER [PROGRAMDATA_FOLDER]
# The built programs are copied to INSTALL_FOLDER/Config, /Guardian and /Comm when they exist.
set -e
install=$(realpath -m "${1:?install folder}")
data=$(realpath -m "${2:-$install/ProgramData}")
top=$(cd "$(dirname "$0")/.." && pwd)
key=${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/norridor
mkdir -p "$key" "$install" "$data/Config" "$data/Logs"
cat > "$key/values.xml" <<XML
<values>
<value name="InstallPath" type="string">$install</value>
<value name="ProgramData" type="string">$data</value>
</values>
XML
for part in 002_ProcessControl/bin/Debug/net48:Config 003_ClientCommand/Guardian/bin/Debug/net48:Guardian 001_App/bin/Debug/net48:Comm; do
    from="$top/${part%%:*}"; to="$install/${part##*:}"
    [ -d "$from" ] && mkdir -p "$to" && cp -r "$from"/. "$to"/
done
[ -f "$install/Comm/Comm.exe" ] && ln -sf Comm.exe "$install/Comm/Comm.EXE"   # the name Config.XML gives it
# HKCU Software\Microsoft\Windows\CurrentVersion\Run, which Windows always has (Config.exe's auto start).
mkdir -p "$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"
echo "InstallPath=$install ProgramData=$data"
