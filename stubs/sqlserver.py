#!/usr/bin/env python3
"""A small stand-in for Microsoft SQL Server, which can't be had here, for the Employees Tree program.
It speaks the part of TDS that System.Data.SqlClient uses (PRELOGIN without encryption, LOGIN7, SQL_BATCH)
on 127.0.0.1:1433. At login it loads the database named there from <folder>/<DATABASE>.sql into a fresh
in-memory SQLite database, and runs each batch on it, turning FOR XML EXPLICIT into XML as SQL Server does.
Usage: python3 stubs/sqlserver.py [folder]   (default: the repository's sql/)"""
import os, re, socketserver, sqlite3, struct, sys
from xml.sax.saxutils import escape, quoteattr

FOLDER = sys.argv[1] if len(sys.argv) > 1 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "sql")
PRELOGIN = bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2])  # VERSION, ENCRYPTION not supported


def b_varchar(s):
	return bytes([len(s)]) + s.encode("utf-16le")


def done(count):
	return struct.pack("<BHHQ", 0xFD, 0x10, 0, count)


def for_xml_explicit(names, rows):
	"""The universal table (Tag, Parent, Element!Tag!Attribute[!element] ...) as XML."""
	cols = [n.split("!") for n in names]
	xml, open_elems = "", []
	for row in rows:
		while open_elems and open_elems[-1][0] != row[1]:
			xml += "</%s>" % open_elems.pop()[1]
		mine = [(c, v) for c, v in zip(cols, row) if len(c) > 2 and c[1] == str(row[0])]
		name = mine[0][0][0]
		values = [(c[2], str(v), c[3:] == ["element"]) for c, v in mine if v is not None]
		xml += "<" + name + "".join(" %s=%s" % (a, quoteattr(v)) for a, v, elem in values if not elem) + ">"
		xml += "".join("<%s>%s</%s>" % (a, escape(v), a) for a, v, elem in values if elem)
		open_elems.append((row[0], name))
	return xml + "".join("</%s>" % name for tag, name in reversed(open_elems))


class Session(socketserver.StreamRequestHandler):
	def handle(self):
		while True:
			data, status = b"", 0
			while not status & 1:
				head = self.rfile.read(8)
				if len(head) < 8:
					return
				kind, status, size = struct.unpack(">BBH", head[:4])
				data += self.rfile.read(size - 8)
			if kind == 0x12:
				self.send(PRELOGIN)
			elif kind == 0x10:
				offset, length = struct.unpack_from("<HH", data, 68)
				with open(os.path.join(FOLDER, data[offset:offset + 2 * length].decode("utf-16le") + ".sql"), encoding="utf-8") as f:
					self.db = sqlite3.connect(":memory:")
					self.db.executescript(f.read())
				program = b_varchar("sqlserver.py")
				self.send(struct.pack("<BHB", 0xAD, 9 + len(program), 1) + struct.pack(">I", 0x74000004) + program + bytes([15, 0, 0, 0]) + done(0))
			elif kind == 0x01:
				self.send(self.batch(data[struct.unpack_from("<I", data)[0]:].decode("utf-16le")))

	def batch(self, sql):
		sql = "'".join(part if i % 2 else part.replace("+", "||") for i, part in enumerate(sql.split("'")))
		sql, xml = re.subn(r"\s+FOR\s+XML\s+EXPLICIT\s*$", "", sql, flags=re.I)
		cursor = self.db.execute(sql)
		names, rows = [d[0] for d in cursor.description], cursor.fetchall()
		if xml:
			text = for_xml_explicit(names, rows)
			names, rows = ["XML_F52E2B61-18A1-11d1-B105-00805F49916B"], [(text[i:i + 4000],) for i in range(0, len(text), 4000)]
		out = struct.pack("<BH", 0x81, len(names))
		out += b"".join(struct.pack("<IHBH", 0, 1, 0xE7, 8000) + bytes([9, 4, 0xD0, 0, 0x34]) + b_varchar(n) for n in names)
		for row in rows:
			values = [None if v is None else str(v).encode("utf-16le") for v in row]
			out += b"\xD1" + b"".join(b"\xFF\xFF" if v is None else struct.pack("<H", len(v)) + v for v in values)
		return out + done(len(rows))

	def send(self, message):
		for i in range(0, len(message), 4088):
			part = message[i:i + 4088]
			self.wfile.write(struct.pack(">BBHHBB", 4, i + 4088 >= len(message), len(part) + 8, 0, 1, 0) + part)


class Server(socketserver.ThreadingTCPServer):
	allow_reuse_address = daemon_threads = True


Server(("127.0.0.1", 1433), Session).serve_forever()
