#!/usr/bin/env python3
"""Stand-in radio: the radio is a device that can't be had here. It makes a pseudo-terminal,
links it at the path given (default /tmp/zalnodor-radio) to play the radio's CAT serial port,
and prints each CAT command, up to its ';', that arrives there."""
import os
import sys
import tty

link = sys.argv[1] if len(sys.argv) > 1 else "/tmp/zalnodor-radio"
master, slave = os.openpty()
tty.setraw(slave)
if os.path.lexists(link):
    os.remove(link)
os.symlink(os.ttyname(slave), link)
print(f"radio on {link}", flush=True)
pending = b""
while True:
    pending += os.read(master, 1024)
    *commands, pending = pending.split(b";")
    for command in commands:
        print(command.decode("ascii", "replace") + ";", flush=True)
