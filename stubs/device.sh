#!/usr/bin/env bash
# Stand-in for the serial cable and the device: a pty pair made by socat.
# The program opens the first path as its port; at the second, the device's end, a person or a
# test writes what the device sends and reads what the program sent.
# Use: bash stubs/device.sh PORT_PATH DEVICE_PATH   (runs until it is ended)
exec socat pty,raw,echo=0,link="${1:-/tmp/ttyTrolley}" pty,raw,echo=0,link="${2:-/tmp/ttyDevice}"
