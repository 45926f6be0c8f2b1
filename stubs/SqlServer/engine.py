"""SQL Server stand-in: databases (one SQLite file each), sessions and T-SQL execution."""
import datetime
import decimal
import json
import os
import re
import sqlite3
import sys
import threading

import functions
import tds
from tsql import SqlError

SYSTEM_DBS = ('master', 'tempdb', 'model', 'msdb')
CATALOG = ('sys_databases', 'sys_master_files', 'sys_tables', 'sys_server_principals', 'sys_database_files',
           'sys_sql_logins', 'sys_parameters', 'sysprocesses', 'sysusers', 'sys_dm_io_virtual_file_stats')


# ---- typed values read back from SQLite (the declared column type picks the TDS type)
class DTS(str): pass
class DS(str): pass
class Big(int): pass
class Bit(int): pass
class RV(bytes): pass


def _conv(fn):
    def c(b):
        try:
            return fn(b)
        except (ValueError, decimal.InvalidOperation):
            return b.decode('utf-8', 'replace')
    return c


for _n in ('int', 'integer'):
    sqlite3.register_converter(_n, _conv(lambda b: int(b)))
sqlite3.register_converter('bigint', _conv(lambda b: Big(int(b))))
sqlite3.register_converter('bit', _conv(lambda b: Bit(1 if b.strip() in (b'1', b'true', b'True') else int(float(b)))))
sqlite3.register_converter('float', _conv(float))
for _n in ('decimal', 'money'):
    sqlite3.register_converter(_n, _conv(lambda b: decimal.Decimal(b.decode())))
sqlite3.register_converter('datetime', lambda b: DTS(b.decode('utf-8', 'replace')))
sqlite3.register_converter('date', lambda b: DS(b.decode('utf-8', 'replace')))
sqlite3.register_converter('varbinary', bytes)
sqlite3.register_converter('rowversion', lambda b: RV(int(b).to_bytes(8, 'big')) if b.isdigit() else RV(b))
sqlite3.register_adapter(datetime.datetime, functions.dtstr)
sqlite3.register_adapter(datetime.date, lambda d: d.strftime('%Y-%m-%d'))
sqlite3.register_adapter(decimal.Decimal, lambda d: float(d) if d != int(d) else int(d))
sqlite3.register_adapter(bool, int)
sqlite3.register_adapter(Bit, int)
sqlite3.register_adapter(Big, int)
sqlite3.register_adapter(DTS, str)
sqlite3.register_adapter(DS, str)
sqlite3.register_adapter(RV, bytes)

CANON_DT = re.compile(r'^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}$')


def column_type(values):
    kinds = set(type(v) for v in values if v is not None)
    if not kinds:
        return ('nvarchar', 0)
    if kinds <= {RV}:
        return ('timestamp', 0)
    if kinds <= {bytes, RV, bytearray}:
        return ('varbinary', int(any(len(v) > 8000 for v in values if v is not None)))
    if kinds <= {DTS}:
        return ('datetime', 0)
    if kinds <= {DS}:
        return ('date', 0)
    if kinds <= {Bit, bool}:
        return ('bit', 0)
    if kinds <= {Big, int, Bit, bool}:
        big = Big in kinds or any(not -2 ** 31 <= v < 2 ** 31 for v in values if v is not None)
        return ('bigint' if big else 'int', 0)
    if kinds <= {decimal.Decimal, int, Big}:
        scale = max(max(0, -decimal.Decimal(v).as_tuple().exponent) for v in values if v is not None)
        return ('decimal', min(scale, 10))
    if kinds <= {float, int, Big, Bit}:
        return ('float', 0)
    if kinds == {str} and all(CANON_DT.match(v) for v in values if v is not None):
        return ('datetime', 0)
    return ('nvarchar', int(any(len(tds.to_text(v)) > 4000 for v in values if v is not None)))


