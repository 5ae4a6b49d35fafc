#!/usr/bin/env bash
# Part of the stand-in hand: plugs one in as /dev/ttyUSB<n> (n defaults to 0) until stopped
# (Ctrl-C), which unplugs it. Options after n go to hand.py, e.g. --id 05.
n=${1:-0}
shift
exec socat pty,link=/dev/ttyUSB$n,raw,echo=0 EXEC:"python3 -u $(dirname "$0")/hand.py${*:+ $*}"
