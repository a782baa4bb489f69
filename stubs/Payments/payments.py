#!/usr/bin/env python3
"""Stand-in for the payment gateways the site calls, on 127.0.0.1 (port: first argument, 8190):

- Bambora's payment API (POST /v1/payments, Gateway.Bambora): every card payment is declined,
  answered as Bambora answers a decline (402, {"code": 7, "message": "DECLINE ..."}).
- Braintree's gateway API (POST /merchants/{id}/client_token, WebSite.BrainTreeWrapper): answers a
  client token for the PayPal button; it approves no payment.

The site reaches it through the private settings _BamboraUrl and _BraintreeUrl (http://127.0.0.1:8190).
"""
import base64
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body, content_type):
        data = body.encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        request = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode()
        if self.path == "/v1/payments":
            order = json.loads(request or "{}").get("order_number", "")
            self.answer(402, json.dumps({"code": 7, "category": 1, "reference": order,
                                         "message": "DECLINE - payment stand-in: no card is approved here"}), "application/json")
        elif self.path.startswith("/merchants/") and self.path.endswith("/client_token"):
            token = base64.b64encode(json.dumps({"version": 2, "environment": "sandbox",
                                                 "authorizationFingerprint": "stand-in"}).encode()).decode()
            self.answer(201, '<?xml version="1.0" encoding="UTF-8"?><client-token><value>%s</value></client-token>' % token, "application/xml")
        else:
            self.answer(404, json.dumps({"message": "not served by the stand-in"}), "application/json")


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8190
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