class Out:
    """Collects the reply tokens of one request."""

    def __init__(self):
        self.items = []

    def add(self, b):
        self.items.append(b)

    def done(self, count=None, cmd=0xC1, token=0xFD):
        self.items.append([token, 0 if count is None else tds.DONE_COUNT, cmd, count or 0])

    def error(self, e):
        self.items.append(tds.message(e.number, str(e), e.cls, server='CALLERIA'))
        self.items.append([0xFD, tds.DONE_ERROR, 0, 0])

    def finish(self):
        dones = [i for i, x in enumerate(self.items) if isinstance(x, list) and x[0] in (0xFD, 0xFE)]
        if not dones or any(not isinstance(x, list) for x in self.items[dones[-1] + 1:]):
            self.items.append([0xFD, 0, 0, 0])
            dones.append(len(self.items) - 1)
        out = []
        for i, x in enumerate(self.items):
            if isinstance(x, list):
                status = x[1] | (0 if i == dones[-1] else tds.DONE_MORE)
                if x[0] == 0xFF:
                    status |= tds.DONE_MORE
                out.append(tds.done(status, x[3], x[2], x[0]))
            else:
                out.append(x)
        return b''.join(out)


class Return(Exception):
    def __init__(self, value):
        self.value = value


class Break(Exception):
    pass


class Server:
    def __init__(self, data_dir):
        self.data = os.path.abspath(data_dir)
        os.makedirs(self.data, exist_ok=True)
        self.lock = threading.RLock()
        self.sessions = {}
        self.next_spid = 51
        self.generation = 0   # counts databases created/dropped: sessions then attach them again
        self.catalog_path = os.path.join(self.data, 'catalog.json')
        if os.path.exists(self.catalog_path):
            with open(self.catalog_path) as f:
                self.catalog = json.load(f)
        else:
            self.catalog = {'databases': {}, 'logins': {'sa': {'type': 'S'}}}
            for name in SYSTEM_DBS:
                self.create_database(name)

    def save(self):
        with self.lock, open(self.catalog_path, 'w') as f:
            json.dump(self.catalog, f, indent=1)

    def db_file(self, name):
        return os.path.join(self.data, name.lower() + '.sqlite')

    def db(self, name):
        return self.catalog['databases'].get((name or '').strip().lower())

    def create_database(self, name):
        name = name.lower()
        with self.lock:
            if name in self.catalog['databases']:
                raise SqlError(1801, "Database '%s' already exists. Choose a different database name." % name)
            ids = [d['id'] for d in self.catalog['databases'].values()]
            self.catalog['databases'][name] = {
                'id': max(ids + [0]) + 1, 'state': 'ONLINE', 'user_access': 'MULTI_USER', 'compat': 150,
                'recovery': 'FULL', 'read_only': 0, 'created': functions.getdate(), 'users': {}}
            c = sqlite3.connect(self.db_file(name))
            c.execute('PRAGMA journal_mode=WAL')
            c.execute('CREATE TABLE IF NOT EXISTS __keys (tbl TEXT COLLATE NOCASE, col TEXT COLLATE NOCASE)')
            c.execute('CREATE TABLE IF NOT EXISTS __procs (name TEXT PRIMARY KEY COLLATE NOCASE, kind TEXT, '
                      'body TEXT, created TEXT)')
            c.commit()
            c.close()
            self.save()

    def new_spid(self, session):
        with self.lock:
            spid = self.next_spid
            self.next_spid += 1
            self.sessions[spid] = session
            return spid

    def load_schema(self, folder):
        """Runs Database/core.sql, then every other Database/*.sql in name order; GO lines split batches."""
        import session as sessmod
        s = sessmod.Session(self, None, {'host': 'loader', 'user': 'sa', 'app': 'schema loader', 'database': 'master'})
        s.loading = True
        for fn in sorted(os.listdir(folder), key=lambda n: (n.lower() != 'core.sql', n.lower())):
            if not fn.lower().endswith('.sql'):
                continue
            with open(os.path.join(folder, fn), encoding='utf-8-sig') as f:
                text = f.read()
            s.use('master' if fn.lower() == 'core.sql' or not self.db('calleria') else 'calleria')
            for batch in re.split(r'^\s*GO\s*$', text, flags=re.M | re.I):
                if batch.strip():
                    out = Out()
                    s.batch(batch, out)
                    for x in out.items:   # a failing batch is reported and skipped; the others still load
                        if isinstance(x, bytes) and x[:1] == b'\xaa':
                            n = int.from_bytes(x[9:11], 'little')
                            print('schema %s: %s\n  in: %s' % (fn, x[11:11 + 2 * n].decode('utf-16-le'),
                                                              batch.strip()[:300]), file=sys.stderr, flush=True)
        s.close()
