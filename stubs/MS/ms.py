#!/usr/bin/env python3
"""Stand-in for the motion-capture program's (MS) data broadcast.

  ms.py udp HOST PORT NAME...   sends a frame to HOST:PORT about ten times a second
  ms.py tcp PORT NAME...        listens on 127.0.0.1:PORT and sends frames to each client
A frame is one line of text: the actor names, split by ','.
"""
import socket
import sys
import threading
import time

if len(sys.argv) < 4:
    sys.exit(__doc__)
udp = sys.argv[1] == "udp"
frame = (",".join(sys.argv[4:] if udp else sys.argv[3:]) + "\n").encode()


def send(out):
    while True:
        out(frame)
        time.sleep(0.1)


if udp:
    sender = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    send(lambda data: sender.sendto(data, (sys.argv[2], int(sys.argv[3]))))


def serve(client):
    try:
        send(client.sendall)
    except OSError:
        print("client gone", flush=True)


server = socket.create_server(("127.0.0.1", int(sys.argv[2])))
while True:
    client, address = server.accept()
    print("client", address, flush=True)
    threading.Thread(target=serve, args=(client,), daemon=True).start()
