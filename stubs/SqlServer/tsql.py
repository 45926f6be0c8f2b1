"""SQL Server stand-in: T-SQL tokens, statements and their rewriting into SQLite SQL."""
import re

TOKEN = re.compile(r"""
 (?P<ws>\s+|--[^\n]*|/\*.*?\*/)
|(?P<str>[Nn]?'(?:[^']|'')*')
|(?P<qid>\[[^\]]*\]|"[^"]*")
|(?P<num>0x[0-9A-Fa-f]*|\d+\.?\d*(?:[eE][-+]?\d+)?|\.\d+)
|(?P<sysvar>@@\w+)
|(?P<var>@\w+)
|(?P<id>[#\w$]+)
|(?P<op><>|!=|>=|<=|\|\||::|[-+*/%=<>(),.;~&|^!{}])
""", re.S | re.X)


class Tok:
    __slots__ = ('kind', 'text', 'up')

    def __init__(self, kind, text):
        self.kind, self.text = kind, text
        self.up = text.upper() if kind == 'id' else text

    def __repr__(self):
        return self.text

    def name(self):
        """Identifier name without quoting."""
        return self.text[1:-1] if self.kind == 'qid' else self.text


def tokenize(sql):
    out, pos = [], 0
    while pos < len(sql):
        m = TOKEN.match(sql, pos)
        if not m:
            raise SqlError(102, "Incorrect syntax near '%s'." % sql[pos:pos + 20])
        pos = m.end()
        if m.lastgroup != 'ws':
            out.append(Tok(m.lastgroup, m.group()))
    return out


class SqlError(Exception):
    def __init__(self, number, text, cls=16):
        Exception.__init__(self, text)
        self.number, self.cls = number, cls


def render(toks):
    """Joins tokens back into SQL text."""
    out, prev = [], None
    for t in toks:
        if prev is not None and not (t.text in (')', ',', '.', ';') or prev.text in ('(', '.')
                                     or t.text == '(' and prev.kind == 'id'):
            out.append(' ')
        out.append(t.text)
        prev = t
    return ''.join(out)


def match_paren(toks, i):
    """Index of the ')' that closes toks[i] == '('."""
    depth = 0
    for j in range(i, len(toks)):
        if toks[j].text == '(':
            depth += 1
        elif toks[j].text == ')':
            depth -= 1
            if depth == 0:
                return j
    raise SqlError(102, "Incorrect syntax: missing ')'.")


def split_top(toks, sep=','):
    """Splits a token list at top-level separators."""
    parts, cur, depth = [], [], 0
    for t in toks:
        if t.text == '(':
            depth += 1
        elif t.text == ')':
            depth -= 1
        if depth == 0 and t.text == sep and t.kind == 'op':
            parts.append(cur)
            cur = []
        else:
            cur.append(t)
    parts.append(cur)
    return parts


# ---------------------------------------------------------------- statements

STARTERS = {'SELECT', 'INSERT', 'UPDATE', 'DELETE', 'IF', 'WHILE', 'DECLARE', 'SET', 'EXEC', 'EXECUTE', 'CREATE',
            'DROP', 'ALTER', 'USE', 'BEGIN', 'COMMIT', 'ROLLBACK', 'PRINT', 'RETURN', 'TRUNCATE', 'BACKUP', 'RESTORE',
            'DBCC', 'KILL', 'WITH', 'RAISERROR', 'GO', 'ELSE', 'END', 'BREAK', 'CONTINUE', 'MERGE', 'GRANT', 'SAVE',
            'DENY', 'REVOKE'}


