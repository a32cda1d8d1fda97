#!/usr/bin/env python3
"""Stand-in for the licence server, which can't be had here. It ALWAYS REFUSES.

Every request (any path: status, register, heartbeat, logout, purchase; GET or POST) is answered
with HTTP 403 and the refusal form that SydeDex.Licensing.ApiClient reads:
    {"ok": false, "error": "<why>"}
It grants no session, slot, policy, PRO or purchase.

Usage: python3 stubs/licence_server.py PORT   (listens on 127.0.0.1:PORT; src/App.config points
the program's LicenceServerUrl setting at it)
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Refuse(BaseHTTPRequestHandler):
    def refuse(self):
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        body = json.dumps({"ok": False, "error": "licence server stand-in: " + self.path.strip("/") + " refused"}).encode()
        self.send_response(403)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    do_GET = do_POST = refuse

    def log_message(self, *args):
        pass


HTTPServer(("127.0.0.1", int(sys.argv[1])), Refuse).serve_forever()
