# Stands in for the push service BPushApi calls (Baidu push REST API 3.0). It checks each push the
# client posts (form fields, expiry, signature), records the accepted ones and answers in the form
# BPushResult parses: 200 {"request_id", "response_params": {"msg_id", "send_time"}} or, on a fault,
# 400 {"request_id", "error_code", "error_msg"}.
# Run: python3 stubs/Push/server.py 127.0.0.1 8092 [secret key, default the one in BPushApi.cs]
# Web.config appSetting: BPushApiUrl = http://127.0.0.1:8092/  Paths:
#   POST /3.0/push/topic          form apikey,timestamp,expires,method,topic_code,custom_content,sign
#   POST /3.0/push/single_device  form apikey,timestamp,expires,method,channel_id,custom_content,sign
#   GET  /_pushed                 the pushes recorded so far, as a JSON list. Anything else -> 404.
import hashlib, itertools, json, sys, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlsplit

PUSHED, LOCK, IDS = [], threading.Lock(), itertools.count(1)
SECRET = sys.argv[3] if len(sys.argv) > 3 else "YOUR_SECRET_KEY"
TARGET = {"/3.0/push/topic": "topic_code", "/3.0/push/single_device": "channel_id"}
SAFE = set("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-_.!*()")

def url_encode(text):
    # As BPushApi.UrlEncode (HttpUtility.UrlEncode one character at a time, escapes upper-cased).
    out = []
    for c in text:
        if c in SAFE:
            out.append(c)
        elif c == " ":
            out.append("+")
        else:
            out.append("".join("%%%02X" % b for b in c.encode("utf-8")))
    return "".join(out)

def sign(url, form):
    chunk = "POST" + url + "".join("%s=%s" % (k, form[k]) for k in sorted(form) if k != "sign") + SECRET
    return hashlib.md5(url_encode(chunk).encode("utf-8")).hexdigest()

def check(url, path, form):
    missing = [k for k in ("apikey", "timestamp", "expires", "method", TARGET[path], "custom_content", "sign") if not form.get(k)]
    if missing:
        return 30602, "missing " + ",".join(missing)
    if not (form["timestamp"].isdigit() and form["expires"].isdigit()):
        return 30602, "timestamp/expires must be unix seconds"
    if int(form["expires"]) < time.time():
        return 30606, "request expired"
    try:
        content = json.loads(form["custom_content"])
    except ValueError:
        return 30602, "custom_content is not JSON"
    if not isinstance(content, dict):
        return 30602, "custom_content is not a JSON object"
    if form["sign"] != sign(url, form):
        return 30603, "signature does not match"
    return None

class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body):
        data = json.dumps(body, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        if urlsplit(self.path).path.rstrip("/") == "/_pushed":
            with LOCK:
                return self.answer(200, PUSHED)
        self.answer(404, {"error_code": 30605, "error_msg": "not found"})

    def do_POST(self):
        path = urlsplit(self.path).path.rstrip("/")
        length = int(self.headers.get("Content-Length") or 0)
        form = dict(parse_qsl(self.rfile.read(length).decode("utf-8"), keep_blank_values=True))
        request_id = next(IDS)
        if path not in TARGET:
            return self.answer(404, {"request_id": request_id, "error_code": 30605, "error_msg": "no such api " + path})
        fault = check("http://" + self.headers.get("Host", "") + path, path, form)
        if fault:
            return self.answer(400, {"request_id": request_id, "error_code": fault[0], "error_msg": fault[1]})
        sent = int(time.time())
        record = {"request_id": request_id, "api": path, "to": form[TARGET[path]],
                  "content": json.loads(form["custom_content"]), "send_time": sent}
        with LOCK:
            PUSHED.append(record)
        self.answer(200, {"request_id": request_id, "response_params": {"msg_id": str(request_id), "send_time": sent}})

    def log_message(self, *args):
        pass

if __name__ == "__main__":
    ThreadingHTTPServer((sys.argv[1] if len(sys.argv) > 1 else "127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 8092), Handler).serve_forever()
