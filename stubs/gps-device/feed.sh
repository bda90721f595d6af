#!/bin/bash
# Part of the stand-in for the Bluetooth GPS receiver (see start.sh): writes the lines of a file of
# NMEA sentences to the feed end of the pty pair, one a second, as a receiver sends them.
# Usage: feed.sh <file> [feed]     (default feed /tmp/gps-feed)
exec 3> "${2:-/tmp/gps-feed}"
while IFS= read -r line; do
    printf '%s\r\n' "$line" >&3
    sleep 1
done < "$1"
