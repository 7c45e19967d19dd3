#!/bin/sh
# Makes the TALVAVAN stand-in's installer files in the folder $1: small programs that carry a
# file version, named <application>.exe (setup and update) and <application>-ClickAndGo.exe.
# ReportingService.exe is padded to more than two download parts; a click-and-go file ends with
# the tail that the portal fills: an argument area of B bytes, B, an A block of A bytes, A.
set -e
out="$1"
mkdir -p "$out"
for app in Cati:3.2.0.1 SyvonixFace:2.1.0.7 FaceForCE:1.4.2.0 ReportingService:5.0.1.3 Supervisor:4.6.0.12 WebProd:1.0.0.9 Supervisor-ClickAndGo:4.6.0.12 Cati-ClickAndGo:3.2.0.1; do
    name="${app%%:*}"
    printf '[assembly: System.Reflection.AssemblyFileVersion("%s")]\nclass Setup { static void Main() { System.Console.WriteLine("%s"); } }\n' "${app#*:}" "$name" > "$out/$name.cs"
    mcs -nologo -out:"$out/$name.exe" "$out/$name.cs"
    rm "$out/$name.cs"
done
head -c 2500000 /dev/urandom >> "$out/ReportingService.exe"
for name in Supervisor-ClickAndGo Cati-ClickAndGo; do
    head -c 1024 /dev/zero >> "$out/$name.exe"
    printf '\000\004\000\000CLGO\004\000\000\000' >> "$out/$name.exe"
done
