#!/usr/bin/env bash
# Starts QBNeedles against the stand-ins: builds when needed, starts the case-management web-service stand-in on
# 127.0.0.1:5080 with a fresh copy of its seed data, lays a fresh copy of the sample QuickBooks company file, and runs
# the program under Mono. Data goes to $QBNEEDLES_DATA (default ~/QBNeedles).
set -euo pipefail
cd "$(dirname "$0")"
exe=src/bin/Debug/net48/QBNeedles.exe
api=stubs/NeedlesApi/bin/Debug/net48/NeedlesApi.exe
if [ ! -f "$exe" ] || [ ! -f "$api" ] || [ -n "$(find src stubs -name '*.cs' -newer "$exe" | head -n 1)" ]; then
    dotnet build QBNeedles.sln
fi
data=${QBNEEDLES_DATA:-$HOME/QBNeedles}
mkdir -p "$data"
cp stubs/NeedlesApi/seed.json "$data/needles.json"
cp stubs/QBXMLRP2/SampleCompany.xml "$data/Company.xml"
mono "$api" --port 5080 --data "$data/needles.json" &
api_pid=$!
trap 'kill $api_pid 2>/dev/null' EXIT
sleep 1
MONO_IOMAP=all mono "$exe"
