#!/usr/bin/env python3
"""Stand-in for the product's release web page, which the Update screen reads.

UpdateForm requests http://updates.example/releases. The start command points Mono's WebRequest
at this server as its HTTP proxy (http_proxy), so the request reaches this machine and nothing
leaves it. The page names the current release, read from release.txt beside this file on every
request, where UpdateForm looks for it: after "Recommended Download", in the first link of the
next <div>, as "V<major>.<minor> ".

Usage: release_server.py [port]   (loopback only; default 8765)
"""
import os
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))


def page():
    with open(os.path.join(HERE, "release.txt")) as f:
        version = f.read().strip()
    return ("<html><body><h1>SenseTimeTracker releases</h1>\n"
            "<h2>Recommended Download</h2>\n"
            "<div class=\"download\"><a href=\"/releases/SenseTimeTracker-%s.cab\">SenseTimeTracker V%s (release)</a></div>\n"
            "</body></html>\n" % (version, version)).encode("utf-8")


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        if urlsplit(self.path).path.rstrip("/") != "/releases":
            self.send_error(404)
            return
        body = page()
        self.send_response(200)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
    HTTPServer(("127.0.0.1", port), Handler).serve_forever()
