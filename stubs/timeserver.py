# Replacement for the network time server that CheckIn asks (reached as an HTTP proxy):
# `python3 timeserver.py PORT` answers any GET on 127.0.0.1:PORT with "0=<Unix time in ms>".
import sys
import time
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        body = ("0=%d" % int(time.time() * 1000)).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        pass


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
