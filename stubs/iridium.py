#!/usr/bin/env python3
"""Stand-in for the Iridium 9602/9603 SBD satellite modem that miriRel's `sat` command talks to.

It opens a pty, links it at --link (the SatellitePort setting points there) and answers the AT
commands miriRel sends, with the modem's reply format (echo, <CR><LF> framed lines, OK/ERROR):
AT, ATE0/ATE1, +CGMI, +CGMR, +CGSN, +CSQ, +SBDSX, +SBDIX, +SBDRT, +SBDD0/1/2.
It keeps the modem's state: the mobile-terminated (MT) buffer, MOMSN/MTMSN, the ring alert flag
and the queue of MT messages waiting at the gateway. Each --queue TEXT and each line typed on
stdin queues one MT message at the gateway and raises a ring alert (SBDRING).

    python3 stubs/iridium.py --link /tmp/iridium1 [--queue "hello"] [--csq 4]
"""
import argparse
import os
import select
import signal
import sys
import tty

p = argparse.ArgumentParser(description=__doc__.splitlines()[0])
p.add_argument("--link", default="/tmp/iridium1", help="path linked to the modem's pty")
p.add_argument("--imei", default="300434063839690")
p.add_argument("--csq", type=int, default=4, help="signal strength 0..5 (0: no network service)")
p.add_argument("--queue", action="append", default=[], help="MT message waiting at the gateway")
args = p.parse_args()

REVISION = ["Call Processor Version: TA16005", "Modem DSP Version: 1.7 svn: 2358",
            "DBB Version: 0x0001 (ASIC)", "RFA VersionSrv: 0x0007", "NVM Version: KVS",
            "Hardware Version: BOOT07d2/9603NrevDB/04/RAW0d", "BOOT Version: TA16005 (rev exp)"]

state = {"echo": True, "momsn": 0, "mt": None, "mtmsn": -1, "gateway_mtmsn": 0,
         "ra": 0, "waiting": 0, "queue": []}

master, slave = os.openpty()
tty.setraw(slave)
if os.path.lexists(args.link):
    os.remove(args.link)
os.symlink(os.ttyname(slave), args.link)
signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
print("Iridium stand-in on %s -> %s" % (args.link, os.ttyname(slave)), flush=True)


def send(text):
    os.write(master, text.encode("latin-1"))


def queue_message(text):
    # The gateway holds the message and rings the modem; the count is updated by the ring alert.
    state["queue"].append(text)
    state["ra"] = 1
    state["waiting"] = len(state["queue"])
    send("SBDRING\r\n")
    print("queued MT message %r (%d waiting)" % (text, len(state["queue"])), flush=True)


def sbd_session():
    if args.csq == 0:
        return "+SBDIX: 32, %d, 2, 0, 0, %d" % (state["momsn"], state["waiting"])
    mt_status, length = 0, 0
    if state["queue"]:
        state["mt"] = state["queue"].pop(0)
        state["gateway_mtmsn"] += 1
        state["mtmsn"] = state["gateway_mtmsn"]
        mt_status, length = 1, len(state["mt"])
    state["ra"] = 0
    state["waiting"] = len(state["queue"])
    reply = "+SBDIX: 0, %d, %d, %d, %d, %d" % (state["momsn"], mt_status,
                                               state["mtmsn"] if mt_status else 0, length, state["waiting"])
    state["momsn"] = (state["momsn"] + 1) % 65536
    return reply


def answer(cmd):
    """Reply lines for one command (None: ERROR)."""
    c = cmd.upper()
    if c == "AT":
        return []
    if c in ("ATE", "ATE0", "ATE1"):
        state["echo"] = c == "ATE1"
        return []
    if c == "AT+CGMI":
        return ["Iridium"]
    if c == "AT+CGMR":
        return REVISION
    if c == "AT+CGSN":
        return [args.imei]
    if c == "AT+CSQ":
        return ["+CSQ:%d" % args.csq]
    if c == "AT+SBDSX":
        mt = 1 if state["mt"] is not None else 0
        return ["+SBDSX: 0, %d, %d, %d, %d, %d" % (state["momsn"], mt, state["mtmsn"] if mt else -1,
                                                 state["ra"], state["waiting"])]
    if c in ("AT+SBDIX", "AT+SBDIXA"):
        return [sbd_session()]
    if c == "AT+SBDRT":
        return ["+SBDRT:\r" + (state["mt"] or "")]
    if c in ("AT+SBDD0", "AT+SBDD1", "AT+SBDD2"):
        if c != "AT+SBDD0":
            state["mt"], state["mtmsn"] = None, -1
        return ["0"]
    return None


for text in args.queue:
    queue_message(text)


def serve():
    pending = b""
    inputs = [master, sys.stdin]
    while True:
        ready, _, _ = select.select(inputs, [], [])
        if sys.stdin in ready:
            line = sys.stdin.readline()
            if not line:
                inputs.remove(sys.stdin)
            elif line.strip():
                queue_message(line.strip())
        if master in ready:
            pending += os.read(master, 1024)
            while b"\r" in pending:
                raw, pending = pending.split(b"\r", 1)
                cmd = raw.decode("latin-1").strip()
                if not cmd:
                    continue
                if state["echo"]:
                    send(cmd + "\r")
                lines = answer(cmd)
                print("<- %s  -> %s" % (cmd, "ERROR" if lines is None else " | ".join(l.replace("\r", " ") for l in lines) or "OK"),
                      flush=True)
                if lines is None:
                    send("\r\nERROR\r\n")
                    continue
                for l in lines:
                    send("\r\n" + l + "\r\n")
                send("\r\nOK\r\n")


try:
    serve()
finally:
    os.remove(args.link)
