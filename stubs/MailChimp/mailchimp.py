#!/usr/bin/env python3
"""Stand-in for the MailChimp Marketing API 3.0 (Oblelor.Modules.MailChimp.MailChimpApi, admin/MailChimpAdmin.aspx),
on 127.0.0.1 (port: first argument, 8193). Lists and members are kept in memory only.

Every request needs HTTP Basic authentication whose password is an API key ("...-us12"); 401 otherwise.
- GET  /3.0/lists                                   {"lists": [{id, name, stats: {member_count}}], total_items}
- POST /3.0/lists  {"name": ...}                    creates a list, answers it
- GET  /3.0/lists/{id}/members?status=&count=&offset=   {"members": [...], total_items}
- PUT  /3.0/lists/{id}/members/{md5 of lower e-mail}    adds or updates the member ({email_address,
  status_if_new, status, merge_fields}); answers it

The site reaches it through the private setting _MailChimpUrl (by default http://127.0.0.1:8193/3.0/).
"""
import base64
import hashlib
import json
import sys
import threading
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

LISTS = {}  # id -> {"id", "name", "members": {hash: member}}
LOCK = threading.Lock()


def list_json(lst):
    count = sum(1 for m in lst["members"].values() if m["status"] == "subscribed")
    return {"id": lst["id"], "name": lst["name"], "stats": {"member_count": count}}


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, obj):
        body = json.dumps(obj).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def authorized(self):
        auth = self.headers.get("Authorization", "")
        if auth.startswith("Basic "):
            user, _, key = base64.b64decode(auth[6:]).decode().partition(":")
            if "-" in key and key.split("-")[0]:
                return True
        self.answer(401, {"title": "API Key Invalid", "status": 401, "detail": "Your API key may be invalid."})
        return False

    def body(self):
        data = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        return json.loads(data or b"{}")

    def route(self):
        url = urlparse(self.path)
        parts = [p for p in url.path.split("/") if p][1:]  # after "3.0"
        return parts, parse_qs(url.query)

    def do_GET(self):
        if not self.authorized():
            return
        parts, query = self.route()
        with LOCK:
            if parts == ["lists"]:
                lists = [list_json(l) for l in LISTS.values()]
                return self.answer(200, {"lists": lists, "total_items": len(lists)})
            if len(parts) == 3 and parts[0] == "lists" and parts[2] == "members" and parts[1] in LISTS:
                members = list(LISTS[parts[1]]["members"].values())
                status = query.get("status", [None])[0]
                if status:
                    members = [m for m in members if m["status"] == status]
                offset = int(query.get("offset", ["0"])[0])
                count = int(query.get("count", ["10"])[0])
                return self.answer(200, {"members": members[offset:offset + count], "total_items": len(members)})
        self.answer(404, {"title": "Resource Not Found", "status": 404})

    def do_POST(self):
        if not self.authorized():
            return
        parts, _ = self.route()
        body = self.body()
        if parts == ["lists"]:
            lst = {"id": uuid.uuid4().hex[:10], "name": body.get("name", ""), "members": {}}
            with LOCK:
                LISTS[lst["id"]] = lst
            return self.answer(200, list_json(lst))
        self.answer(404, {"title": "Resource Not Found", "status": 404})

    def do_PUT(self):
        if not self.authorized():
            return
        parts, _ = self.route()
        body = self.body()
        if len(parts) == 4 and parts[0] == "lists" and parts[2] == "members" and parts[1] in LISTS:
            with LOCK:
                members = LISTS[parts[1]]["members"]
                m = members.get(parts[3])
                if m is None:
                    email = body.get("email_address", "")
                    if hashlib.md5(email.lower().encode()).hexdigest() != parts[3]:
                        return self.answer(400, {"title": "Invalid Resource", "status": 400, "detail": "hash of email_address"})
                    m = members[parts[3]] = {"id": parts[3], "email_address": email, "merge_fields": {},
                                             "status": body.get("status_if_new") or body.get("status") or "subscribed"}
                elif "status" in body:
                    m["status"] = body["status"]
                m["merge_fields"].update(body.get("merge_fields") or {})
                return self.answer(200, m)
        self.answer(404, {"title": "Resource Not Found", "status": 404})

    def log_message(self, fmt, *args):
        sys.stderr.write("%s %s\n" % (self.command, self.path))


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8193
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
