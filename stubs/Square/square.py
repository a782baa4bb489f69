#!/usr/bin/env python3
"""Stand-in for the Square API that admin/import/ImportSquare.aspx's API import calls (Gateway.Square.SquareWrapper),
on 127.0.0.1 (port: first argument, 8194). It serves the catalogue and the stock that the user or a test hands it,
kept in memory only:

- PUT /stand-in/catalog {"objects": [catalogue objects], "counts": [inventory counts]}: adds them (by id) to
  what it serves.
- GET /v2/catalog/list?types=ITEM,IMAGE: the objects of those types, as Square answers ({"objects": [...]}).
- POST /v2/inventory/counts/batch-retrieve {"catalog_object_ids": [...]}: the counts of those objects ({"counts": [...]}).

Both API calls want a bearer token ("Authorization: Bearer <token>"), as Square does; any non-empty token is
accepted. The site reaches it through the private setting _SquareApiUrl (which ./start sets to http://127.0.0.1:8194/).
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

OBJECTS = {}
COUNTS = {}


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        return json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode() or "{}")

    def authorized(self):
        token = (self.headers.get("Authorization") or "")[len("Bearer "):].strip()
        if not token:
            self.answer(401, {"errors": [{"category": "AUTHENTICATION_ERROR", "code": "UNAUTHORIZED", "detail": "no access token"}]})
        return bool(token)

    def do_PUT(self):
        if self.path == "/stand-in/catalog":
            request = self.body()
            for o in request.get("objects", []):
                OBJECTS[o["id"]] = o
            for c in request.get("counts", []):
                COUNTS[c["catalog_object_id"]] = c
            self.answer(200, {"objects": len(OBJECTS), "counts": len(COUNTS)})
        else:
            self.answer(404, {"errors": [{"detail": "not served by the stand-in"}]})

    def do_GET(self):
        url = urlparse(self.path)
        if url.path == "/v2/catalog/list":
            if self.authorized():
                types = (parse_qs(url.query).get("types") or [""])[0].split(",")
                self.answer(200, {"objects": [o for o in OBJECTS.values() if not types[0] or o.get("type") in types]})
        else:
            self.answer(404, {"errors": [{"detail": "not served by the stand-in"}]})

    def do_POST(self):
        if self.path == "/v2/inventory/counts/batch-retrieve":
            if self.authorized():
                ids = self.body().get("catalog_object_ids", [])
                self.answer(200, {"counts": [COUNTS[i] for i in ids if i in COUNTS]})
        else:
            self.answer(404, {"errors": [{"detail": "not served by the stand-in"}]})

    def log_message(self, format, *args):
        sys.stderr.write("%s\n" % (format % args))


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8194
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
