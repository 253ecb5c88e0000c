#!/usr/bin/env python3
"""Stand-in, not the product: the virtual serial cable.

Opens a pseudo-terminal, links its device as LINK (default /dev/ttyUSB0) so that a program finds it
among the serial ports, and plays the device side of SCRIPT, a file in the scripted-device format:
"> hex bytes" is what the program must write next, each "< hex bytes" after it is sent back, "#"
starts a comment. Bytes that do not match the next "> " line get no answer. Prints "ready" once the
link exists; runs until it is stopped, then removes the link. Mono needs libptyshim.so (LD_PRELOAD)
to open a pty as a serial port.

    python3 cable.py SCRIPT [LINK]
"""
import os, signal, sys, tty


def load(path):
    steps = []
    for raw in open(path):
        line = raw.split("#")[0].strip()
        if line[:1] in (">", "<"):
            data = bytes(int(b, 16) for b in line[1:].split())
            if line[0] == ">":
                steps.append((data, []))
            elif steps:
                steps[-1][1].append(data)
    return steps


def main():
    steps = load(sys.argv[1])
    link = sys.argv[2] if len(sys.argv) > 2 else "/dev/ttyUSB0"
    master, slave = os.openpty()
    tty.setraw(master)
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print("ready", flush=True)
    received = b""
    try:
        while True:
            received += os.read(master, 4096)
            while steps and len(received) >= len(steps[0][0]):
                expected, answers = steps[0]
                if received.startswith(expected):
                    steps.pop(0)
                    for answer in answers:
                        os.write(master, answer)
                received = received[len(expected):]
            if not steps:
                received = b""
    finally:
        os.remove(link)


if __name__ == "__main__":
    main()
