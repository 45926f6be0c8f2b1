"""SQL Server stand-in: the TDS 7.4 wire format (packets, LOGIN7, RPC parameters, result tokens).

Only what Mono's managed System.Data.SqlClient sends and reads.
"""
import datetime
import decimal
import struct

# packet types
BATCH, RPC, ATTENTION, TM, LOGIN7, PRELOGIN, REPLY = 0x01, 0x03, 0x06, 0x0E, 0x10, 0x12, 0x04
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # SQL_Latin1_General_CP1_CI_AS
TDS_VERSION = 0x74000004
EPOCH_1900 = datetime.datetime(1900, 1, 1)
DATE_0001 = datetime.date(1, 1, 1)

# DONE status bits
DONE_MORE, DONE_ERROR, DONE_INXACT, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x04, 0x10, 0x20


class Conn:
    """Reads whole TDS messages from a socket and writes replies split into packets."""

    def __init__(self, sock):
        self.sock = sock
        self.packet_size = 4096

    def _recv(self, n):
        buf = b''
        while len(buf) < n:
            chunk = self.sock.recv(n - len(buf))
            if not chunk:
                raise EOFError
            buf += chunk
        return buf

    def read_message(self):
        """Returns (type, status of first packet, payload)."""
        data, first_status, ptype = b'', None, None
        while True:
            hdr = self._recv(8)
            ptype, status, length = hdr[0], hdr[1], struct.unpack('>H', hdr[2:4])[0]
            if first_status is None:
                first_status = status
            data += self._recv(length - 8)
            if status & 0x01:
                return ptype, first_status, data

    def send(self, payload, ptype=REPLY):
        size = self.packet_size - 8
        pid, pos = 1, 0
        out = []
        while True:
            chunk = payload[pos:pos + size]
            pos += size
            last = pos >= len(payload)
            out.append(struct.pack('>BBHHBB', ptype, 1 if last else 0, len(chunk) + 8, 0, pid & 0xFF, 0) + chunk)
            pid += 1
            if last:
                break
        self.sock.sendall(b''.join(out))


# ---------------------------------------------------------------- client messages

