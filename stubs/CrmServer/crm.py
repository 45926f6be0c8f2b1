#!/usr/bin/env python3
"""Stand-in for the vendor's licence / CRM server (Calleria.Activation.CRMServerRequest talks to it
through [CRM] ServerURL in install/Config.ini). It ALWAYS refuses: every request, whatever its path
or body, gets HTTP 403 with the error JSON the client reads as a refusal
({"Error": true, "Message": ...}). It holds no licence data and issues none.

    python3 stubs/CrmServer/crm.py [port]      (default 8095, on 127.0.0.1)
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Refuse(BaseHTTPRequestHandler):
    def refuse(self):
        length = int(self.headers.get("Content-Length") or 0)
        if length:
            self.rfile.read(length)
        body = json.dumps({"Error": True, "Message": "Request refused by the CRM server: "
                           + self.path.split("?")[0].strip("/")}).encode()
        self.send_response(403)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    do_GET = do_POST = do_PUT = refuse

    def log_message(self, fmt, *args):
        sys.stderr.write("crm stand-in: " + (fmt % args) + "\n")


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8095
    server = ThreadingHTTPServer(("127.0.0.1", port), Refuse)
    print("CRM stand-in refusing on 127.0.0.1:%d" % port, flush=True)
    server.serve_forever()