def split_statements(toks):
    """Splits a batch into statements: a list of token lists, compound ones as
    ('if', cond, then, else) / ('while', cond, body) / ('block', stmts)."""
    pos = [0]

    def peek():
        return toks[pos[0]] if pos[0] < len(toks) else None

    def simple():
        start = pos[0]
        first = toks[start].up
        depth, i = 0, start + 1
        seen_set = False
        if first in ('CREATE', 'ALTER') and any(t.up in ('PROC', 'PROCEDURE', 'FUNCTION', 'VIEW', 'TRIGGER')
                                                for t in toks[start + 1:start + 4]):
            i = len(toks)   # a routine's body runs to the end of its batch
        while i < len(toks):
            t = toks[i]
            if t.text == '(':
                depth += 1
            elif t.text == ')':
                depth -= 1
            elif depth == 0 and t.text == ';':
                break
            elif depth == 0 and t.kind == 'id' and t.up in STARTERS:
                prev = toks[i - 1].up
                u = t.up
                if u == 'SELECT' and (first in ('INSERT', 'WITH', 'CREATE', 'ALTER') and not _has(toks, start, i, 'VALUES')
                                      or prev in ('UNION', 'ALL', 'EXCEPT', 'INTERSECT', 'AS')):
                    pass
                elif u == 'SET' and first in ('UPDATE', 'ALTER') and not seen_set:
                    seen_set = True
                elif u in ('DELETE', 'UPDATE') and prev in ('ON', 'FOR', 'AFTER', ','):
                    pass
                elif u in ('INSERT', 'UPDATE', 'DELETE', 'SELECT') and first == 'WITH' and not _has(toks, start, i, u):
                    pass
                elif u == 'WITH' and (first in ('BACKUP', 'RESTORE', 'DBCC', 'ALTER', 'CREATE', 'RAISERROR') or prev == ')'
                                      or (toks[i + 1].text == '(' if i + 1 < len(toks) else False)):
                    pass
                elif u in ('END', 'ELSE') and _case_open(toks, start, i):
                    pass
                elif first in ('GRANT', 'DENY', 'REVOKE') and prev in ('GRANT', 'DENY', 'REVOKE', ','):
                    pass
                elif first in ('CREATE', 'ALTER') and _body_started(toks, start, i):
                    pass
                elif u == 'EXEC' and first in ('INSERT',) or u == 'IF' and first == 'DROP':
                    pass
                elif u in ('BEGIN', 'COMMIT', 'ROLLBACK', 'SAVE') and first in ('BEGIN', 'COMMIT', 'ROLLBACK', 'SAVE') \
                        and i == start + 1:
                    pass
                else:
                    break
            i += 1
        stmt = toks[start:i]
        pos[0] = i + 1 if i < len(toks) and toks[i].text == ';' else i
        return stmt

    def statement():
        while peek() is not None and peek().text == ';':
            pos[0] += 1
        t = peek()
        if t is None:
            return None
        if t.up == 'IF':
            pos[0] += 1
            start = pos[0]
            depth = 0
            while pos[0] < len(toks):
                x = toks[pos[0]]
                if x.text == '(':
                    depth += 1
                elif x.text == ')':
                    depth -= 1
                elif depth == 0 and x.kind == 'id' and x.up in STARTERS and x.up not in ('SELECT', 'END') \
                        and pos[0] > start:
                    break
                elif depth == 0 and x.up == 'SELECT' and toks[pos[0] - 1].text not in ('(',) and pos[0] > start \
                        and not _case_open(toks, start, pos[0]):
                    break
                pos[0] += 1
            cond = toks[start:pos[0]]
            then = statement()
            other = None
            if peek() is not None and peek().up == 'ELSE':
                pos[0] += 1
                other = statement()
            return ('if', cond, then, other)
        if t.up == 'WHILE':
            pos[0] += 1
            start = pos[0]
            depth = 0
            while pos[0] < len(toks):
                x = toks[pos[0]]
                depth += (x.text == '(') - (x.text == ')')
                if depth == 0 and x.kind == 'id' and x.up in STARTERS and x.up != 'SELECT':
                    break
                pos[0] += 1
            return ('while', toks[start:pos[0]], statement())
        if t.up == 'BEGIN' and pos[0] + 1 < len(toks) and toks[pos[0] + 1].up not in ('TRAN', 'TRANSACTION',
                                                                                       'DISTRIBUTED'):
            pos[0] += 1
            body = []
            while peek() is not None and peek().up != 'END':
                s = statement()
                if s is not None:
                    body.append(s)
            pos[0] += 1
            return ('block', body)
        if t.up in ('GO',):
            pos[0] += 1
            return statement()
        return simple()

    stmts = []
    while pos[0] < len(toks):
        s = statement()
        if s is None:
            break
        if s:
            stmts.append(s)
    return stmts


def _has(toks, a, b, word):
    return any(t.up == word for t in toks[a:b])


def _case_open(toks, a, b):
    n = 0
    for t in toks[a:b]:
        if t.up == 'CASE':
            n += 1
        elif t.up == 'END':
            n -= 1
    return n > 0


