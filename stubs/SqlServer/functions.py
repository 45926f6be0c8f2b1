"""SQL Server stand-in: T-SQL built-in functions registered into each SQLite connection."""
import datetime
import decimal
import itertools
import threading
import time
import uuid

import tds
from tds import parse_datetime

DT = '%Y-%m-%d %H:%M:%S'
_rv = itertools.count(time.time_ns() // 1000)
_rv_lock = threading.Lock()


def dtstr(d):
    """The canonical text a datetime is stored as."""
    return d.strftime(DT) + '.%03d' % (d.microsecond // 1000)


def rowversion():
    """The next rowversion, kept as an integer so that `rv + 0` and comparisons work as in SQL Server."""
    with _rv_lock:
        return next(_rv)


def getdate():
    return dtstr(datetime.datetime.now())


def _dt(v):
    return None if v is None else parse_datetime(v)


def dtnorm(v, kind='datetime'):
    """Normalises a stored date/datetime value (used by the column triggers)."""
    if v is None or isinstance(v, bytes):
        return v
    try:
        d = parse_datetime(v)
    except ValueError:
        return v
    return d.strftime('%Y-%m-%d') if kind == 'date' else dtstr(d)


PART = {'yy': 'year', 'yyyy': 'year', 'qq': 'quarter', 'q': 'quarter', 'mm': 'month', 'm': 'month',
        'dy': 'dayofyear', 'y': 'dayofyear', 'dd': 'day', 'd': 'day', 'wk': 'week', 'ww': 'week', 'dw': 'weekday',
        'hh': 'hour', 'mi': 'minute', 'n': 'minute', 'ss': 'second', 's': 'second', 'ms': 'millisecond'}


def dateadd(part, n, v):
    d = _dt(v)
    if d is None or n is None:
        return None
    part, n = PART.get(part, part), int(float(n))
    if part in ('year', 'quarter', 'month'):
        months = d.month - 1 + n * {'year': 12, 'quarter': 3, 'month': 1}[part]
        y, m = d.year + months // 12, months % 12 + 1
        import calendar
        d = d.replace(year=y, month=m, day=min(d.day, calendar.monthrange(y, m)[1]))
    else:
        unit = {'dayofyear': 'days', 'day': 'days', 'weekday': 'days', 'week': 'weeks', 'hour': 'hours',
                'minute': 'minutes', 'second': 'seconds', 'millisecond': 'milliseconds'}[part]
        d += datetime.timedelta(**{unit: n})
    return dtstr(d)


def datediff(part, a, b):
    a, b = _dt(a), _dt(b)
    if a is None or b is None:
        return None
    part = PART.get(part, part)
    if part == 'year':
        return b.year - a.year
    if part == 'quarter':
        return (b.year - a.year) * 4 + (b.month - 1) // 3 - (a.month - 1) // 3
    if part == 'month':
        return (b.year - a.year) * 12 + b.month - a.month
    if part in ('day', 'dayofyear', 'weekday'):
        return (b.date() - a.date()).days
    if part == 'week':
        return ((b.date() - a.date()).days + (a.weekday() + 1) % 7) // 7
    secs = {'hour': 3600, 'minute': 60, 'second': 1, 'millisecond': 0.001}[part]
    trunc = {'hour': '%Y%m%d%H', 'minute': '%Y%m%d%H%M', 'second': '%Y%m%d%H%M%S'}.get(part)
    if trunc:
        a, b = [datetime.datetime.strptime(x.strftime(trunc), trunc) for x in (a, b)]
    return int((b - a).total_seconds() // secs)


def datepart(part, v):
    d = _dt(v)
    if d is None:
        return None
    part = PART.get(part, part)
    return {'year': d.year, 'quarter': (d.month - 1) // 3 + 1, 'month': d.month, 'dayofyear': d.timetuple().tm_yday,
            'day': d.day, 'week': int(d.strftime('%U')) + 1, 'weekday': (d.weekday() + 1) % 7 + 1,
            'hour': d.hour, 'minute': d.minute, 'second': d.second,
            'millisecond': d.microsecond // 1000}[part]


def datename(part, v):
    d = _dt(v)
    if d is None:
        return None
    part = PART.get(part, part)
    if part == 'month':
        return d.strftime('%B')
    if part == 'weekday':
        return d.strftime('%A')
    return str(datepart(part, v))


STYLES = {1: '%m/%d/%y', 101: '%m/%d/%Y', 3: '%d/%m/%y', 103: '%d/%m/%Y', 4: '%d.%m.%y', 104: '%d.%m.%Y',
          5: '%d-%m-%y', 105: '%d-%m-%Y', 6: '%d %b %y', 106: '%d %b %Y', 7: '%b %d, %y', 107: '%b %d, %Y',
          8: '%H:%M:%S', 108: '%H:%M:%S', 10: '%m-%d-%y', 110: '%m-%d-%Y', 11: '%y/%m/%d', 111: '%Y/%m/%d',
          12: '%y%m%d', 112: '%Y%m%d', 20: '%Y-%m-%d %H:%M:%S', 120: '%Y-%m-%d %H:%M:%S', 23: '%Y-%m-%d',
          100: '%b %d %Y %I:%M%p', 0: '%b %d %Y %I:%M%p'}


def convert_(typ, v, style=None):
    if v is None:
        return None
    base = typ.split('(')[0]
    length = None
    if '(' in typ:
        arg = typ[typ.index('(') + 1:-1].split(',')[0]
        length = None if arg == 'max' else int(arg)
    if base in ('varchar', 'nvarchar', 'char', 'nchar', 'text', 'ntext'):
        if isinstance(v, str) and style is not None and _looks_dt(v):
            v = parse_datetime(v)
            s = dtstr(v) if style in (21, 121, 25, 126) else v.strftime(STYLES.get(int(style), DT))
        elif isinstance(v, float):
            s = repr(v) if v != int(v) else str(int(v))
        elif isinstance(v, bytes):
            s = v.decode('utf-8', 'replace')
        else:
            s = str(v)
        if base in ('char', 'nchar') and length:
            s = s.ljust(length)
        return s[:length if length is not None else 30 if '(' not in typ and not isinstance(v, str) else None]
    if base in ('int', 'bigint', 'smallint', 'tinyint'):
        if isinstance(v, bytes):
            return int.from_bytes(v, 'big')
        if isinstance(v, str):
            v = v.strip()
            try:
                return int(v)
            except ValueError:
                return int(decimal.Decimal(v))
        return int(v)
    if base == 'bit':
        return 1 if (v.strip().lower() in ('1', 'true') if isinstance(v, str) else v) else 0
    if base in ('float', 'real'):
        return float(v)
    if base in ('decimal', 'numeric', 'money'):
        scale = int(typ[:-1].split(',')[1]) if ',' in typ else (4 if base == 'money' else 0)
        return float(decimal.Decimal(str(v).strip()).quantize(decimal.Decimal(1).scaleb(-scale),
                                                               rounding=decimal.ROUND_HALF_UP))
    if base in ('datetime', 'smalldatetime', 'datetime2'):
        if isinstance(v, str) and style is not None:
            fmt = STYLES.get(int(style))
            if fmt:
                try:
                    return dtstr(datetime.datetime.strptime(v.strip(), fmt))
                except ValueError:
                    pass
        return dtstr(parse_datetime(v))
    if base == 'date':
        return parse_datetime(v).strftime('%Y-%m-%d')
    if base == 'time':
        return parse_datetime(v).strftime('%H:%M:%S')
    if base in ('varbinary', 'binary'):
        return v if isinstance(v, bytes) else str(v).encode()
    return v


def _looks_dt(s):
    return len(s) >= 10 and s[4] == '-' and s[7] == '-' and s[:4].isdigit()


def charindex(find, s, start=1):
    if find is None or s is None:
        return None
    return s.lower().find(find.lower(), max(int(start) - 1, 0)) + 1


def left(s, n):
    return None if s is None else str(s)[:int(n)]


def right(s, n):
    return None if s is None else (str(s)[-int(n):] if int(n) > 0 else '')


def length(s):
    return None if s is None else len(str(s).rstrip(' ')) if not isinstance(s, bytes) else len(s)


def dt_collation(a, b):
    """Compares a datetime column with a value as datetimes ('2024-03-01' equals '2024-03-01 00:00:00.000')."""
    if len(a) != len(b):
        a, b = dtnorm(a), dtnorm(b)
    return (a > b) - (a < b)


def register(conn, session):
    conn.create_collation('DT', dt_collation)
    f = conn.create_function
    f('getdate', 0, getdate)
    f('dateadd', 3, dateadd)
    f('datediff', 3, datediff)
    f('datepart', 2, datepart)
    f('datename', 2, datename)
    f('year', 1, lambda v: datepart('year', v))
    f('month', 1, lambda v: datepart('month', v))
    f('day', 1, lambda v: datepart('day', v))
    f('convert_', 2, convert_)
    f('convert_', 3, convert_)
    f('charindex', 2, charindex)
    f('charindex', 3, charindex)
    f('left_', 2, left)
    f('right_', 2, right)
    f('len', 1, length)
    f('space', 1, lambda n: ' ' * int(n))
    f('newid', 0, lambda: str(uuid.uuid4()).upper())
    f('concat', -1, lambda *a: ''.join('' if v is None else tds.to_text(v) for v in a))
    f('reverse', 1, lambda v: None if v is None else str(v)[::-1])
    f('rowversion_', 0, rowversion)
    f('dtnorm', 2, dtnorm)
    f('ceiling', 1, lambda v: None if v is None else -int(-float(v) // 1))
    f('quotename', 1, lambda s: None if s is None else '[%s]' % s.replace(']', ']]'))
    for name, n in (('sysvar', 1), ('db_name', 0), ('db_name', 1), ('db_id', 0), ('db_id', 1), ('object_id', 1),
                    ('object_id', 2), ('serverproperty', 1), ('databasepropertyex', 2), ('type_name', 1),
                    ('odbcprec', 3), ('odbcscale', 2)):
        f(name, n, getattr(session, 'fn_' + name))
