#!/usr/bin/env python3
"""Stand-in for the image host that the image sync sends the site's images to (admin/api/images-sync/start,
WebSite.ImageUpload.UploadFile), on 127.0.0.1 (port: first argument, 8192; folder: second argument).

- PUT /images/{id}?md5={md5}: stores the body as {folder}/{id}; answers 201, or 400 when the body's MD5
  is not the one given.
- GET /images/{id}: answers what was stored (404 for nothing).

The site reaches it through the private setting _ImageHostUrl (which ./start sets to http://127.0.0.1:8192/images/).
"""
import hashlib
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body=b"", content_type="text/plain"):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def file(self):
        url = urlparse(self.path)
        name = url.path[len("/images/"):] if url.path.startswith("/images/") else ""
        return (os.path.join(FOLDER, name) if name.isdigit() else None), parse_qs(url.query)

    def do_PUT(self):
        path, query = self.file()
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if path is None:
            return self.answer(404, b"not served by the stand-in")
        md5 = query.get("md5", [""])[0]
        if md5 and md5.lower() != hashlib.md5(body).hexdigest():
            return self.answer(400, b"md5 does not match the body")
        with open(path, "wb") as f:
            f.write(body)
        self.answer(201, b"stored")

    def do_GET(self):
        path, _ = self.file()
        if path is None or not os.path.exists(path):
            return self.answer(404, b"not stored")
        with open(path, "rb") as f:
            self.answer(200, f.read(), "application/octet-stream")


if __name__ == "__main__":
    PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8192
    FOLDER = sys.argv[2] if len(sys.argv) > 2 else "images-stored"
    os.makedirs(FOLDER, exist_ok=True)
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