def _body_started(toks, a, b):
    """In CREATE PROC/FUNCTION/VIEW/TRIGGER, everything after AS belongs to the body."""
    kinds = [t.up for t in toks[a:a + 3]]
    if not any(k in ('PROC', 'PROCEDURE', 'FUNCTION', 'VIEW', 'TRIGGER') for k in kinds):
        return False
    return _has(toks, a, b, 'AS')


# ---------------------------------------------------------------- expressions

TEXT_FUNCS = {'LTRIM', 'RTRIM', 'UPPER', 'LOWER', 'LEFT', 'RIGHT', 'SUBSTRING', 'REPLACE', 'SPACE', 'CHAR', 'NCHAR',
              'DB_NAME', 'DATENAME', 'CONCAT', 'NEWID', 'QUOTENAME', 'TRIM'}
DATEPARTS = {'YEAR', 'YY', 'YYYY', 'QUARTER', 'QQ', 'Q', 'MONTH', 'MM', 'M', 'DAYOFYEAR', 'DY', 'Y', 'DAY', 'DD', 'D',
             'WEEK', 'WK', 'WW', 'WEEKDAY', 'DW', 'HOUR', 'HH', 'MINUTE', 'MI', 'N', 'SECOND', 'SS', 'S',
             'MILLISECOND', 'MS'}
DROP_WORDS = {'NOLOCK', 'READUNCOMMITTED', 'ROWLOCK', 'UPDLOCK', 'HOLDLOCK', 'NOWAIT', 'READPAST', 'TABLOCK',
              'TABLOCKX', 'XLOCK', 'PAGLOCK'}


def _textual(toks, i, step):
    """Does the operand beside a '+' at toks[i] (step -1: left, +1: right) look like a string?"""
    j = i + step
    if j < 0 or j >= len(toks):
        return False
    t = toks[j]
    if t.kind == 'str':
        return True
    if step < 0 and t.text == ')':
        depth, k = 0, j
        while k >= 0:
            depth += (toks[k].text == ')') - (toks[k].text == '(')
            if depth == 0:
                break
            k -= 1
        f = toks[k - 1] if k > 0 else None
        return f is not None and _text_call(toks, k - 1)
    if step > 0 and t.kind == 'id' and j + 1 < len(toks) and toks[j + 1].text == '(':
        return _text_call(toks, j)
    return False


def _text_call(toks, k):
    f = toks[k]
    if f.kind != 'id':
        return False
    if f.up in TEXT_FUNCS:
        return True
    if f.up in ('CONVERT', 'CAST', 'CONVERT_', 'ISNULL', 'IFNULL', 'COALESCE'):
        end = match_paren(toks, k + 1)
        inner = toks[k + 2:end]
        if f.up in ('CONVERT', 'CONVERT_'):
            return bool(inner) and inner[0].name().upper().strip("'") in ('VARCHAR', 'NVARCHAR', 'CHAR', 'NCHAR',
                                                                           'TEXT', 'NTEXT')
        if f.up == 'CAST':
            ups = [t.up for t in inner]
            return any(u in ('VARCHAR', 'NVARCHAR', 'CHAR', 'NCHAR') for u in ups[-4:])
        return any(t.kind == 'str' for t in inner) or any(_text_call(inner, n) for n in range(len(inner) - 1)
                                                          if inner[n + 1].text == '(')
    return False


SERVER_CATALOG = ('sys_databases', 'sys_master_files', 'sys_server_principals', 'sys_sql_logins', 'sysprocesses',
                  'sys_dm_io_virtual_file_stats')


