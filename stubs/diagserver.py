#!/usr/bin/env python3
"""Stand-in for the vendor's diagnostic server, which the network check (ネットワーク診断) times.

Usage: diagserver.py PORT SIZE_KB
Binds to 127.0.0.1:PORT. POST reads the whole body and answers 200; GET answers 200 with a body of
SIZE_KB kilobytes. A request sent to it as a proxy (an absolute URL on the request line) is
answered the same way, so it also stands in for a proxy server.
"""
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    # HTTP/1.1, so that a client sending "Expect: 100-continue" is answered at once.
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        remaining = int(self.headers.get("Content-Length", 0))
        while remaining > 0:
            chunk = self.rfile.read(min(remaining, 65536))
            if not chunk:
                break
            remaining -= len(chunk)
        self.reply(b"OK")

    def do_GET(self):
        self.reply(b"1" * (self.server.size_kb * 1024))

    def reply(self, body):
        self.send_response(200)
        self.send_header("Content-Type", "application/octet-stream")
        self.send_header("Content-Length", str(len(body)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(body)
        self.close_connection = True


def main():
    if len(sys.argv) != 3:
        sys.exit("usage: diagserver.py PORT SIZE_KB")
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    server.size_kb = int(sys.argv[2])
    print("diagnostic server stand-in on 127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
