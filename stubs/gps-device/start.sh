#!/bin/bash
# Stand-in for the Bluetooth GPS receiver: a pty pair made with socat. Its port end is linked at a
# /dev/ttyUSB<n> name, which SerialPort.GetPortNames lists; what is written to the other end (the
# feed) arrives on the port, and feed.sh writes NMEA sentences there. It also builds modemshim.so,
# which the viewer must preload so that Mono's SerialPort can open a pty.
# Usage: start.sh [port] [feed]     (defaults /dev/ttyUSB0 and /tmp/gps-feed)
#        start.sh --build           (only build modemshim.so)
here=$(cd "$(dirname "$0")" && pwd)
[ "$here/modemshim.so" -nt "$here/modemshim.c" ] || gcc -shared -fPIC -o "$here/modemshim.so" "$here/modemshim.c" -ldl || exit 1
[ "$1" = "--build" ] && exit 0
exec socat pty,raw,echo=0,link="${1:-/dev/ttyUSB0}" pty,raw,echo=0,link="${2:-/tmp/gps-feed}"
