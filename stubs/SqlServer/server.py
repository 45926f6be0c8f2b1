#!/usr/bin/env python3
"""SQL Server stand-in: a small TDS 7.4 server that Mono's System.Data.SqlClient connects to on 127.0.0.1.

It stores each database in one SQLite file in the data folder, rewrites the T-SQL the product sends into SQLite
SQL and does the server-side work itself (sessions, catalog, backup/restore, DBCC). Start:
    python3 stubs/SqlServer/server.py --port 14330 --data <folder> --schema Database
"""
import argparse
import os
import socket
import sys
import threading
import traceback

sys.dont_write_bytecode = True   # no __pycache__ in the checkout
sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))

import tds  # noqa: E402
from engine import Server, Out  # noqa: E402
from session import Session  # noqa: E402
from tsql import SqlError  # noqa: E402


DEBUG = os.environ.get('SQLSTUB_DEBUG')   # 1: print every request to stderr; a path: append them to that file
DEBUG = DEBUG and (sys.stderr if DEBUG == '1' else open(DEBUG, 'a'))


def serve_client(server, sock):
    conn = tds.Conn(sock)
    session = None
    try:
        ptype, _, data = conn.read_message()
        if ptype == tds.PRELOGIN:
            conn.send(tds.prelogin_reply())
            ptype, _, data = conn.read_message()
        if ptype != tds.LOGIN7:
            return
        login = tds.parse_login7(data)
        out = Out()
        try:
            session = Session(server, sock, login)
        except SqlError as e:
            out.add(tds.message(e.number if e.number != 911 else 4060, str(e), 14, server='CALLERIA'))
            out.items.append([0xFD, tds.DONE_ERROR, 0, 0])
            conn.send(out.finish())
            return
        size = min(max(login['packet_size'] or 4096, 512), 32767)
        out.add(tds.envchange(1, session.db, 'master'))
        out.add(tds.message(5701, "Changed database context to '%s'." % session.db, 0, info=True, server='CALLERIA'))
        out.add(tds.envchange(7, tds.COLLATION, b''))
        out.add(tds.envchange(2, 'us_english', ''))
        out.add(tds.loginack())
        out.add(tds.envchange(4, str(size), '4096'))
        conn.send(out.finish())
        conn.packet_size = size
        while True:
            ptype, status, data = conn.read_message()
            out = Out()
            if DEBUG:
                print(session.spid, session.host, ptype, data if ptype != tds.BATCH else
                      tds.skip_all_headers(data).decode('utf-16-le'), file=DEBUG, flush=True)
            if status & 0x08 and ptype in (tds.BATCH, tds.RPC, tds.TM):
                session.reset()
            try:
                if ptype == tds.BATCH:
                    session.batch(tds.skip_all_headers(data).decode('utf-16-le'), out)
                elif ptype == tds.RPC:
                    session.rpc(tds.parse_rpc(data), out)
                elif ptype == tds.TM:
                    session.tm(data, out)
                elif ptype == tds.ATTENTION:
                    conn.send(tds.done(tds.DONE_ATTN, 0, 0))
                    continue
            except SqlError as e:
                out.error(e)
            except Exception as e:  # a fault of the stand-in itself reaches the client as a SQL error
                traceback.print_exc(file=DEBUG or sys.stderr)
                out.error(SqlError(50000, 'stand-in: %s: %s' % (type(e).__name__, e)))
            if session.spid not in server.sessions:   # killed meanwhile
                return
            conn.send(out.finish())
    except (EOFError, ConnectionError, OSError):
        pass
    finally:
        if session is not None:
            session.close()
        try:
            sock.close()
        except OSError:
            pass


def browser(server, port, udp_port, instance):
    """SQL Browser (SSRP on UDP 1434): tells clients of "127.0.0.1\\<instance>" the TCP port."""
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    try:
        sock.bind(('127.0.0.1', udp_port))
    except OSError:
        print('SQL Browser port %d in use: not answering it' % udp_port, file=sys.stderr, flush=True)
        return
    reply = ('ServerName;CALLERIA;InstanceName;%s;IsClustered;No;Version;15.0.2000.5;tcp;%d;;' % (instance, port)).encode()
    while True:
        data, addr = sock.recvfrom(1024)
        if data[:1] in (b'\x02', b'\x03', b'\x04'):
            sock.sendto(b'\x05' + len(reply).to_bytes(2, 'little') + reply, addr)


def watch_parent(pid):
    import time
    while True:
        time.sleep(2)
        try:
            os.kill(pid, 0)
        except OSError:
            os._exit(0)


def main():
    ap = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    ap.add_argument('--port', type=int, default=14330)
    ap.add_argument('--host', default='127.0.0.1')
    ap.add_argument('--data', default=os.path.join(os.getcwd(), 'sqldata'))
    ap.add_argument('--schema', help='folder of *.sql scripts loaded at start (Database/)')
    ap.add_argument('--instance', default='CALLERIA', help='instance name the SQL Browser answer gives')
    ap.add_argument('--browser-port', type=int, default=None,
                    help='UDP port of the SQL Browser answer (default 1434 when --port is 14330, else none; 0: none)')
    ap.add_argument('--parent-pid', type=int, help='stop when this process ends (tests)')
    args = ap.parse_args()
    if args.parent_pid:
        threading.Thread(target=watch_parent, args=(args.parent_pid,), daemon=True).start()
    server = Server(args.data)
    if args.schema:
        server.load_schema(args.schema)
    lsock = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    lsock.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    lsock.bind((args.host, args.port))
    lsock.listen(64)
    if args.browser_port is None:
        args.browser_port = 1434 if args.port == 14330 else 0
    if args.browser_port:
        threading.Thread(target=browser, args=(server, lsock.getsockname()[1], args.browser_port, args.instance),
                         daemon=True).start()
    print('SQL Server stand-in listening on %s:%d, data %s' % (args.host, lsock.getsockname()[1], server.data),
          flush=True)
    while True:
        sock, _ = lsock.accept()
        sock.setsockopt(socket.IPPROTO_TCP, socket.TCP_NODELAY, 1)
        threading.Thread(target=serve_client, args=(server, sock), daemon=True).start()


if __name__ == '__main__':
    main()
