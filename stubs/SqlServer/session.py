"""SQL Server stand-in: one client session (spid) and the T-SQL it runs against SQLite."""
import datetime
import re
import sqlite3

import admin
import functions
import routines
import tds
from engine import Return, Break, column_type, CATALOG
from routines import parse_routine, _depth
from tsql import SqlError, Tok, tokenize, split_statements, rewrite, render, split_top, match_paren

CMD = {'INSERT': 0xC3, 'DELETE': 0xC4, 'UPDATE': 0xC5, 'MERGE': 0x117, 'TRUNCATE': 0xC4}
SP_TYPES = {0x26: {1: 'int', 2: 'int', 4: 'int', 8: 'bigint'}, 0x68: 'bit', 0x6D: 'float', 0x6A: 'decimal',
            0x6C: 'decimal', 0x6E: 'decimal', 0x6F: 'datetime', 0x28: 'date', 0x2A: 'datetime', 0xA5: 'varbinary',
            0xAD: 'varbinary', 0x22: 'varbinary'}


class Session(admin.Admin, routines.Routines):
    def __init__(self, server, sock, login):
        self.server, self.sock = server, sock
        self.host, self.user, self.app = login['host'], login['user'] or 'sa', login['app']
        self.login_time = functions.getdate()
        self.last_batch = self.login_time
        self.status, self.command = 'sleeping', 'AWAITING COMMAND'
        self.conn, self.db, self.tvfs = None, None, {}
        self.nocount = self.fmtonly = self.browse = self.loading = False
        self.txn = None
        self.check_login(login.get('password'))
        self.spid = server.new_spid(self)
        self.login_db = (login['database'] or server.catalog['logins'].get(self.user, {}).get('default_db')
                         or 'master').lower()
        try:
            self.use(self.login_db)
        except SqlError:
            self.close()
            raise

    # ------------------------------------------------------------ connection to SQLite

    def open(self, name):
        self.generation = self.server.generation
        conn = sqlite3.connect(self.server.db_file(name), detect_types=sqlite3.PARSE_DECLTYPES, isolation_level=None,
                               check_same_thread=False, timeout=30)
        functions.register(conn, self)
        for other in self.server.catalog['databases']:
            if other != name:
                conn.execute('ATTACH DATABASE ? AS "%s"' % other, (self.server.db_file(other),))
        self.tvfs = {}
        for fname, kind, body in conn.execute("SELECT name, kind, body FROM __procs WHERE kind IN ('FN', 'TF')"):
            if kind == 'FN':
                self.register_function(conn, fname, body)
            else:
                params, stmts = parse_routine(body)
                self.tvfs[fname] = ([p[0] for p in params], stmts[0][2:-1])
        return conn

    def use(self, name):
        name = name.strip().lower()
        d = self.server.db(name)
        if d is None:
            raise SqlError(911, "Database '%s' does not exist. Make sure that the name is entered correctly." % name)
        if d['state'] == 'OFFLINE':
            raise SqlError(942, "Database '%s' cannot be opened because it is offline." % name, 14)
        if d['user_access'] == 'SINGLE_USER' and any(s.db == name for s in self.server.sessions.values() if s is not self):
            raise SqlError(924, "Database '%s' is already open and can only have one user at a time." % name, 14)
        if self.txn is not None and name != self.db:
            raise SqlError(226, 'USE statement not allowed within multi-statement transaction.')
        old = self.db
        if self.conn is not None:
            self.conn.close()
        self.conn, self.db = self.open(name), name
        return old

    def reopen(self):
        """Opens the connection again (with every database attached) after databases came or went."""
        if self.conn is not None and self.txn is None:
            self.conn.close()
            self.conn = self.open(self.db)

    def close(self):
        if self.conn is not None:
            self.conn.close()
            self.conn = None
        self.server.sessions.pop(self.spid, None)

    def reset(self):
        """sp_reset_connection: a pooled connection is handed out again."""
        if self.txn is not None:
            self.conn.execute('ROLLBACK')
            self.txn = None
        self.nocount = self.fmtonly = self.browse = False
        if self.db != self.login_db:
            self.use(self.login_db)

    # ------------------------------------------------------------ requests

    def batch(self, text, out, params=None, inproc=False):
        if self.generation != self.server.generation:
            self.reopen()
        self.last_batch, self.status, self.command = functions.getdate(), 'runnable', 'SELECT'
        scope = {'vars': dict(params or {}), 'inproc': inproc}
        try:
            self.run(split_statements(tokenize(text)), scope, out)
        except Return:
            pass
        except SqlError as e:
            out.error(e)
        finally:
            self.status, self.command = 'sleeping', 'AWAITING COMMAND'
        return scope

    def rpc(self, calls, out):
        if self.generation != self.server.generation:
            self.reopen()
        for name, params in calls:
            outputs = []
            try:
                if name == 10 or (isinstance(name, str) and name.lower().split('.')[-1] in ('sp_executesql',)):
                    text = params[0][3]
                    vals = {p[0][1:].lower(): self.param_value(p) for p in params[2:]}
                    scope = self.batch(text, out, vals, inproc=True)
                    ret = 0
                    outputs = [(i, p) for i, p in enumerate(params) if i >= 2 and p[1]]
                elif isinstance(name, int):
                    raise SqlError(2812, 'Could not find stored procedure with id %d.' % name)
                else:
                    scope, ret = self.call_proc(name, [(p[0][1:].lower() if p[0] else None, self.param_value(p), p[1])
                                                       for p in params], out)
                    outputs = [(i, p) for i, p in enumerate(params) if p[1]]
                out.add(tds.returnstatus(ret))
                for i, p in outputs:
                    v = scope['vars'].get(p[0][1:].lower())
                    out.add(tds.returnvalue(i, p[0], self.return_type(p[2], v), v))
            except SqlError as e:
                out.items.append(tds.message(e.number, str(e), e.cls, server='CALLERIA'))
                out.items.append([0xFE, tds.DONE_ERROR, 0, 0])
                continue
            out.items.append([0xFE, 0, 0, 0])

    @staticmethod
    def param_value(p):
        v = p[3]
        if isinstance(v, datetime.datetime) and p[2]['type'] == 0x28:
            return v.date()
        if isinstance(v, bytes) and p[2]['type'] == 0xAD and len(v) == 8:   # a timestamp (rowversion) value
            return int.from_bytes(v, 'big')
        return v

    @staticmethod
    def return_type(ti, v):
        t = SP_TYPES.get(ti['type'])
        if isinstance(t, dict):
            t = t.get(ti['len'], 'int')
        if t is None:
            return ('nvarchar', int(ti.get('len') == 0xFFFF))
        if t == 'decimal':
            return ('decimal', ti.get('scale', 4))
        if t == 'varbinary':
            return ('varbinary', int(ti.get('len') == 0xFFFF))
        return (t, 0)

    def tm(self, data, out):
        r = tds.Reader(tds.skip_all_headers(data))
        kind = r.u16()
        if kind == 5:
            self.begin(out)
        elif kind in (7, 8):
            self.end(kind == 7, out)
        out.done(None, 0)

    def begin(self, out):
        if self.txn is None:
            self.conn.execute('BEGIN')   # deferred: an open read-only transaction locks nothing
            self.txn = self.spid * 1000 + 1
            out.add(tds.envchange(8, self.txn.to_bytes(8, 'little'), b''))
            self.trancount = 1
        else:
            self.trancount += 1

    def end(self, commit, out):
        if self.txn is None:
            raise SqlError(3902, 'The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.')
        if commit and self.trancount > 1:
            self.trancount -= 1
            return
        self.conn.execute('COMMIT' if commit else 'ROLLBACK')
        out.add(tds.envchange(9 if commit else 10, b'', self.txn.to_bytes(8, 'little')))
        self.txn, self.trancount = None, 0

    # ------------------------------------------------------------ statements

    def run(self, stmts, scope, out):
        for s in stmts:
            self.stmt(s, scope, out)

    def stmt(self, s, scope, out):
        if isinstance(s, tuple):
            kind = s[0]
            if kind == 'if':
                branch = s[2] if self.truth(s[1], scope) else s[3]
                if branch is not None:
                    self.stmt(branch, scope, out)
            elif kind == 'while':
                try:
                    while self.truth(s[1], scope):
                        self.stmt(s[2], scope, out)
                except Break:
                    pass
            elif kind == 'block':
                self.run(s[1], scope, out)
            return
        if not s:
            return
        first = s[0].up
        handler = getattr(self, 'do_' + first.lower(), None)
        if handler is not None:
            return handler(s, scope, out)
        if first.startswith('SP_') or first.startswith('XP_') or s[0].kind in ('id', 'qid') and self.conn.execute(
                "SELECT 1 FROM __procs WHERE name = ? AND kind = 'P'", (s[0].name().lower(),)).fetchone():
            return self.do_exec([Tok('id', 'EXEC')] + s, scope, out)   # a procedure called without EXEC
        return self.query(s, scope, out)

    def do_use(self, s, scope, out):
        old = self.use(s[1].name())
        out.add(tds.envchange(1, self.db, old))
        out.done(None, 0)

    def do_set(self, s, scope, out):
        if s[1].kind == 'var':
            scope['vars'][s[1].text[1:].lower()] = self.scalar(s[3:], scope)
            return
        opt = s[1].up
        on = s[-1].up == 'ON'
        if opt == 'NOCOUNT':
            self.nocount = on
        elif opt == 'FMTONLY':
            self.fmtonly = on
        elif opt == 'NO_BROWSETABLE':
            self.browse = on
        out.done(None, 0)

    def do_declare(self, s, scope, out):
        for part in split_top(s[1:]):
            name = part[0].text[1:].lower()
            if len(part) > 1 and part[1].up == 'TABLE':
                raise SqlError(102, 'Table variables are not supported by this server.')
            eq = next((i for i, t in enumerate(part) if t.text == '='), None)
            scope['vars'][name] = self.scalar(part[eq + 1:], scope) if eq else None

    def do_print(self, s, scope, out):
        out.add(tds.message(0, str(self.scalar(s[1:], scope)), 0, info=True, server='CALLERIA'))

    def do_return(self, s, scope, out):
        raise Return(self.scalar(s[1:], scope) if len(s) > 1 else 0)

    def do_break(self, s, scope, out):
        raise Break()

    def do_raiserror(self, s, scope, out):
        args = split_top(s[2:match_paren(s, 1)])
        vals = [self.scalar(a, scope) for a in args]
        msg = str(vals[0])
        if len(vals) > 3:
            msg = msg.replace('%d', '%s').replace('%i', '%s') % tuple(vals[3:])
        raise SqlError(50000, msg, int(vals[1]) if len(vals) > 1 else 16)

    def do_begin(self, s, scope, out):
        self.begin(out)
        out.done(None, 0)

    def do_commit(self, s, scope, out):
        self.end(True, out)
        out.done(None, 0)

    def do_rollback(self, s, scope, out):
        self.end(False, out)
        out.done(None, 0)

    def do_truncate(self, s, scope, out):
        self.query([Tok('id', 'DELETE'), Tok('id', 'FROM')] + s[2:], scope, out)

    def do_grant(self, s, scope, out):
        out.done(None, 0)

    do_deny = do_revoke = do_grant

    def do_insert(self, s, scope, out):
        if s[1].up != 'INTO':
            s = [s[0], Tok('id', 'INTO')] + s[1:]
        self.query(s, scope, out)

    def do_delete(self, s, scope, out):
        if s[1].up != 'FROM' and s[1].up != 'TOP':
            s = [s[0], Tok('id', 'FROM')] + s[1:]
        self.query(s, scope, out)

    def do_select(self, s, scope, out):
        i = 1
        while i < len(s) and s[i].up in ('DISTINCT', 'ALL', 'TOP'):
            i = (match_paren(s, i + 1) if s[i].up == 'TOP' and s[i + 1].text == '(' else i + (s[i].up == 'TOP')) + 1
        if i < len(s) and s[i].kind == 'var' and i + 1 < len(s) and s[i + 1].text == '=':
            return self.assign_select(s, i, scope)
        into = next((k for k, t in enumerate(s) if t.up == 'INTO' and _depth(s, k) == 0), None)
        if into is not None:
            frm = next((k for k in range(into, len(s)) if s[k].up == 'FROM' and _depth(s, k) == 0), len(s))
            sel = s[:into] + s[frm:]
            sql = 'CREATE TABLE %s AS %s' % (self.rw(s[into + 1:frm]), self.rw(sel))
            self.execute(sql, scope)
            self.count_done(out, 'INSERT', self.conn.execute('SELECT changes()').fetchone()[0], scope)
            return
        self.query(s, scope, out)

    def assign_select(self, s, i, scope):
        """SELECT [TOP n] @a = expr, ... [FROM ...]: the variables take the last row's values."""
        frm = next((k for k, t in enumerate(s) if t.up == 'FROM' and _depth(s, k) == 0), len(s))
        names, exprs = [], []
        for item in split_top(s[i:frm]):
            names.append(item[0].text[1:].lower())
            exprs.append(item[2:])
        sel = s[:i]
        for n, e in enumerate(exprs):
            if n:
                sel.append(Tok('op', ','))
            sel += e
        rows = self.execute(self.rw(sel + s[frm:]), scope).fetchall()
        if rows:
            for n, v in zip(names, rows[-1]):
                scope['vars'][n] = v

    do_with = do_update = do_merge = lambda self, s, scope, out: self.query(s, scope, out)

    def do_exec(self, s, scope, out):
        if len(s) > 1 and s[1].text == '(':
            text = self.scalar(s[2:match_paren(s, 1)], scope)
            self.run(split_statements(tokenize(text)), {'vars': {}, 'inproc': True}, out)
            return
        k, target = 1, None
        if s[1].kind == 'var' and s[2].text == '=':
            target, k = s[1].text[1:].lower(), 3
        name_end = k + 1
        while name_end < len(s) and s[name_end].text == '.':
            name_end += 2
        name = render(s[k:name_end]).replace('"', '').replace('[', '').replace(']', '')
        args = []
        for a in split_top(s[name_end:]) if name_end < len(s) else []:
            pname = None
            if len(a) > 1 and a[0].kind == 'var' and a[1].text == '=':
                pname, a = a[0].text[1:].lower(), a[2:]
            output = bool(a) and a[-1].up in ('OUT', 'OUTPUT')
            if output:
                a = a[:-1]
            val = self.scalar(a, scope) if a and a[0].up != 'DEFAULT' else None
            args.append((pname, val, a[0].text[1:].lower() if output else None))
        if name.lower().split('.')[-1] == 'sp_executesql':
            vals = {}
            for pname, val, outvar in args[2:]:
                vals[pname] = val
            sub = self.batch(args[0][1], out, vals, inproc=True)
            for pname, val, outvar in args[2:]:
                if outvar:
                    scope['vars'][outvar] = sub['vars'].get(pname)
            return
        sub, ret = self.call_proc(name, args, out, nested=True)
        for pname, val, outvar in args:
            if outvar:
                scope['vars'][outvar] = sub['vars'].get(pname or '')
        if target:
            scope['vars'][target] = ret

    do_execute = do_exec

    # ------------------------------------------------------------ queries

    def dbnames(self):
        return list(self.server.catalog['databases'])

    def rw(self, toks):
        return rewrite(self.expand_tvf(toks), self.dbnames(), self.db)

    def truth(self, cond, scope):
        return bool(self.execute('SELECT CASE WHEN %s THEN 1 ELSE 0 END' % self.rw(cond), scope).fetchone()[0])

    def scalar(self, toks, scope):
        if not toks:
            return None
        if toks[0].text == '(' and len(toks) > 1 and toks[1].up == 'SELECT' and match_paren(toks, 0) == len(toks) - 1:
            row = self.execute(self.rw(toks[1:-1]), scope).fetchone()
            return row[0] if row else None
        return self.execute('SELECT ' + self.rw(toks), scope).fetchone()[0]

    def execute(self, sql, scope):
        if any(c in sql for c in CATALOG):
            self.refresh_catalog(sql)
        vars_ = scope['vars'] if scope else {}
        params = {}
        for n in set(re.findall(r'@(\w+)', sql)):
            if n.lower() in vars_:
                params[n] = vars_[n.lower()]
        try:
            return self.conn.execute(sql, params)
        except sqlite3.ProgrammingError as e:
            m = re.search(r'parameter :?@?(\w+)', str(e))
            raise SqlError(137, 'Must declare the scalar variable "@%s".' % (m.group(1) if m else '?'), 15)
        except sqlite3.Error as e:
            raise sql_error(e, sql)

    def query(self, s, scope, out):
        first = s[0].up
        if self.fmtonly and first != 'SELECT':
            return
        sql = self.rw(s)
        cur = self.execute(sql, scope)
        if cur.description is None:
            return self.count_done(out, first, cur.rowcount, scope)
        names = [d[0] for d in cur.description]
        rows = [] if self.fmtonly else cur.fetchall()
        self.result(out, names, rows, s, scope)

    def count_done(self, out, first, count, scope=None):
        token = 0xFF if scope and scope.get('inproc') else 0xFD
        if self.nocount:
            out.done(None, CMD.get(first, 0xC3), token)
        else:
            out.done(max(count, 0), CMD.get(first, 0xC3), token)

    def result(self, out, names, rows, s=None, scope=None):
        cols = []
        base = base_table(s) if s else None
        decl = self.table_columns(base) if base else {}
        for n, name in enumerate(names):
            values = [r[n] for r in rows]
            ct = column_type(values)
            dt = decl.get(name.lower())   # a column named like one of the table's (also isnull(c, 0) as c) keeps its type
            if dt and (all(v is None for v in values) or ct[0] == dt[0] == 'decimal'
                       or ct[0] in ('int', 'bigint', 'bit') and dt[0] in ('int', 'bigint', 'bit')):
                ct = dt
            cols.append((name, ct))
        for n, (name, ct) in enumerate(cols):
            if ct[0] in ('datetime', 'date'):
                for r in range(len(rows)):
                    v = rows[r][n]
                    if v is not None:
                        try:
                            tds.parse_datetime(v)
                        except ValueError:
                            rows[r] = rows[r][:n] + (None,) + rows[r][n + 1:]
        flags = [0x0019 if ct[0] == 'timestamp' else 0x0009 for _, ct in cols]
        out.add(tds.colmetadata(cols, flags))
        if self.browse and base:
            keys = self.keys(base)
            out.add(tds.tabname([base]))
            out.add(tds.colinfo([(n + 1, 1 if name.lower() in decl else 0,
                                  (0x08 if name.lower() in keys else 0) | (0 if name.lower() in decl else 0x04), None)
                                 for n, (name, _) in enumerate(cols)]))
        for r in rows:
            out.add(tds.row(cols, r))
        out.done(None if self.nocount else len(rows), 0xC1, 0xFF if scope and scope.get('inproc') else 0xFD)

    def table_columns(self, table):
        try:
            info = self.conn.execute('PRAGMA table_info("%s")' % table).fetchall()
        except sqlite3.Error:
            return {}
        out = {}
        for _, name, typ, *_ in info:
            base = (typ or '').split('(')[0].lower()
            ct = {'int': ('int', 0), 'integer': ('int', 0), 'bigint': ('bigint', 0), 'bit': ('bit', 0),
                  'float': ('float', 0), 'datetime': ('datetime', 0), 'date': ('date', 0),
                  'varbinary': ('varbinary', 0), 'rowversion': ('timestamp', 0), 'money': ('decimal', 4)}.get(base)
            if base == 'decimal':
                ct = ('decimal', int(typ.rstrip(')').split(',')[1]) if ',' in typ else 0)
            out[name.lower()] = ct or ('nvarchar', 0)
        return out

    def keys(self, table):
        ks = {r[0].lower() for r in self.conn.execute('SELECT col FROM __keys WHERE tbl = ?', (table,))}
        if not ks:
            ks = {r[1].lower() for r in self.conn.execute('PRAGMA table_info("%s")' % table) if r[5]}
        return ks


