#!/usr/bin/env python3
"""Stand-in, not the product: the account (sign-in) and sync service the client talks to.

A small HTTP server on 127.0.0.1 that knows the users it is started with. It issues an access token
and a refresh token for a known user and password (POST /connect/token, grant_type=password),
issues new ones for a refresh token it gave out (grant_type=refresh_token), answers the password
reminder (GET /api/v2/accounts/rememberpassword?email=) with 200 for a known address and 404 for an
unknown one, and takes uploads (POST /api/v1.1/bloodPressure, /bloodGlucose, /weight) with a Bearer
token: 401 for a missing, unknown or expired token, 400 for a body whose "data" is not a list of
readings; it stores the readings per user and kind and gives them back on GET of the same path.

    python3 server.py --port 5080 --user alice@example.com:secret [--user ...] [--token-lifetime 3600]
"""
import argparse, json, secrets, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

KINDS = ("bloodPressure", "bloodGlucose", "weight")


class Service:
    def __init__(self, users, lifetime):
        self.users, self.lifetime = users, lifetime
        self.access, self.refresh, self.readings = {}, {}, {}

    def issue(self, user):
        access, refresh = secrets.token_hex(16), secrets.token_hex(16)
        self.access[access] = (user, time.time() + self.lifetime)
        self.refresh[refresh] = user
        return {"access_token": access, "expires_in": self.lifetime, "token_type": "Bearer",
                "refresh_token": refresh, "scope": "hmanager offline_access"}

    def user_of(self, authorization):
        token = (authorization or "")[len("Bearer "):] if (authorization or "").startswith("Bearer ") else None
        user, expires = self.access.get(token, (None, 0))
        return user if time.time() < expires else None


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body=None):
        data = json.dumps(body).encode() if body is not None else b""
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        if self.headers.get("Transfer-Encoding", "").lower() != "chunked":
            return self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        data = b""
        while True:
            size = int(self.rfile.readline().split(b";")[0], 16)
            data += self.rfile.read(size)
            self.rfile.readline()
            if size == 0:
                return data.decode("utf-8")

    def kind(self, path):
        return path[len("/api/v1.1/"):] if path.startswith("/api/v1.1/") and path[len("/api/v1.1/"):] in KINDS else None

    def do_POST(self):
        service, url = self.server.service, urlparse(self.path)
        if url.path == "/connect/token":
            form = {k: v[0] for k, v in parse_qs(self.body()).items()}
            if form.get("grant_type") == "password" and service.users.get(form.get("username")) == form.get("password"):
                return self.answer(200, service.issue(form["username"]))
            if form.get("grant_type") == "refresh_token" and form.get("refresh_token") in service.refresh:
                return self.answer(200, service.issue(service.refresh.pop(form["refresh_token"])))
            return self.answer(400, {"error": "invalid_grant"})
        kind = self.kind(url.path)
        if kind is None:
            return self.answer(404)
        body = self.body()
        user = service.user_of(self.headers.get("Authorization"))
        if user is None:
            return self.answer(401, {"error": "invalid_token"})
        try:
            data = json.loads(body).get("data")
        except (ValueError, AttributeError):
            data = None
        if not isinstance(data, list) or not data or not all(isinstance(reading, dict) for reading in data):
            return self.answer(400, {"error": "data must be a list of readings"})
        service.readings.setdefault((user, kind), []).extend(data)
        return self.answer(200, {"count": len(data)})

    def do_GET(self):
        service, url = self.server.service, urlparse(self.path)
        if url.path == "/api/v2/accounts/rememberpassword":
            email = parse_qs(url.query).get("email", [""])[0]
            return self.answer(200, {"sent": email}) if email in service.users else self.answer(404, {"error": "unknown e-mail"})
        kind = self.kind(url.path)
        if kind is None:
            return self.answer(404)
        user = service.user_of(self.headers.get("Authorization"))
        if user is None:
            return self.answer(401, {"error": "invalid_token"})
        return self.answer(200, {"data": service.readings.get((user, kind), [])})

    def log_message(self, *args):
        pass


def main():
    parser = argparse.ArgumentParser(description="Account and sync service stand-in")
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--user", action="append", default=[], help="e-mail:password")
    parser.add_argument("--token-lifetime", type=int, default=3600, help="seconds an access token is valid")
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.service = Service(dict(user.split(":", 1) for user in args.user), args.token_lifetime)
    print("listening on http://127.0.0.1:%d/" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
