#!/bin/bash
# Packs the client's setup stand-in into the package the stand-in vendor server serves:
#   stubs/make_setup_package.sh <server files folder> [version]
# writes <folder>/IxneviaSetup.7z (IxneviaSetup.exe, Ixnevia.exe, version.txt) and <folder>/version.txt.
# Build first (dotnet build GarleTro.slnx); needs p7zip (7z).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
folder="$(mkdir -p "$1" && cd "$1" && pwd)"
version="${2:-1.0.0.0}"
work="$(mktemp -d)"
cp "$here/IxneviaSetup/bin/Debug/net48/IxneviaSetup.exe" "$here/IxneviaClient/bin/Debug/net48/Ixnevia.exe" "$work/"
echo "$version" > "$work/version.txt"
echo "$version" > "$folder/version.txt"
rm -f "$folder/IxneviaSetup.7z"
(cd "$work" && 7z a -bd -y "$folder/IxneviaSetup.7z" IxneviaSetup.exe Ixnevia.exe version.txt > /dev/null)
rm -rf "$work"
