"""SQL Server stand-in: schema objects (CREATE/ALTER/DROP of tables, views, procedures, functions) and
running stored procedures and functions."""
import functions
from engine import Out, Return
from tsql import SqlError, Tok, tokenize, split_statements, render, split_top, match_paren, create_table


class Routines:
    def call_proc(self, name, args, out, nested=False):
        short = name.split('.')[-1].lower()
        sysproc = getattr(self, 'sp_' + short[3:], None) if short.startswith('sp_') else None
        if sysproc is not None:
            sysproc([a[1] for a in args], out)
            return {'vars': {}}, 0
        parts = name.lower().split('.')
        db = parts[0] if len(parts) == 3 and parts[0] != self.db else None
        row = self.conn.execute('SELECT body FROM %s__procs WHERE name = ? AND kind = ?' %
                                ('"%s".' % db if db else ''), (short, 'P')).fetchone()
        if row is None:
            raise SqlError(2812, "Could not find stored procedure '%s'." % name)
        params, body = parse_routine(row[0])
        vals = {}
        for pname, default, *_ in params:
            vals[pname] = default
        positional = [p for p in params]
        for n, (pname, val, _) in enumerate(args):
            if pname is None:
                if n >= len(positional):
                    raise SqlError(8144, 'Procedure or function %s has too many arguments specified.' % short)
                pname = positional[n][0]
            vals[pname] = val
        scope = {'vars': vals, 'inproc': True}
        ret = 0
        try:
            self.run(body, scope, out)
        except Return as r:
            ret = r.value or 0
        return scope, ret

    def register_function(self, conn, name, body):
        params, stmts = parse_routine(body)

        def fn(*args):
            scope = {'vars': {p[0]: v for p, v in zip(params, args)}, 'inproc': True}
            try:
                self.run(stmts, scope, Out())
            except Return as r:
                return r.value
            return None
        conn.create_function(name, len(params), fn)

    def do_create(self, s, scope, out):
        kinds = [t.up for t in s[1:4]]
        if 'TABLE' in kinds:
            return self.create_table(s)
        if 'INDEX' in kinds:
            return self.execute(self.rw([t for t in s if t.up not in ('CLUSTERED', 'NONCLUSTERED')]).split(' WITH ')[0],
                                scope)
        kind = s[1].up
        if kind in ('PROC', 'PROCEDURE', 'FUNCTION'):
            name = s[2].name() if s[3].text != '.' else s[4].name()
            table = kind == 'FUNCTION' and any(t.up == 'RETURNS' and s[n + 1].up == 'TABLE' for n, t in enumerate(s))
            self.conn.execute('INSERT OR REPLACE INTO __procs VALUES (?, ?, ?, ?)',
                              (name.lower(), 'TF' if table else 'FN' if kind == 'FUNCTION' else 'P', render(s),
                               functions.getdate()))
            if table:
                params, stmts = parse_routine(render(s))
                self.tvfs[name.lower()] = ([p[0] for p in params], stmts[0][2:-1])
            elif kind == 'FUNCTION':
                self.register_function(self.conn, name.lower(), render(s))
            return
        if kind == 'VIEW':
            k = next(i for i, t in enumerate(s) if t.up == 'AS')
            name = self.rw(s[2:k])
            if self.loading:
                self.conn.execute('DROP VIEW IF EXISTS %s' % name)
            self.conn.execute('CREATE VIEW %s AS %s' % (name, self.rw(s[k + 1:])))
            self.conn.execute("INSERT OR REPLACE INTO __procs VALUES (?, 'V', ?, ?)",
                              (name.strip('"').lower(), render(s), functions.getdate()))
            return
        if kind == 'TRIGGER':
            return
        return self.admin_create(s, scope, out)

    def do_alter(self, s, scope, out):
        kind = s[1].up
        if kind in ('PROC', 'PROCEDURE', 'FUNCTION', 'VIEW'):
            return self.do_create([Tok('id', 'CREATE')] + s[1:], scope, out)
        if kind == 'TABLE':
            k = next(i for i, t in enumerate(s) if t.up in ('ADD', 'DROP', 'ALTER'))
            table = self.rw(s[2:k])
            if s[k].up == 'ADD':
                for col in split_top(s[k + 1:]):
                    if col[0].up in ('CONSTRAINT', 'PRIMARY', 'FOREIGN', 'UNIQUE', 'CHECK', 'DEFAULT'):
                        continue
                    fake = [Tok('id', 'CREATE'), Tok('id', 'TABLE'), Tok('id', 'x'), Tok('op', '(')] + col + [Tok('op', ')')]
                    coldef = create_table(fake)[0][len('CREATE TABLE x ('):-1]
                    self.conn.execute('ALTER TABLE %s ADD COLUMN %s' % (table, coldef))
            elif s[k].up == 'DROP' and s[k + 1].up == 'COLUMN':
                self.conn.execute('ALTER TABLE %s DROP COLUMN "%s"' % (table, s[k + 2].name()))
            return
        if kind == 'DATABASE':
            return self.alter_database(s, out)
        if kind == 'LOGIN':
            self.login_options(s[2].name(), s)
            return out.done(None, 0)
        if kind in ('USER', 'ROLE', 'AUTHORIZATION', 'SERVER', 'SCHEMA'):
            return out.done(None, 0)
        raise SqlError(102, "Incorrect syntax near '%s'." % s[1].text)

    def do_drop(self, s, scope, out):
        kind = s[1].up
        i = 2
        if s[2].up == 'IF':
            i = 4
        name = self.rw(s[i:])
        if kind == 'TABLE':
            self.conn.execute('DROP TABLE %s%s' % ('IF EXISTS ' if i == 4 else '', name))
            self.conn.execute('DELETE FROM __keys WHERE tbl = ?', (name.split('.')[-1].strip('"'),))
        elif kind in ('PROC', 'PROCEDURE', 'FUNCTION', 'VIEW'):
            if kind == 'VIEW':
                self.conn.execute('DROP VIEW IF EXISTS %s' % name)
            self.conn.execute('DELETE FROM __procs WHERE name = ?', (name.split('.')[-1].strip('"').lower(),))
        elif kind == 'INDEX':
            self.conn.execute('DROP INDEX IF EXISTS "%s"' % s[i].name())
        elif kind == 'DATABASE':
            self.drop_database(s[i].name())
        elif kind in ('LOGIN', 'USER'):
            self.do_drop_principal(kind, s[i].name())
        out.done(None, 0)

    def create_table(self, s):
        sql, table, rv, dts, keys = create_table(s, self.dbnames(), self.db)
        if self.loading and self.conn.execute("SELECT 1 FROM sqlite_master WHERE name = ? COLLATE NOCASE",
                                              (table,)).fetchone():
            return
        self.conn.execute(sql)
        prefix = sql[len('CREATE TABLE '):sql.index(' (')]
        for k in keys:
            self.conn.execute('INSERT INTO __keys VALUES (?, ?)', (table, k))
        sets = (['"%s" = rowversion_()' % rv] if rv else []) + ['"%s" = dtnorm("%s", \'%s\')' % (c, c, k) for c, k in dts]
        if sets:
            schema = prefix.rsplit('.', 1)[0] + '.' if '.' in prefix else ''
            for ev in ('INSERT', 'UPDATE'):
                self.conn.execute('CREATE TRIGGER %s"__%s_%s" AFTER %s ON "%s" BEGIN UPDATE "%s" SET %s '
                                  'WHERE rowid = NEW.rowid; END' % (schema, table, ev.lower(), ev, table, table,
                                                                    ', '.join(sets)))

    def expand_tvf(self, toks):
        """Inline table functions: f(args) in a query becomes (its SELECT with the arguments put in)."""
        if not self.tvfs:
            return toks
        out, i = [], 0
        while i < len(toks):
            t = toks[i]
            if t.kind in ('id', 'qid') and t.name().lower() in self.tvfs and i + 1 < len(toks) and toks[i + 1].text == '(':
                params, body = self.tvfs[t.name().lower()]
                end = match_paren(toks, i + 1)
                args = split_top(toks[i + 2:end]) if end > i + 2 else []
                vals = dict(zip(params, args))
                if len(out) >= 2 and out[-1].text == '.':
                    del out[-2:]
                out.append(Tok('op', '('))
                for b in self.expand_tvf(body):
                    if b.kind == 'var' and b.text[1:].lower() in vals:
                        out += [Tok('op', '(')] + vals[b.text[1:].lower()] + [Tok('op', ')')]
                    else:
                        out.append(b)
                out.append(Tok('op', ')'))
                i = end + 1
                continue
            out.append(t)
            i += 1
        return out


