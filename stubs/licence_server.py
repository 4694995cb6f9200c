#!/usr/bin/env python3
"""Stand-in activation server: the real licence server can't be had here. It listens on
127.0.0.1 (port given, default 5080), prints each activation request it gets (its path with the
client id, the XApiKey header and the JSON body) and always refuses it."""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class RefusingHandler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        print(f"activation request {self.path} XApiKey: {self.headers.get('XApiKey')} {body.decode()}",
              flush=True)
        self.send_response(403)
        self.end_headers()
        self.wfile.write(b"Activation refused.")


port = int(sys.argv[1]) if len(sys.argv) > 1 else 5080
HTTPServer(("127.0.0.1", port), RefusingHandler).serve_forever()