def rewrite(toks, dbs=(), current=None):
    """Rewrites one T-SQL statement (tokens) into SQLite SQL text.
    dbs: known database names (db.dbo.table -> db.table), current: the session's database."""
    toks = list(toks)
    out = []
    limits = []   # (depth at which to close, limit tokens)
    depth = 0
    i = 0
    # first pass: structural rewrites
    while i < len(toks):
        t = toks[i]
        nxt = toks[i + 1] if i + 1 < len(toks) else None
        if t.kind == 'str':
            out.append(Tok('str', t.text[1:] if t.text[0] in 'Nn' else t.text))
        elif t.kind == 'qid' and not (nxt is not None and nxt.text == '.'):
            out.append(Tok('qid', '"%s"' % t.name()))
        elif t.kind == 'num' and t.text.lower().startswith('0x'):
            out.append(Tok('str', "X'%s'" % t.text[2:]))
        elif t.text == '(' and nxt is not None and nxt.up in DROP_WORDS and i + 2 < len(toks) and toks[i + 2].text == ')':
            i += 3   # a table hint without WITH: t (nolock)
            continue
        elif t.text == '(':
            depth += 1
            out.append(t)
        elif t.text == ')':
            while limits and limits[-1][0] == depth:
                out.extend(limits.pop()[1])
            depth -= 1
            out.append(t)
        elif t.kind == 'id' and t.up == 'WITH' and nxt is not None and nxt.text == '(' and i + 2 < len(toks) \
                and toks[i + 2].up in DROP_WORDS:
            i = match_paren(toks, i + 1) + 1
            continue
        elif t.kind == 'id' and t.up == 'TOP' and out and out[-1].up in ('SELECT', 'DISTINCT', 'DELETE'):
            if nxt.text == '(':
                end = match_paren(toks, i + 1)
                n = toks[i + 1:end + 1]
            else:
                end = i + 1
                n = [nxt]
            i = end + 1
            if i < len(toks) and toks[i].up == 'PERCENT':
                i += 1
                continue
            limits.append((depth, [Tok('id', 'LIMIT')] + rewrite_list(n, dbs, current)))
            continue
        elif t.kind in ('id', 'qid') and nxt is not None and nxt.text == '.':
            # db.dbo.x, db..x, dbo.x
            parts, j = [t], i + 1
            while j + 1 < len(toks) and toks[j].text == '.':
                if toks[j + 1].text == '.':
                    parts.append(None)
                    j += 1
                    continue
                parts.append(toks[j + 1])
                j += 2
            names = [p.name() if p is not None else '' for p in parts]
            if len(names) >= 3 and names[0].lower() in dbs:
                db = names[0].lower()
                rest = names[2:]
                if names[1].lower() == 'sys' or rest[0].lower() in ('sysprocesses', 'sysusers'):
                    cat = ('sys_' if names[1].lower() == 'sys' else '') + rest[0].lower()
                    rest = [cat if db == current or cat in SERVER_CATALOG else cat + '__' + db] + rest[1:]
                    db = current
                out.extend(_qualified(([] if db == current else [db]) + rest))
                i = j
                continue
            if len(names) >= 2 and names[0].lower() == 'dbo':
                out.extend(_qualified(names[1:]))
                i = j
                continue
            if len(names) >= 2 and names[0].lower() == 'sys':
                out.extend(_qualified(['sys_' + names[1].lower()] + names[2:]))
                if j < len(toks) and toks[j].text == '(':   # catalog functions: their arguments are not used
                    j = match_paren(toks, j) + 1
                i = j
                continue
            out.append(Tok(t.kind, '"%s"' % t.name() if t.kind == 'qid' else t.text))
        elif t.kind == 'id' and t.text.startswith('#'):
            out.append(Tok('qid', '"temp_%s"' % t.text.lstrip('#')))
        elif t.kind == 'id' and t.up in ('DATEADD', 'DATEDIFF', 'DATEPART', 'DATENAME') and nxt is not None \
                and nxt.text == '(' and toks[i + 2].up in DATEPARTS:
            out.extend([t, nxt, Tok('str', "'%s'" % toks[i + 2].up.lower())])
            depth += 1
            i += 3
            continue
        elif t.kind == 'id' and t.up == 'CONVERT' and nxt is not None and nxt.text == '(':
            end = match_paren(toks, i + 1)
            args = split_top(toks[i + 2:end])
            typ = ' '.join(x.text for x in args[0]).lower().replace(' ', '')
            inner = [Tok('str', "'%s'" % typ)]
            for a in args[1:]:
                inner += [Tok('op', ',')] + rewrite_list(a, dbs, current)
            out.extend([Tok('id', 'convert_'), Tok('op', '(')] + inner + [Tok('op', ')')])
            i = end + 1
            continue
        elif t.kind == 'id' and t.up == 'CAST' and nxt is not None and nxt.text == '(':
            end = match_paren(toks, i + 1)
            inner = toks[i + 2:end]
            k = max(n for n, x in enumerate(inner) if x.up == 'AS' and _depth(inner, n) == 0)
            typ = ' '.join(x.text for x in inner[k + 1:]).lower().replace(' ', '')
            out.extend([Tok('id', 'convert_'), Tok('op', '('), Tok('str', "'%s'" % typ), Tok('op', ',')]
                       + rewrite_list(inner[:k], dbs, current) + [Tok('op', ')')])
            i = end + 1
            continue
        elif t.kind == 'id' and t.up == 'ISNULL':
            out.append(Tok('id', 'ifnull'))
        elif t.kind == 'id' and t.up in ('LEFT', 'RIGHT') and nxt is not None and nxt.text == '(':
            out.append(Tok('id', t.up.lower() + '_'))
        elif t.kind == 'sysvar':
            out.append(Tok('id', {'@@IDENTITY': 'last_insert_rowid()', '@@ROWCOUNT': 'changes()'}.get(
                t.text.upper(), 'sysvar(\'%s\')' % t.text[2:].lower())))
        elif t.kind == 'id' and t.up == 'SCOPE_IDENTITY' and nxt is not None and nxt.text == '(':
            out.append(Tok('id', 'last_insert_rowid'))
        elif t.kind == 'id' and t.up in ('GETDATE', 'CURRENT_TIMESTAMP', 'SYSDATETIME') and \
                (t.up == 'CURRENT_TIMESTAMP' or (nxt is not None and nxt.text == '(')):
            out.append(Tok('id', 'getdate' if t.up == 'CURRENT_TIMESTAMP' else t.text))
            if t.up == 'CURRENT_TIMESTAMP':
                out.extend([Tok('op', '('), Tok('op', ')')])
        elif t.kind == 'op' and t.text == '+' and (_textual(toks, i, -1) or _textual(toks, i, 1)
                                                    or _chain_textual(toks, i)):
            out.append(Tok('op', '||'))
        elif t.kind == 'op' and t.text == '!=':
            out.append(Tok('op', '<>'))
        else:
            out.append(t)
        i += 1
    while limits:
        out.extend(limits.pop()[1])
    return render(out)


