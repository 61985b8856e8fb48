# Stands in for the instant-messaging server EasemobApi calls (its REST user API). It issues tokens
# for the configured client id/secret, and keeps the users it is asked to create, rename, give a
# new password and delete, answering in the form EasemobApi reads (status codes; the token as
# {"access_token", "expires_in", "application"}).
# Run: python3 stubs/Easemob/server.py 127.0.0.1 8094 [client id] [client secret]
# Web.config appSettings: EasemobBaseUri/EasemobAppRootUrl = http://127.0.0.1:8094,
#   EasemobAppOrgName, EasemobAppName, EasemobAppClientID, EasemobAppClientSecret.  Paths:
#   POST   /{org}/{app}/token                 json grant_type, client_id, client_secret
#   POST   /{org}/{app}/users                 json username, password, nickname (400 if taken)
#   GET    /{org}/{app}/users/{name}          200 with the user, 404 if unknown
#   PUT    /{org}/{app}/users/{name}          json nickname
#   POST   /{org}/{app}/users/{name}/password json password
#   DELETE /{org}/{app}/users/{name}
#   GET    /_users                            the users kept so far (for tests). Anything else -> 404.
# Every user call needs "Authorization: Bearer <a token this server issued>", else 401.
import json, secrets, sys, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

CLIENT_ID = sys.argv[3] if len(sys.argv) > 3 else "melvabex"
CLIENT_SECRET = sys.argv[4] if len(sys.argv) > 4 else "melvabex-secret"
USERS, TOKENS, LOCK = {}, {}, threading.Lock()

class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body):
        data = json.dumps(body, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        if "chunked" in (self.headers.get("Transfer-Encoding") or ""):
            # The client's JSON content comes without a length, in chunks.
            data = b""
            while True:
                size = int(self.rfile.readline().split(b";")[0].strip() or b"0", 16)
                chunk = self.rfile.read(size + 2)[:size]
                if size == 0:
                    break
                data += chunk
        else:
            data = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        try:
            value = json.loads(data or b"{}")
        except ValueError:
            return None
        return value if isinstance(value, dict) else None

    def authorised(self):
        auth = self.headers.get("Authorization") or ""
        token = auth[len("Bearer "):] if auth.startswith("Bearer ") else ""
        with LOCK:
            return TOKENS.get(token, 0) > time.time()

    def route(self, method):
        parts = [p for p in self.path.split("?")[0].split("/") if p]
        if method == "GET" and parts == ["_users"]:
            with LOCK:
                return self.answer(200, sorted(USERS.values(), key=lambda u: u["username"]))
        if len(parts) < 3:
            return self.answer(404, {"error": "not_found"})
        org, app, rest = parts[0], parts[1], parts[2:]
        if rest == ["token"] and method == "POST":
            form = self.body() or {}
            if form.get("grant_type") != "client_credentials" or form.get("client_id") != CLIENT_ID or form.get("client_secret") != CLIENT_SECRET:
                return self.answer(401, {"error": "invalid_grant"})
            token = secrets.token_hex(16)
            with LOCK:
                TOKENS[token] = time.time() + 3600
            return self.answer(200, {"access_token": token, "expires_in": 3600, "application": app})
        if rest[0] != "users":
            return self.answer(404, {"error": "not_found"})
        if not self.authorised():
            return self.answer(401, {"error": "unauthorized"})
        if len(rest) == 1 and method == "POST":
            form = self.body()
            if not form or not form.get("username") or not form.get("password"):
                return self.answer(400, {"error": "illegal_argument"})
            with LOCK:
                if form["username"] in USERS:
                    return self.answer(400, {"error": "duplicate_unique_property_exists"})
                USERS[form["username"]] = {"username": form["username"], "password": form["password"], "nickname": form.get("nickname") or form["username"]}
                user = dict(USERS[form["username"]])
            return self.answer(200, {"entities": [user]})
        name = rest[1] if len(rest) > 1 else ""
        with LOCK:
            user = USERS.get(name)
            if user is None:
                return self.answer(404, {"error": "service_resource_not_found"})
            if len(rest) == 2 and method == "GET":
                return self.answer(200, {"entities": [dict(user)]})
            if len(rest) == 2 and method == "DELETE":
                del USERS[name]
                return self.answer(200, {"entities": [dict(user)]})
        form = self.body()
        with LOCK:
            if len(rest) == 2 and method == "PUT" and form and form.get("nickname"):
                user["nickname"] = form["nickname"]
                return self.answer(200, {"entities": [dict(user)]})
            if rest[2:] == ["password"] and method == "POST" and form and form.get("password"):
                user["password"] = form["password"]
                return self.answer(200, {"action": "set user password"})
        return self.answer(400, {"error": "illegal_argument"})

    def do_GET(self):
        self.route("GET")

    def do_POST(self):
        self.route("POST")

    def do_PUT(self):
        self.route("PUT")

    def do_DELETE(self):
        self.route("DELETE")

    def log_message(self, *args):
        pass

if __name__ == "__main__":
    ThreadingHTTPServer((sys.argv[1], int(sys.argv[2])), Handler).serve_forever()
