#!/bin/sh
# Starts the device stand-in: a socat pseudo-terminal pair in $TALVANIA_DEVICE_DIR (default
# /tmp/talvania-device), ttyApp for the program and ttyDevice for the stand-in, which loads
# device.xml, registers ttyApp as the system's serial port and logs to device.log there.
# With a command as arguments, it runs the command and stops the stand-in when the command ends.
set -e
here=$(cd "$(dirname "$0")" && pwd)
dir=${TALVANIA_DEVICE_DIR:-/tmp/talvania-device}
mkdir -p "$dir"
rm -f "$dir/ttyApp" "$dir/ttyDevice"
socat pty,raw,echo=0,link="$dir/ttyApp" pty,raw,echo=0,link="$dir/ttyDevice" &
socat=$!
while [ ! -e "$dir/ttyDevice" ]; do sleep 0.1; done
mono "$here/../../bin/DeviceStandIn/DeviceStandIn.exe" "$dir/ttyDevice" "$here/device.xml" "$dir/ttyApp" > "$dir/device.log" 2>&1 &
device=$!
until grep -q "device stand-in:" "$dir/device.log" 2>/dev/null; do sleep 0.1; done
echo "device stand-in on $dir/ttyApp, log: $dir/device.log"
if [ $# -gt 0 ]; then
  status=0
  "$@" || status=$?
  kill $device $socat 2>/dev/null || true
  exit $status
fi
