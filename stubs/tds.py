# Stand-in for SQL Server: speaks the part of the TDS protocol that Mono's System.Data.SqlClient
# uses, on 127.0.0.1:1433 (any login is accepted), and runs each statement on an in-memory SQLite
# database loaded at start from the schema in App_Data/ and the sample rows in stubs/data.sql.
import datetime, glob, os, socketserver, sqlite3, struct, threading

HERE = os.path.dirname(os.path.abspath(__file__))
COLLATION = bytes.fromhex('0904d00034')
sqlite3.register_converter('bit', lambda v: v not in (b'0', b'False'))
sqlite3.register_converter('datetime', lambda v: datetime.datetime.fromisoformat(v.decode()))
db = sqlite3.connect(':memory:', detect_types=sqlite3.PARSE_DECLTYPES, check_same_thread=False)
for name in sorted(glob.glob(os.path.join(HERE, '..', 'App_Data', '*.sql'))) + [os.path.join(HERE, 'data.sql')]:
    with open(name, encoding='utf-8') as f:
        db.executescript(f.read())
lock = threading.Lock()


def b_varchar(text):
    return bytes([len(text)]) + text.encode('utf-16-le')


def token(kind, body):
    return struct.pack('<BH', kind, len(body)) + body


def done(status, count=0, kind=0xFD):
    return struct.pack('<BHHQ', kind, status, 0, count)


def nvarchar(x):
    data = str(x).encode('utf-16-le')
    return struct.pack('<H', len(data)) + data


def datetimn(x):
    d = x - datetime.datetime(1900, 1, 1)
    return b'\x08' + struct.pack('<iI', d.days, round(d.seconds * 300 + d.microseconds * 3 / 10000))


# TYPE_INFO and value encoder of a result column, chosen by its first non-null value.
def column_type(values):
    v = next((x for x in values if x is not None), '')
    if isinstance(v, bool):
        return b'\x68\x01', lambda x: b'\x01' + bytes([bool(x)])
    if isinstance(v, int):
        return b'\x26\x08', lambda x: b'\x08' + struct.pack('<q', int(x))
    if isinstance(v, float):
        return b'\x6d\x08', lambda x: b'\x08' + struct.pack('<d', float(x))
    if isinstance(v, datetime.datetime):
        return b'\x6f\x08', datetimn
    return b'\xe7' + struct.pack('<H', 8000) + COLLATION, nvarchar


def execute(sql, params, done_kind):
    try:
        with lock:
            cursor = db.execute(sql, params)
            rows = cursor.fetchall()
    except Exception as error:
        text = str(error)
        body = struct.pack('<iBBH', 50000, 1, 16, len(text)) + text.encode('utf-16-le')
        return token(0xAA, body + b_varchar('stub') + b_varchar('') + struct.pack('<i', 1)) + done(2, 0, done_kind)
    if cursor.description is None:
        return done(0x10, max(cursor.rowcount, 0), done_kind)
    out = struct.pack('<BH', 0x81, len(cursor.description))
    encoders = []
    for i, (name, *_) in enumerate(cursor.description):
        info, encode = column_type([row[i] for row in rows])
        null = b'\xff\xff' if info[0] == 0xE7 else b'\x00'
        encoders.append(lambda x, encode=encode, null=null: null if x is None else encode(x))
        out += struct.pack('<IH', 0, 1) + info + b_varchar(name)
    for row in rows:
        out += b'\xd1' + b''.join(encode(x) for encode, x in zip(encoders, row))
    return out + done(0x10, len(rows), done_kind)


# sp_executesql: the statement, its declarations, then the values by name.
def rpc(data):
    p = struct.unpack_from('<I', data)[0] + 6
    params = []
    while p < len(data):
        n = data[p]
        name = data[p + 1:p + 1 + 2 * n].decode('utf-16-le')
        p += 2 + 2 * n
        kind = data[p]
        if kind == 0xE7:
            size = struct.unpack_from('<H', data, p + 1)[0]
            p += 8
            if size == 0xFFFF:
                total = struct.unpack_from('<Q', data, p)[0]
                p += 8
                value = None if total == 0xFFFFFFFFFFFFFFFF else b''
                while value is not None:
                    chunk = struct.unpack_from('<I', data, p)[0]
                    p += 4
                    if chunk == 0:
                        break
                    value += data[p:p + chunk]
                    p += chunk
            else:
                length = struct.unpack_from('<H', data, p)[0]
                value = None if length == 0xFFFF else data[p + 2:p + 2 + length]
                p += 2 + (0 if value is None else length)
            value = None if value is None else value.decode('utf-16-le')
        elif kind == 0x26:
            length = data[p + 2]
            value = int.from_bytes(data[p + 3:p + 3 + length], 'little', signed=True) if length else None
            p += 3 + length
        else:
            raise ValueError('parameter type 0x%02x' % kind)
        params.append((name, value))
    values = {name.lstrip('@'): value for name, value in params[2:]}
    result = execute(params[0][1], values, 0xFF)
    return result + b'\x79' + struct.pack('<i', 0) + done(0, 0, 0xFE)


PRELOGIN = bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF]) + bytes([11, 0, 0, 0, 0, 0]) + b'\x02'
LOGIN = (token(0xAD, b'\x01' + bytes.fromhex('74000004') + b_varchar('stub') + bytes([11, 0, 0, 0]))
         + token(0xE3, b'\x01' + b_varchar('Inventory') + b_varchar('master'))
         + token(0xE3, b'\x04' + b_varchar('4096') + b_varchar('4096'))
         + token(0xE3, b'\x07\x05' + COLLATION + b'\x00') + done(0))


class Handler(socketserver.StreamRequestHandler):
    def receive(self):
        message = b''
        while True:
            header = self.rfile.read(8)
            if len(header) < 8:
                return None, None
            message += self.rfile.read(struct.unpack('>H', header[2:4])[0] - 8)
            if header[1] & 1:
                return header[0], message

    def send(self, payload):
        size = 4096 - 8
        parts = [payload[i:i + size] for i in range(0, len(payload), size)]
        for number, part in enumerate(parts, 1):
            last = 1 if number == len(parts) else 0
            self.wfile.write(struct.pack('>BBHHBB', 4, last, len(part) + 8, 0, number % 256, 0) + part)
        self.wfile.flush()

    def handle(self):
        while True:
            kind, data = self.receive()
            if kind is None:
                return
            if kind == 0x12:
                self.send(PRELOGIN)
            elif kind == 0x10:
                self.send(LOGIN)
            elif kind == 0x01:
                self.send(execute(data[struct.unpack_from('<I', data)[0]:].decode('utf-16-le'), {}, 0xFD))
            elif kind == 0x03:
                self.send(rpc(data))
            elif kind == 0x06:
                self.send(done(0x20))


socketserver.ThreadingTCPServer.allow_reuse_address = True
server = socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Handler)
server.daemon_threads = True
server.serve_forever()
