#!/usr/bin/env python3
"""Stand-in for the web server of the old MediaWeb shop, http://www.boutiquedalvovex.example/, whose
catalog/images/ the MediaWeb import (admin/onetime/ImportProductMediaWeb.aspx) downloads with WebClient.
The site reaches it through its HTTP proxy (src/Web.config, system.net/defaultProxy, other addresses bypassed):
the GoDaddy stand-in (stubs/GoDaddy, 8196), which passes requests for other hosts on to this one, on 127.0.0.1
(port: first argument, 8195; folder: second argument).

- GET http://www.boutiquedalvovex.example/catalog/images/{name}: the file {folder}/{name} (404 for none).
- PUT /catalog/images/{name}: stores the body as {folder}/{name} (how a test hands the shop its images).
- Any other address: 502, as no other host is served.
"""
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlparse

HOST = "www.boutiquedalvovex.example"
PREFIX = "/catalog/images/"


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body=b"", content_type="text/plain"):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def file(self, proxied):
        url = urlparse(self.path)
        if proxied and (url.hostname or "").lower() != HOST:
            return None
        name = unquote(url.path[len(PREFIX):]) if url.path.startswith(PREFIX) else ""
        if not name or ".." in name.split("/"):
            return None
        return os.path.join(FOLDER, name)

    def do_GET(self):
        path = self.file(True)
        if path is None:
            return self.answer(502, b"only " + HOST.encode() + b" is served by this stand-in")
        if not os.path.isfile(path):
            return self.answer(404, b"no such image")
        with open(path, "rb") as f:
            self.answer(200, f.read(), "image/jpeg")

    def do_PUT(self):
        path = self.file(False)
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if path is None:
            return self.answer(404, b"not served by the stand-in")
        os.makedirs(os.path.dirname(path), exist_ok=True)
        with open(path, "wb") as f:
            f.write(body)
        self.answer(201, b"stored")


if __name__ == "__main__":
    PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8195
    FOLDER = sys.argv[2] if len(sys.argv) > 2 else "mediaweb-images"
    os.makedirs(FOLDER, exist_ok=True)
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