def _chain_textual(toks, i):
    """A '+' in a chain a + b + 'x' at the same depth: textual if any '+' of the chain has a textual operand."""
    depth, j = 0, i
    while j > 0:
        j -= 1
        t = toks[j]
        depth += (t.text == ')') - (t.text == '(')
        if depth < 0 or (depth == 0 and (t.text in (',', '=', '<', '>', '<>') or t.kind == 'id' and t.up in (
                'SELECT', 'WHEN', 'THEN', 'ELSE', 'AND', 'OR', 'SET', 'WHERE', 'AS', 'LIKE', 'VALUES'))):
            break
    start = j + 1
    depth, j = 0, i
    while j < len(toks) - 1:
        j += 1
        t = toks[j]
        depth += (t.text == '(') - (t.text == ')')
        if depth < 0 or (depth == 0 and (t.text in (',', '=', '<', '>', '<>') or t.kind == 'id' and t.up in (
                'FROM', 'WHEN', 'THEN', 'ELSE', 'END', 'AND', 'OR', 'AS', 'WHERE', 'LIKE', 'ORDER', 'GROUP'))):
            break
    d = 0
    for k in range(start, j):
        d += (toks[k].text == '(') - (toks[k].text == ')')
        if d == 0 and toks[k].text == '+' and k != i and (_textual(toks, k, -1) or _textual(toks, k, 1)):
            return True
    return False


def _depth(toks, n):
    d = 0
    for t in toks[:n]:
        d += (t.text == '(') - (t.text == ')')
    return d


def _qualified(names):
    toks = []
    for n in names:
        if toks:
            toks.append(Tok('op', '.'))
        toks.append(Tok('qid', '"%s"' % n))
    return toks


def rewrite_list(toks, dbs=(), current=None):
    return tokenize(rewrite(toks, dbs, current))


# ---------------------------------------------------------------- CREATE TABLE

TYPE_MAP = {'int': 'int', 'integer': 'int', 'smallint': 'int', 'tinyint': 'int', 'bigint': 'bigint', 'bit': 'bit',
            'float': 'float', 'real': 'float', 'decimal': 'decimal', 'numeric': 'decimal', 'money': 'money',
            'smallmoney': 'money', 'datetime': 'datetime', 'smalldatetime': 'datetime', 'datetime2': 'datetime',
            'date': 'date', 'time': 'varchar', 'char': 'varchar', 'varchar': 'varchar', 'nchar': 'varchar',
            'nvarchar': 'varchar', 'text': 'varchar', 'ntext': 'varchar', 'xml': 'varchar',
            'uniqueidentifier': 'varchar', 'varbinary': 'varbinary', 'binary': 'varbinary', 'image': 'varbinary',
            'timestamp': 'rowversion', 'rowversion': 'rowversion', 'sql_variant': 'varchar'}


