#!/usr/bin/env python3
"""Stand-in for the licence web API, on 127.0.0.1 only.

It answers what authCheck and Launcher request, in the JSON shape their code reads, and it
always refuses: getinfo.php answers allow false with reason Invalid, and register.php refuses
every key with WebApiError. putstate.php (GET or POST) keeps each state it receives and replies
with an empty body, which the client reads as no command. received.json lists every request
received, states included, for a test or a try to read.

    python3 stubs/licence_server.py [--port 8765] [--newest 1]

It prints "listening on 127.0.0.1:PORT" once it is ready (--port 0 takes a free port).
"""
import argparse
import datetime
import json
import sys
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

INVALID = 1000          # LicenseReason.Invalid
WEB_API_ERROR = 2002    # LicenseReason.WebApiError


class Handler(BaseHTTPRequestHandler):
    received = []

    def do_GET(self):
        self.answer(parse_qs(urlparse(self.path).query))

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode()
        query = parse_qs(urlparse(self.path).query)
        query.update(parse_qs(body))
        self.answer(query)

    def answer(self, query):
        name = urlparse(self.path).path.rsplit("/", 1)[-1]
        fields = {k: v[0] for k, v in query.items()}
        if name != "received.json":
            if "putdata" in fields:
                fields["putdata"] = json.loads(fields["putdata"])
            self.received.append({"method": self.command, "name": name, "query": fields})
        today = datetime.date.today().isoformat()
        if name == "getinfo.php":
            self.reply({"result": uuid.uuid4().hex, "allow": False, "reason": INVALID,
                        "interval": 60000, "now": datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S"),
                        "dlexpire": today})
        elif name == "register.php":
            self.reply({"result": 0, "reason": WEB_API_ERROR})
        elif name == "putstate.php":
            self.reply("")
        elif name == "product.json":
            host = "http://%s:%d/" % self.server.server_address
            self.reply({"data": {"newest": self.server.newest, "denied": 0, "dlurl": host + "download.html"}})
        elif name == "received.json":
            self.reply(self.received)
        else:
            self.send_error(404)

    def reply(self, body):
        data = (body if isinstance(body, str) else json.dumps(body)).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8765)
    parser.add_argument("--newest", type=int, default=1, help="product.json's newest minor version")
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.newest = args.newest
    print("listening on 127.0.0.1:%d" % server.server_address[1], flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
    sys.exit(0)


if __name__ == "__main__":
    main()
