#!/usr/bin/env bash
# The OOBE registration run: makes the Windows OOBE files the support monitor reads, points its
# URLRedirection.xml at the stand-in registration service, and starts the monitor host twice;
# the first start uploads and writes the marker, the second finishes at once.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
host="$here/bin/Debug/net48/MonitorHost.exe"
service="$here/../../stubs/RegistrationService/bin/Debug/net48/RegistrationService.exe"
export MONO_IOMAP=all
work=$(mktemp -d)
export HOME="$work/home"
programdata=/usr/share
oobe=/oobe/Info
registration="$programdata/OEM/Alririo Registration"

registry() { csharp -e "Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\SOFTWARE\\OEM\\$1\", \"$2\", \"$3\");" >/dev/null; }
cleanup() {
    kill "$service_pid" 2>/dev/null || true
    rm -rf "$oobe" "$registration" "$programdata/alririo/CareCenter/Registration"
    # Also the monitors' stored state, so that the next run starts over.
    csharp -e 'foreach (string[] v in new[] { new[] { "Metadata", "Brand" }, new[] { "CareCenter", "Model" } }) { using (var k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\" + v[0], true)) { if (k != null) k.DeleteValue(v[1], false); } } foreach (string m in new[] { "PluginName_MonitorOOBE", "PluginName_MonitorRemindRegister" }) Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\OEM\Monitor\" + m, false);' >/dev/null
    rm -rf "$work"
}
trap cleanup EXIT

registry Metadata Brand Alririo
registry CareCenter Model Commercial
mkdir -p "$oobe"
echo '<UserChoices/>' > "$oobe/userchoices.xml"
head -c 64 /dev/urandom > "$oobe/userdata.blob"
head -c 32 /dev/urandom > "$oobe/sessionkey.blob"

mono "$service" "$work" & service_pid=$!
while [ ! -f "$work/lookup.url" ]; do sleep 0.2; done
mkdir -p "$HOME"
cert-sync --quiet --user "$work/service.pem"
country=$(csharp -e 'print(System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName);')
mkdir -p "$programdata/alririo/CareCenter/Registration"
echo "<countries><country isocode=\"$country\" url=\"$(cat "$work/lookup.url")\"/></countries>" \
    > "$programdata/alririo/CareCenter/Registration/URLRedirection.xml"

mono "$host" --seconds 1
ls "$registration"
test -f "$registration/NoNeedSendOOBE.dat"
echo "--- second start"
mono "$host" --seconds 1