def create_table(toks, dbs=(), current=None):
    """CREATE TABLE tokens -> (sqlite sql, table name, rowversion column, datetime columns)."""
    k = next(n for n, t in enumerate(toks) if t.up == 'TABLE')
    start = next(n for n in range(k, len(toks)) if toks[n].text == '(')
    name_sql = rewrite(toks[k + 1:start], dbs, current)
    end = match_paren(toks, start)
    defs = split_top(toks[start + 1:end])
    cols, cons, rv, dts, ident = [], [], None, [], None
    pk_cols = []
    for d in defs:
        if not d:
            continue
        if d[0].up in ('CONSTRAINT', 'PRIMARY', 'UNIQUE', 'FOREIGN', 'CHECK'):
            c = d[2:] if d[0].up == 'CONSTRAINT' else d
            if c[0].up == 'PRIMARY':
                p = next(n for n, t in enumerate(c) if t.text == '(')
                pk_cols = [x[0].name() for x in split_top(c[p + 1:match_paren(c, p)])]
                continue
            if c[0].up in ('UNIQUE',):
                p = next(n for n, t in enumerate(c) if t.text == '(')
                cons.append('UNIQUE (%s)' % ', '.join('"%s"' % x[0].name() for x in split_top(c[p + 1:match_paren(c, p)])))
            continue
        cname = d[0].name()
        if len(d) == 1 or d[1].up == 'AS':   # computed column: left out
            continue
        tname = d[1].name().lower()
        base = TYPE_MAP.get(tname, tname)
        j = 2
        targ = ''
        if j < len(d) and d[j].text == '(':
            e = match_paren(d, j)
            targ = render(d[j:e + 1])
            j = e + 1
        rest = d[j:]
        ups = [t.up for t in rest]
        if base == 'rowversion':
            rv = cname
            cols.append('"%s" rowversion' % cname)
            continue
        if 'IDENTITY' in ups:
            ident = cname
            cols.append('"%s" INTEGER PRIMARY KEY AUTOINCREMENT' % cname)
            continue
        decl = base + ('' if base in ('varchar', 'varbinary') else targ.replace(' ', ''))
        if base in ('datetime', 'date'):
            dts.append((cname, base))
        parts = ['"%s" %s' % (cname, decl)]
        if base in ('varchar', 'datetime'):
            parts.append('COLLATE NOCASE' if base == 'varchar' else 'COLLATE DT')
        n = 0
        while n < len(rest):
            u = rest[n].up
            if u == 'NOT' and n + 1 < len(rest) and rest[n + 1].up == 'NULL':
                parts.append('NOT NULL')
                n += 2
                continue
            if u == 'DEFAULT':
                e = n + 1
                if rest[e].text == '(':
                    e2 = match_paren(rest, e)
                elif e + 1 < len(rest) and rest[e + 1].text == '(':
                    e2 = match_paren(rest, e + 1)
                else:
                    e2 = e
                dflt = rewrite(rest[e:e2 + 1], dbs, current)
                for f, const in (('getdate()', "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')"),
                                 ('getutcdate()', "strftime('%Y-%m-%d %H:%M:%f', 'now')"),
                                 ('newid()', 'upper(hex(randomblob(16)))')):
                    dflt = re.sub(re.escape(f), const, dflt, flags=re.I)
                parts.append('DEFAULT (%s)' % dflt)
                n = e2 + 1
                continue
            if u == 'PRIMARY':
                pk_cols = [cname]
                n += 2
                continue
            if u == 'UNIQUE':
                parts.append('UNIQUE')
            if u == 'CONSTRAINT':
                n += 2
                continue
            n += 1
        cols.append(' '.join(parts))
    if pk_cols and not (ident and pk_cols == [ident]):
        cons.insert(0, ('UNIQUE (%s)' if ident else 'PRIMARY KEY (%s)') % ', '.join('"%s"' % c for c in pk_cols))
    sql = 'CREATE TABLE %s (%s)' % (name_sql, ', '.join(cols + cons))
    table = name_sql.split('.')[-1].strip('"')
    return sql, table, rv, dts, (pk_cols or ([ident] if ident else []))
