#!/usr/bin/env python3
"""Stand-in for the GoDaddy online store ("mysimplestore") that admin/onetime/ImportProductGoDaddy.aspx copies:
its product API https://<websiteId>.mysimplestore.com/api/v2/products (the list) and /api/v2/products/<slug>
(one product), and the pictures of the products (their zoom_image_url on a *.mysimplestore.com host).

The page fixes those https addresses, so the site reaches this stand-in as its HTTP proxy (Web.config,
<system.net><defaultProxy>, local addresses bypassed): it answers CONNECT for *.mysimplestore.com and speaks TLS
there with a certificate for *.mysimplestore.com signed by its own CA (limited by name constraints to
mysimplestore.com), which the start script adds to the Mono store that BTLS reads for the user running the site
(~/.config/.mono/new-certs/Trust/<subject hash>.0, as `cert-sync --user` writes it). The CA, its key and the
site's certificate are made with openssl in FOLDER when missing, before the port opens. Usage: godaddy.py PORT FOLDER [NEXT] (port 8196). Mono takes one proxy only: a plain HTTP
request for another host (a proxy's absolute URI) is passed on to the proxy NEXT (host:port; here the MediaWeb
shop's stand-in, stubs/MediaWebShop, 127.0.0.1:8195), or refused with 502 without one.

It serves what the user or a test hands it, kept in memory only (plain HTTP to the stand-in itself):
- PUT /stand-in/shops/<websiteId> {"products": [{"id", "slug", "name", "sku", "description",
  "price": {"display", "numeric", "currency"}, "assets": [{"id", "type", "zoom_image_url"}]}]}: the shop's products.
- PUT /stand-in/files/<host><path> (any body): served at https://<host><path>, e.g. a picture.
Through the tunnel: GET /api/v2/products?page=&per_page= ({"count", "total_count", "domain", "products"}, each
without its description), GET /api/v2/products/<slug> (the product, its price as the display text) and the files.
"""
import json
import os
import socket
import ssl
import subprocess
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

DOMAIN = "mysimplestore.com"
SHOPS = {}
FILES = {}


def certificates(folder):
    os.makedirs(folder, exist_ok=True)
    ca, ca_key, crt, key = (os.path.join(folder, n) for n in ("ca.crt", "ca.key", "site.crt", "site.key"))
    if not os.path.exists(crt):
        run = lambda *args: subprocess.run(["openssl", *args], check=True, capture_output=True)
        run("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-keyout", ca_key, "-out", ca, "-days", "3650",
            "-subj", "/O=Oblelor stand-ins/CN=GoDaddy stand-in CA", "-addext", "basicConstraints=critical,CA:TRUE",
            "-addext", "keyUsage=critical,keyCertSign,cRLSign", "-addext", "nameConstraints=critical,permitted;DNS:" + DOMAIN)
        run("req", "-newkey", "rsa:2048", "-nodes", "-keyout", key, "-out", crt + ".csr", "-subj", "/CN=*." + DOMAIN)
        with open(crt + ".ext", "w") as f:
            f.write("subjectAltName=DNS:*.%s,DNS:%s\nextendedKeyUsage=serverAuth\n" % (DOMAIN, DOMAIN))
        run("x509", "-req", "-in", crt + ".csr", "-CA", ca, "-CAkey", ca_key, "-set_serial", str(int.from_bytes(os.urandom(8), "big")),
            "-days", "3650", "-extfile", crt + ".ext", "-out", crt)
        os.remove(crt + ".csr"), os.remove(crt + ".ext")
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(crt, key)
    return context


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    host = None  # the host of the CONNECT tunnel this connection carries

    def answer(self, status, body, content_type="application/json"):
        data = body if isinstance(body, bytes) else json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_CONNECT(self):
        host = self.path.rpartition(":")[0].lower()
        if host != DOMAIN and not host.endswith("." + DOMAIN):
            return self.answer(502, {"error": "the stand-in serves *.%s only" % DOMAIN})
        self.send_response(200, "Connection established")
        self.end_headers()
        self.connection = self.server.context.wrap_socket(self.connection, server_side=True)
        self.rfile, self.wfile = self.connection.makefile("rb"), self.connection.makefile("wb", 0)
        self.host = host

    def do_PUT(self):
        data = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if self.host is None and self.path.startswith("/stand-in/shops/"):
            SHOPS[self.path[len("/stand-in/shops/"):].lower()] = json.loads(data.decode())["products"]
            self.answer(200, {"shops": len(SHOPS)})
        elif self.host is None and self.path.startswith("/stand-in/files/"):
            FILES[self.path[len("/stand-in/files/"):].lower()] = data
            self.answer(200, {"files": len(FILES)})
        else:
            self.answer(404, {"error": "not served by the stand-in"})

    def relay(self):
        if self.server.next is None:
            return self.answer(502, {"error": "the stand-in serves *.%s only" % DOMAIN})
        head = "%s %s HTTP/1.0\r\n" % (self.command, self.path) + "".join(
            "%s: %s\r\n" % (k, v) for k, v in self.headers.items() if k.lower() not in ("connection", "proxy-connection"))
        with socket.create_connection(self.server.next) as upstream:
            upstream.sendall(head.encode("latin-1") + b"Connection: close\r\n\r\n")
            while chunk := upstream.recv(65536):
                self.wfile.write(chunk)
        self.log_message('"%s" passed on to %s:%d', self.requestline, *self.server.next)
        self.close_connection = True

    def do_GET(self):
        if self.host is None and self.path.startswith("http://"):
            return self.relay()
        if self.host is None:
            return self.answer(404, {"error": "not served by the stand-in"})
        url = urlparse(self.path)
        products = SHOPS.get(self.host[:-len(DOMAIN) - 1])
        if products is not None and url.path == "/api/v2/products":
            query = parse_qs(url.query)
            page, per_page = int(query.get("page", ["1"])[0]), int(query.get("per_page", ["20"])[0])
            listed = [{k: v for k, v in p.items() if k != "description"} for p in products[(page - 1) * per_page:page * per_page]]
            self.answer(200, {"count": len(listed), "total_count": len(products), "domain": self.host, "products": listed})
        elif products is not None and url.path.startswith("/api/v2/products/"):
            found = [p for p in products if p["slug"] == url.path[len("/api/v2/products/"):]]
            if found:
                self.answer(200, dict(found[0], price=found[0]["price"]["display"]))
            else:
                self.answer(404, {"error": "Not found"})
        elif (self.host + url.path).lower() in FILES:
            self.answer(200, FILES[(self.host + url.path).lower()], "application/octet-stream")
        else:
            self.answer(404, {"error": "Not found"})

    def log_message(self, format, *args):
        sys.stderr.write("%s %s\n" % (self.host or "-", format % args))


if __name__ == "__main__":
    context = certificates(sys.argv[2])  # before listening: the start script trusts the CA once the port answers
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    server.context = context
    server.next = (sys.argv[3].rpartition(":")[0], int(sys.argv[3].rpartition(":")[2])) if len(sys.argv) > 3 else None
    server.serve_forever()