def base_table(s):
    """The single table a SELECT reads, if it reads one (for column types and key information)."""
    if not s or s[0].up != 'SELECT':
        return None
    k = next((i for i, t in enumerate(s) if t.up == 'FROM' and _depth(s, i) == 0), None)
    if k is None or k + 1 >= len(s):
        return None
    j = k + 1
    while j + 1 < len(s) and s[j + 1].text == '.':
        j += 2
    if s[j].kind not in ('id', 'qid'):
        return None
    rest = [t.up for t in s[j + 1:] if _depth(s, s.index(t)) == 0]
    rest = rest[:next((n for n, u in enumerate(rest) if u in ('WHERE', 'GROUP', 'ORDER', 'HAVING', 'UNION')), len(rest))]
    if 'JOIN' in rest or ',' in rest:
        return None
    return s[j].name()


def sql_error(e, sql):
    msg = str(e)
    m = re.match(r'no such table: (?:\w+\.)?(.*)', msg)
    if m:
        return SqlError(208, "Invalid object name '%s'." % m.group(1))
    m = re.match(r'no such column: (.*)', msg)
    if m:
        return SqlError(207, "Invalid column name '%s'." % m.group(1).split('.')[-1])
    if msg.startswith('UNIQUE constraint failed'):
        cols = [c.split('.') for c in msg[26:].split(', ')]
        return SqlError(2627, "Violation of PRIMARY KEY constraint 'PK_%s'. Cannot insert duplicate key in object 'dbo.%s'. "
                              "The duplicate key value is (%s)." % (cols[0][0], cols[0][0], ', '.join(c[-1] for c in cols)), 14)
    if msg.startswith('NOT NULL constraint failed'):
        return SqlError(515, 'Cannot insert the value NULL into column \'%s\'; column does not allow nulls. '
                             'INSERT fails.' % msg.split('.')[-1])
    if 'already exists' in msg:
        return SqlError(2714, 'There is already an object named %s in the database.' % msg.split(' ')[1])
    if 'database is locked' in msg:
        return SqlError(1222, 'Lock request time out period exceeded.')
    return SqlError(102, '%s (near: %s)' % (msg, sql[:200]), 15)
