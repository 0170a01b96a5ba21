#!/usr/bin/env bash
# Starts the backend stand-in on its sample data (127.0.0.1:5080, as Assets/Application.config says),
# then the app on the device stand-in, which reads typed commands from standard input.
set -e
cd "$(dirname "$0")"
dotnet build Talratro.slnx -nologo -v q >/dev/null
data="${DEVICE_HOME:-$PWD/.device-home}"
mkdir -p "$data"
mono stubs/Backend/bin/Debug/net48/Talratro.Backend.exe 5080 stubs/Backend/data "$data/backend-state.json" >"$data/backend.log" 2>&1 &
backend=$!
trap 'kill $backend 2>/dev/null' EXIT
sleep 1
HOME="$data" mono stubs/Device/bin/Debug/net48/Device.exe SydaRa.Talratro.Client.Android/bin/Debug/net48/SydaRa.Talratro.Client.Android.dll