def _depth(toks, n):
    d = 0
    for t in toks[:n]:
        d += (t.text == '(') - (t.text == ')')
    return d


def parse_routine(text):
    """CREATE PROCEDURE/FUNCTION text -> ([(param, default, is_output)], body statements)."""
    toks = tokenize(text)
    i = 2
    while i + 1 < len(toks) and toks[i + 1].text == '.':
        i += 2
    i += 1
    k = next(n for n in range(i, len(toks)) if toks[n].up == 'AS' and _depth(toks[i:], n - i) == 0)
    head = toks[i:k]
    ret = next((n for n, t in enumerate(head) if t.up == 'RETURNS'), None)
    if ret is not None:
        head = head[:ret]
    if head and head[0].text == '(':
        head = head[1:match_paren(head, 0)]
    params = []
    for p in split_top(head) if head else []:
        if not p:
            continue
        eq = next((n for n, t in enumerate(p) if t.text == '='), None)
        default = None
        if eq is not None:
            d = [t for t in p[eq + 1:] if t.up not in ('OUT', 'OUTPUT', 'READONLY')]
            default = _literal(d)
        typ = ''.join(t.text for t in p[1:eq] if t.up not in ('OUT', 'OUTPUT', 'READONLY', 'AS')).lower()
        params.append((p[0].text[1:].lower(), default, any(t.up in ('OUT', 'OUTPUT') for t in p), typ))
    body = toks[k + 1:]
    return params, split_statements(body)


def _literal(toks):
    if not toks or toks[0].up == 'NULL':
        return None
    t = render(toks)
    if t[:1] in ('N', 'n') and t[1:2] == "'":
        t = t[1:]
    if t.startswith("'"):
        return t[1:-1].replace("''", "'")
    try:
        return int(t)
    except ValueError:
        try:
            return float(t)
        except ValueError:
            return t
