#!/usr/bin/env python3
"""Stand-in for the SQL Server instance .\\EXPRESSMANAGER, which can't be had on these machines.

Not SQL Server: a small TDS server on Python's standard library, with SQLite doing the SQL work.
It answers what Mono's SqlClient asks of it: the SQL Server Browser on UDP 127.0.0.1:1434,
PRELOGIN (no TLS), LOGIN7 with SQL authentication and SQL batches, `use [NAME]` among them.
The databases are built at start, one from each .sql seed file beside this file (PELVAVIO_AB,
PELVAVIO_S1). RPC calls, transactions, TLS and attention get an error, not a made-up result.

    python3 stubs/sqlserver/sqlserver.py [--port 14330] [--user iSolAdmin] [--password YOUR_PASSWORD]
"""
import argparse, glob, os, re, socket, socketserver, sqlite3, struct, threading

INSTANCE = "EXPRESSMANAGER"
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
PACKET_SIZE = 4096
DONE_ERROR, DONE_COUNT = 0x02, 0x10

databases = {}  # upper-case name -> (name, sqlite3 connection)
lock = threading.Lock()
settings = None


def b_varchar(text):
    data = text.encode("utf-16-le")
    return bytes([len(data) // 2]) + data


def us_varchar(text):
    data = text.encode("utf-16-le")
    return struct.pack("<H", len(data) // 2) + data


def token(kind, body):
    return struct.pack("<BH", kind, len(body)) + body


def done(status=0, count=0):
    return struct.pack("<BHHQ", 0xFD, status, 0, count)


def error(number, message, level=16):
    body = struct.pack("<iBB", number, 1, level) + us_varchar(message) + b_varchar(INSTANCE) + b_varchar("") + struct.pack("<i", 1)
    return token(0xAA, body) + done(DONE_ERROR)


def env_database(new, old):
    return token(0xE3, bytes([1]) + b_varchar(new) + b_varchar(old))


def prelogin():
    # VERSION, ENCRYPTION (0x02: not supported, so no TLS), INSTOPT (0: instance name matches), MARS off.
    options = [(0, bytes([14, 0, 0, 0, 0, 0])), (1, b"\x02"), (2, b"\x00"), (4, b"\x00")]
    offset, head, data = len(options) * 5 + 1, b"", b""
    for option, value in options:
        head += struct.pack(">BHH", option, offset + len(data), len(value))
        data += value
    return head + b"\xff" + data


def result(cursor, rows):
    """COLMETADATA, one ROW per row and DONE; each column's type follows its values."""
    names = [column[0] for column in cursor.description]
    kinds = []
    for i in range(len(names)):
        values = [row[i] for row in rows if row[i] is not None]
        if values and all(isinstance(v, int) for v in values):
            kinds.append("int")
        elif values and all(isinstance(v, (int, float)) for v in values):
            kinds.append("real")
        else:
            kinds.append("text")
    types = {"int": b"\x26\x08", "real": b"\x6d\x08", "text": b"\xe7" + struct.pack("<H", 8000) + COLLATION}
    out = [struct.pack("<BH", 0x81, len(names))]
    for name, kind in zip(names, kinds):
        out.append(struct.pack("<IH", 0, 0x0001) + types[kind] + b_varchar(name))
    for row in rows:
        out.append(b"\xd1")
        for value, kind in zip(row, kinds):
            if value is None:
                out.append(b"\xff\xff" if kind == "text" else b"\x00")
            elif kind == "int":
                out.append(b"\x08" + struct.pack("<q", value))
            elif kind == "real":
                out.append(b"\x08" + struct.pack("<d", value))
            else:
                data = str(value).encode("utf-16-le")
                out.append(struct.pack("<H", len(data)) + data)
    out.append(done(DONE_COUNT, len(rows)))
    return b"".join(out)


def recv_exact(sock, size):
    data = b""
    while len(data) < size:
        chunk = sock.recv(size - len(data))
        if not chunk:
            return None
        data += chunk
    return data


def read_message(sock):
    """Joins request packets until the end-of-message bit: (type, first packet's status, payload)."""
    payload, first_status = b"", None
    while True:
        header = recv_exact(sock, 8)
        if header is None:
            return None
        kind, status, length = struct.unpack(">BBH", header[:4])
        first_status = status if first_status is None else first_status
        body = recv_exact(sock, length - 8)
        if body is None:
            return None
        payload += body
        if status & 0x01:
            return kind, first_status, payload


def send(sock, payload):
    size = PACKET_SIZE - 8
    parts = [payload[i:i + size] for i in range(0, len(payload), size)] or [b""]
    for number, part in enumerate(parts, 1):
        last = 1 if number == len(parts) else 0
        sock.sendall(struct.pack(">BBHHBB", 0x04, last, len(part) + 8, 51, number % 256, 0) + part)


class Session(socketserver.BaseRequestHandler):
    def handle(self):
        self.login_database = self.database = None
        while True:
            message = read_message(self.request)
            if message is None:
                return
            kind, status, payload = message
            if kind == 0x12:
                send(self.request, prelogin())
            elif kind == 0x10:
                reply = self.login(payload)
                send(self.request, reply)
                if self.login_database is None:
                    return
            elif self.login_database is None:
                return
            else:
                if status & 0x08:
                    self.database = self.login_database
                if kind == 0x01:
                    send(self.request, self.batch(payload))
                else:
                    send(self.request, error(50000, "Packet type 0x%02X is not supported by this stand-in." % kind))

    def login(self, payload):
        def field(at):
            offset, length = struct.unpack_from("<HH", payload, at)
            return payload[offset:offset + 2 * length]
        user = field(40).decode("utf-16-le")
        password = bytes((((b ^ 0xA5) << 4) & 0xF0) | ((b ^ 0xA5) >> 4) for b in field(44)).decode("utf-16-le")
        wanted = field(68).decode("utf-16-le") or sorted(databases)[0]
        if (user, password) != (settings.user, settings.password):
            return error(18456, "Login failed for user '%s'." % user, 14)
        if wanted.upper() not in databases:
            return error(4060, 'Cannot open database "%s" requested by the login. The login failed.' % wanted, 11)
        self.login_database = self.database = databases[wanted.upper()][0]
        ack = bytes([1, 0x74, 0x00, 0x00, 0x04]) + b_varchar("sqlserver stand-in") + bytes([14, 0, 0, 0])
        return token(0xAD, ack) + done()

    def batch(self, payload):
        text = payload[struct.unpack_from("<I", payload)[0]:].decode("utf-16-le")
        use = re.fullmatch(r"\s*use\s+\[?([^\]\s;]+)\]?\s*;?\s*", text, re.IGNORECASE)
        if use:
            name = use.group(1)
            if name.upper() not in databases:
                return error(911, "Database '%s' does not exist. Make sure that the name is entered correctly." % name)
            old, self.database = self.database, databases[name.upper()][0]
            return env_database(self.database, old) + done()
        with lock:
            try:
                cursor = databases[self.database.upper()][1].execute(text)
                rows = cursor.fetchall()
            except sqlite3.Error as ex:
                missing = re.match(r"no such table: (\S+)", str(ex))
                if missing:
                    return error(208, "Invalid object name '%s'." % missing.group(1))
                return error(50000, str(ex))
        if cursor.description is None:
            return done(DONE_COUNT, max(cursor.rowcount, 0))
        return result(cursor, rows)


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


def browser(sock, port):
    """Answers CLNT_UCAST_INST (0x04 + instance name + 0x00) with the TCP port of the instance."""
    while True:
        request, address = sock.recvfrom(1024)
        if request[:1] == b"\x04" and request[1:].rstrip(b"\x00").decode("ascii", "replace").upper() == INSTANCE:
            text = "ServerName;%s;InstanceName;%s;IsClustered;No;Version;14.0.0.0;tcp;%d;;" % (socket.gethostname(), INSTANCE, port)
            sock.sendto(b"\x05" + struct.pack("<H", len(text)) + text.encode("ascii"), address)


def main():
    global settings
    parser = argparse.ArgumentParser(description="SQL Server stand-in for instance .\\EXPRESSMANAGER")
    parser.add_argument("--port", type=int, default=14330)
    parser.add_argument("--user", default="iSolAdmin")
    parser.add_argument("--password", default="YOUR_PASSWORD")
    settings = parser.parse_args()
    for seed in sorted(glob.glob(os.path.join(os.path.dirname(os.path.abspath(__file__)), "*.sql"))):
        name = os.path.splitext(os.path.basename(seed))[0]
        connection = sqlite3.connect(":memory:", check_same_thread=False)
        with open(seed, encoding="utf-8") as f:
            connection.executescript(f.read())
        databases[name.upper()] = (name, connection)
    udp = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    udp.bind(("127.0.0.1", 1434))
    server = Server(("127.0.0.1", settings.port), Session)
    threading.Thread(target=browser, args=(udp, settings.port), daemon=True).start()
    print("SQL Server stand-in: instance %s on 127.0.0.1:%d, databases %s" % (INSTANCE, settings.port, ", ".join(n for n, _ in databases.values())), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
