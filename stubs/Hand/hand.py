#!/usr/bin/env python3
"""Stand-in for a dexterous hand (or the Lannorix controller) on a serial line.

plug.sh runs it on the far end of a pty: it reads what the program sends on stdin, answers on
stdout and prints what it gets on stderr.
- command 00 (identify): a type-00 reply from its id, written in two pieces a moment apart;
- commands 4F and 51: the six positions and speeds, with "bad check" when the check byte is
  wrong (a live 51 frame only when it differs from the one before);
- a text line: printed as it is.
"""
import argparse
import os
import sys
import time

parser = argparse.ArgumentParser()
parser.add_argument("--id", default="02", help="hand id, hex")
hand_id = int(parser.parse_args().id, 16)


def say(text):
    print(text, file=sys.stderr, flush=True)


def check(body):
    result = 0
    for b in body:
        result ^= b
    return result


buffer = b""
last_live = None
while True:
    chunk = os.read(0, 4096)
    if not chunk:
        break
    buffer += chunk
    while buffer:
        if b"\x55\xaa".startswith(buffer[:2]):
            if len(buffer) < 6 or len(buffer) < 7 + buffer[5]:
                break
            raw, buffer = buffer[:7 + buffer[5]], buffer[7 + buffer[5]:]
            command, data = raw[4], raw[6:-1]
            if command == 0x00:
                body = bytes([0x01, hand_id, 0x00, 1, hand_id])
                reply = b"\x55\xaa" + body + bytes([check(body)])
                os.write(1, reply[:5])
                time.sleep(0.05)
                os.write(1, reply[5:])
                say("identify: answered as %02X" % hand_id)
            elif command in (0x4F, 0x51) and not (command == 0x51 and raw == last_live):
                last_live = raw if command == 0x51 else last_live
                servos = ["%d/%d" % (data[i] | data[i + 1] << 8, data[i + 2]) for i in range(0, len(data) - 2, 3)]
                say("%02X to %02X: %s%s" % (command, raw[2], " ".join(servos),
                                            "" if check(raw[2:-1]) == raw[-1] else " bad check"))
        elif b"\n" in buffer:
            line, _, buffer = buffer.partition(b"\n")
            say("text: " + line.decode(errors="replace"))
        else:
            break