def prelogin_reply():
    opts = [(0, bytes([15, 0, 0x07, 0xD0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
    off = 5 * len(opts) + 1
    head, body = b'', b''
    for tok, val in opts:
        head += struct.pack('>BHH', tok, off + len(body), len(val))
        body += val
    return head + b'\xff' + body


def parse_login7(data):
    def s(pos):
        off, ln = struct.unpack('<HH', data[pos:pos + 4])
        return data[off:off + ln * 2].decode('utf-16-le')
    packet_size = struct.unpack('<I', data[8:12])[0]
    pid = struct.unpack('<I', data[16:20])[0]
    off, ln = struct.unpack('<HH', data[44:48])
    pw = bytes(((b ^ 0xA5) >> 4 | ((b ^ 0xA5) & 0x0F) << 4) for b in data[off:off + ln * 2]).decode('utf-16-le')
    return {'host': s(36), 'user': s(40), 'password': pw, 'app': s(48), 'server': s(52), 'database': s(68),
            'packet_size': packet_size, 'pid': pid}


def skip_all_headers(data):
    return data[struct.unpack('<I', data[:4])[0]:]


class Reader:
    def __init__(self, data, pos=0):
        self.d, self.p = data, pos

    def take(self, n):
        v = self.d[self.p:self.p + n]
        self.p += n
        return v

    def u8(self):
        return self.take(1)[0]

    def u16(self):
        return struct.unpack('<H', self.take(2))[0]

    def u32(self):
        return struct.unpack('<I', self.take(4))[0]

    def bvarchar(self):
        return self.take(self.u8() * 2).decode('utf-16-le')

    def usvarchar(self):
        return self.take(self.u16() * 2).decode('utf-16-le')

    def done(self):
        return self.p >= len(self.d)


def parse_rpc(data):
    """Returns a list of (procname_or_id, [(name, is_output, typeinfo, value)])."""
    r = Reader(skip_all_headers(data))
    calls = []
    while not r.done():
        ln = r.u16()
        name = r.u16() if ln == 0xFFFF else r.take(ln * 2).decode('utf-16-le')
        r.u16()  # option flags
        params = []
        while not r.done():
            b = r.d[r.p]
            if b in (0x80, 0xFF):  # batch separator
                r.p += 1
                break
            pname = r.bvarchar()
            status = r.u8()
            ti = read_typeinfo(r)
            params.append((pname, bool(status & 1), ti, read_value(r, ti)))
        calls.append((name, params))
    return calls


def read_typeinfo(r):
    t = r.u8()
    ti = {'type': t}
    if t in (0x26, 0x68, 0x6D, 0x6E, 0x6F, 0x24):      # INTN BITN FLTN MONEYN DATETIMN GUID
        ti['len'] = r.u8()
    elif t in (0x6A, 0x6C):                           # DECIMALN NUMERICN
        ti['len'], ti['prec'], ti['scale'] = r.u8(), r.u8(), r.u8()
    elif t == 0x28:                                   # DATEN
        pass
    elif t in (0x29, 0x2A, 0x2B):                     # TIMEN DATETIME2N DATETIMEOFFSETN
        ti['scale'] = r.u8()
    elif t in (0xA7, 0xAF, 0xE7, 0xEF):               # varchar char nvarchar nchar
        ti['len'] = r.u16()
        r.take(5)
    elif t in (0xA5, 0xAD):                           # varbinary binary
        ti['len'] = r.u16()
    elif t in (0x23, 0x63):                           # text ntext
        ti['len'] = r.u32()
        r.take(5)
    elif t == 0x22:                                   # image
        ti['len'] = r.u32()
    else:
        raise ValueError('unsupported parameter type 0x%02x' % t)
    return ti


def read_plp(r):
    total = struct.unpack('<Q', r.take(8))[0]
    if total == 0xFFFFFFFFFFFFFFFF:
        return None
    out = b''
    while True:
        n = r.u32()
        if n == 0:
            return out
        out += r.take(n)


def read_value(r, ti):
    t = ti['type']
    if t in (0xA7, 0xAF, 0xE7, 0xEF, 0xA5, 0xAD) and ti['len'] == 0xFFFF:
        raw = read_plp(r)
    elif t in (0x23, 0x63, 0x22):
        if r.u8() == 0:
            return None
        r.take(r.u8() + 8)   # text pointer + timestamp
        raw = r.take(r.u32())
    elif t in (0xA7, 0xAF, 0xE7, 0xEF, 0xA5, 0xAD):
        n = r.u16()
        raw = None if n == 0xFFFF else r.take(n)
    else:
        n = r.u8()
        raw = None if n == 0 else r.take(n)
    if raw is None:
        return None
    return decode_scalar(t, raw, ti)


def decode_scalar(t, raw, ti):
    if t == 0x26:
        return int.from_bytes(raw, 'little', signed=True)
    if t == 0x68:
        return raw[0] != 0
    if t == 0x6D:
        return struct.unpack('<d' if len(raw) == 8 else '<f', raw)[0]
    if t == 0x6E:
        v = struct.unpack('<i', raw)[0] if len(raw) == 4 else \
            (struct.unpack('<i', raw[:4])[0] << 32) | struct.unpack('<I', raw[4:])[0]
        return decimal.Decimal(v) / 10000
    if t in (0x6A, 0x6C):
        v = decimal.Decimal(int.from_bytes(raw[1:], 'little')).scaleb(-ti['scale'])
        return v if raw[0] else -v
    if t == 0x6F:
        if len(raw) == 4:
            days, mins = struct.unpack('<HH', raw)
            return EPOCH_1900 + datetime.timedelta(days=days, minutes=mins)
        days, ticks = struct.unpack('<iI', raw)
        return EPOCH_1900 + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))
    if t == 0x28:
        return DATE_0001 + datetime.timedelta(days=int.from_bytes(raw, 'little'))
    if t in (0x29, 0x2A, 0x2B):
        tl = {0: 3, 1: 3, 2: 3, 3: 4, 4: 4, 5: 5, 6: 5, 7: 5}[ti['scale']]
        secs = int.from_bytes(raw[:tl], 'little') / 10 ** ti['scale']
        tm = (datetime.datetime.min + datetime.timedelta(seconds=secs)).time()
        if t == 0x29:
            return tm.strftime('%H:%M:%S')
        d = DATE_0001 + datetime.timedelta(days=int.from_bytes(raw[tl:tl + 3], 'little'))
        return datetime.datetime.combine(d, tm)
    if t in (0xE7, 0xEF, 0x63):
        return raw.decode('utf-16-le')
    if t in (0xA7, 0xAF, 0x23):
        return raw.decode('cp1252')
    if t == 0x24:
        import uuid
        return str(uuid.UUID(bytes_le=raw)).upper()
    return bytes(raw)


# ---------------------------------------------------------------- server tokens

def bvarchar(s):
    b = (s or '').encode('utf-16-le')
    return bytes([len(b) // 2]) + b


def usvarchar(s):
    b = (s or '').encode('utf-16-le')
    return struct.pack('<H', len(b) // 2) + b


def envchange(kind, new, old):
    if kind in (7, 8, 9, 10):   # binary values: collation, transaction descriptors
        body = bytes([kind, len(new)]) + new + bytes([len(old)]) + old
    else:
        body = bytes([kind]) + bvarchar(new) + bvarchar(old)
    return b'\xe3' + struct.pack('<H', len(body)) + body


def loginack():
    body = b'\x01' + struct.pack('>I', TDS_VERSION) + bvarchar('Microsoft SQL Server') + bytes([15, 0, 0x07, 0xD0])
    return b'\xad' + struct.pack('<H', len(body)) + body


def message(number, text, cls=16, state=1, server='', proc='', line=1, info=False):
    body = struct.pack('<iBB', number, state, cls) + usvarchar(text) + bvarchar(server) + bvarchar(proc) + \
        struct.pack('<i', line)
    return (b'\xab' if info else b'\xaa') + struct.pack('<H', len(body)) + body


def done(status=0, count=0, curcmd=0xC1, token=0xFD):
    return struct.pack('<BHHQ', token, status, curcmd, count)


def returnstatus(v):
    return b'\x79' + struct.pack('<i', v)


# ---------------------------------------------------------------- column types
# A column type is a tuple (name, arg); name in int bigint bit float decimal datetime date nvarchar varbinary.

def typeinfo(ct):
    name, arg = ct
    if name == 'int':
        return b'\x26\x04'
    if name == 'bigint':
        return b'\x26\x08'
    if name == 'bit':
        return b'\x68\x01'
    if name == 'float':
        return b'\x6d\x08'
    if name == 'decimal':
        return bytes([0x6A, 17, 38, arg])
    if name == 'datetime':
        return b'\x6f\x08'
    if name == 'date':
        return b'\x28'
    if name == 'nvarchar':
        return b'\xe7' + struct.pack('<H', 0xFFFF if arg else 8000) + COLLATION
    if name == 'timestamp':
        return b'\xad\x08\x00'
    if name == 'varbinary':
        return b'\xa5' + struct.pack('<H', 0xFFFF if arg else 8000)
    raise ValueError(name)


def plp(b):
    if b is None:
        return b'\xff' * 8
    return struct.pack('<QI', len(b), len(b)) + b + b'\x00\x00\x00\x00' if b else struct.pack('<QI', 0, 0)


def encode_value(ct, v):
    name, arg = ct
    if name in ('nvarchar', 'varbinary', 'timestamp'):
        if v is not None:
            if name == 'nvarchar':
                v = (v if isinstance(v, str) else to_text(v)).encode('utf-16-le')
            elif isinstance(v, str):
                v = v.encode('utf-8')
            elif not isinstance(v, (bytes, bytearray)):
                v = str(v).encode()
        if arg:
            return plp(v)
        return b'\xff\xff' if v is None else struct.pack('<H', len(v)) + v
    if v is None:
        return b'\x00'
    if name == 'int':
        return b'\x04' + struct.pack('<i', int(v))
    if name == 'bigint':
        return b'\x08' + struct.pack('<q', int(v))
    if name == 'bit':
        return b'\x01' + (b'\x01' if to_bool(v) else b'\x00')
    if name == 'float':
        return b'\x08' + struct.pack('<d', float(v))
    if name == 'decimal':
        d = decimal.Decimal(str(v)).quantize(decimal.Decimal(1).scaleb(-arg), rounding=decimal.ROUND_HALF_UP)
        n = int(abs(d).scaleb(arg))
        return b'\x11' + (b'\x00' if d < 0 else b'\x01') + n.to_bytes(16, 'little')
    if name == 'datetime':
        dt = parse_datetime(v)
        delta = dt - EPOCH_1900
        ticks = round((delta.seconds * 1000 + delta.microseconds / 1000) * 0.3)
        return b'\x08' + struct.pack('<iI', delta.days, ticks)
    if name == 'date':
        d = parse_datetime(v).date()
        return b'\x03' + (d - DATE_0001).days.to_bytes(3, 'little')
    raise ValueError(name)


def to_bool(v):
    if isinstance(v, str):
        return v.strip().lower() in ('1', 'true', 'yes')
    return bool(v)


def to_text(v):
    if isinstance(v, float) and v == int(v):
        return str(int(v))
    if isinstance(v, (bytes, bytearray)):
        return v.decode('utf-8', 'replace')
    return str(v)


DT_FORMATS = ('%Y-%m-%d %H:%M:%S.%f', '%Y-%m-%d %H:%M:%S', '%Y-%m-%d %H:%M', '%Y-%m-%d', '%Y-%m-%dT%H:%M:%S.%f',
              '%Y-%m-%dT%H:%M:%S', '%d/%m/%Y %H:%M:%S', '%d/%m/%Y', '%m/%d/%Y %H:%M:%S', '%m/%d/%Y', '%Y%m%d',
              '%d-%b-%Y', '%d %b %Y', '%b %d %Y %I:%M%p', '%d-%m-%Y', '%H:%M:%S')


def parse_datetime(v):
    if isinstance(v, datetime.datetime):
        return v
    if isinstance(v, datetime.date):
        return datetime.datetime(v.year, v.month, v.day)
    if isinstance(v, (int, float)):
        return EPOCH_1900 + datetime.timedelta(days=v)
    s = v.decode() if isinstance(v, bytes) else str(v).strip()
    for f in DT_FORMATS:
        try:
            d = datetime.datetime.strptime(s, f)
            return d.replace(year=1900) if f == '%H:%M:%S' else d
        except ValueError:
            pass
    raise ValueError('Conversion failed when converting date and/or time from character string: ' + s)


def colmetadata(cols, flags=None):
    """cols: list of (name, coltype); flags: optional list of column flag words."""
    out = b'\x81' + struct.pack('<H', len(cols))
    for i, (name, ct) in enumerate(cols):
        out += struct.pack('<IH', 80 if ct[0] == 'timestamp' else 0, flags[i] if flags else 0x0009) + typeinfo(ct) + bvarchar(name)
    return out


def row(cols, values):
    return b'\xd1' + b''.join(encode_value(ct, v) for (_, ct), v in zip(cols, values))


def tabname(tables):
    body = b''.join(b'\x01' + usvarchar(t) for t in tables)
    return b'\xa4' + struct.pack('<H', len(body)) + body


def colinfo(infos):
    """infos: list of (colnum, tablenum, status, basename or None)."""
    body = b''
    for colnum, tabnum, status, base in infos:
        body += bytes([colnum, tabnum, status | (0x20 if base else 0)]) + (bvarchar(base) if base else b'')
    return b'\xa5' + struct.pack('<H', len(body)) + body


def returnvalue(ordinal, name, ct, v):
    return b'\xac' + struct.pack('<H', ordinal) + bvarchar(name) + b'\x01' + struct.pack('<IH', 0, 0x0009) + \
        typeinfo(ct) + encode_value(ct, v)
