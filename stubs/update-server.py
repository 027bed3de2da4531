#!/usr/bin/env python3
"""Platzhalter (Stand-in) für den Update-Server des ELVAZO Network Client, als http_proxy verwendet.

Hört auf 127.0.0.1 (Port als Argument, Standard 8080) und beantwortet .../vVERSION/ElvazoNetworkClientNET.msi mit
einem kleinen Platzhalter-Installationspaket, das VERSION nennt; alles andere mit 404.
"""
import http.server
import re
import sys


class UpdateHandler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        match = re.search(r"/v([^/]+)/ElvazoNetworkClientNET\.msi$", self.path)
        if not match:
            self.send_error(404)
            return
        body = ("Platzhalter-Installationspaket ELVAZO Network Client .NET, Version %s\n" % match.group(1)).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/x-msi")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8080
    server = http.server.HTTPServer(("127.0.0.1", port), UpdateHandler)
    print("Update-Server (Platzhalter) auf 127.0.0.1:%d" % port, flush=True)
    server.serve_forever()
