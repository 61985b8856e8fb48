# Stands in for the product's update server, which MELVABEXUpdateManager (CheckUpdateable,
# DownloadUpdatePack) calls through the appSetting UpdateServer. It serves update packages from a
# folder: each file <version>.zip there is one package (its version is the file name, e.g.
# 5.1.0.0.zip), with an optional <version>.txt beside it as the package's description. It answers
# a check with the newest package above the version the client posts, in the form
# CheckUpdateableResult parses, and a download with that package's bytes. It issues no licence.
# Run: python3 stubs/UpdateServer/server.py 127.0.0.1 8093 [folder, default stubs/UpdateServer/packages]
# Web.config appSetting: UpdateServer = http://127.0.0.1:8093/ (the client posts "/api/check" with a
# leading slash, so a path in UpdateServer would be dropped). Paths:
#   POST /api/check     JSON AppId,AppKey,SN,UKey,Version,VersionName -> 200 {"IsUpdateEbale", "CheckUserStatus",
#                       "UpdatePackageInfo": {"_version","_applyversion","_FileName","_description","_assembly"} or null}
#                       (the client's UpdatePackageInfo is [Serializable], so its JSON reader reads these fields,
#                       a version as System.Version's fields _Major, _Minor, _Build, _Revision)
#   POST /api/download  same JSON -> 200 the package (application/zip), or 404 text why (no newer package)
#   a post lacking AppId, AppKey, VersionName or a version in Version -> 401 text naming the fields
#   GET  /_requests     the requests so far and what each was answered, as a JSON list. Anything else -> 404.
import json, os, re, sys, threading, time, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

REQUESTS, LOCK = [], threading.Lock()
VERSION = r"\d+(\.\d+){1,3}"
FOLDER = sys.argv[3] if len(sys.argv) > 3 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "packages")

def version_key(text):
    return tuple(int(p) for p in text.split("."))

def newest_above(current):
    """The newest <version>.zip in FOLDER whose version is above current, as (version, path), or None."""
    os.makedirs(FOLDER, exist_ok=True)
    found = [(n[:-4], os.path.join(FOLDER, n)) for n in os.listdir(FOLDER)
             if n.endswith(".zip") and re.fullmatch(VERSION, n[:-4])]
    found = [f for f in found if version_key(f[0]) > version_key(current)]
    return max(found, key=lambda f: version_key(f[0])) if found else None

def package_info(version, path, applies_to):
    description = os.path.splitext(path)[0] + ".txt"
    with zipfile.ZipFile(path) as z:
        files = [i.filename for i in z.infolist() if not i.is_dir()]
    fields = lambda v: dict(zip(("_Major", "_Minor", "_Build", "_Revision"), (list(version_key(v)) + [-1, -1])[:4]))
    return {"_version": fields(version), "_applyversion": fields(applies_to), "_FileName": os.path.basename(path),
            "_description": open(description, encoding="utf-8").read().strip() if os.path.exists(description) else "",
            "_assembly": ";".join(files)}

def wrong_fields(f):
    bad = {n: "missing" for n in ("AppId", "AppKey", "VersionName", "Version") if not str(f.get(n) or "")}
    if "Version" not in bad and not re.fullmatch(VERSION, str(f["Version"])):
        bad["Version"] = "not a version"
    return bad

class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    log_message = lambda self, *args: None  # each request is logged once, by do_POST

    def send(self, status, body, kind=None):
        data = body if isinstance(body, bytes) else (body if isinstance(body, str) else json.dumps(body, ensure_ascii=False)).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", kind or ("text/plain" if isinstance(body, str) else "application/json") + "; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def read_body(self):
        if self.headers.get("Transfer-Encoding", "").lower() != "chunked":
            return self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8", "replace")
        out = b""
        while (n := int(self.rfile.readline().split(b";")[0], 16)):
            out += self.rfile.read(n)
            self.rfile.readline()  # the CRLF after each chunk
        self.rfile.readline()
        return out.decode("utf-8", "replace")

    def do_GET(self):
        if urlsplit(self.path).path.rstrip("/").lower() == "/_requests":
            with LOCK:
                return self.send(200, list(REQUESTS))
        self.send(404, "not found")

    def answer(self, path, f):
        bad = wrong_fields(f)
        if bad:
            return 401, "update refused: " + ", ".join("%s %s" % kv for kv in bad.items())
        found = newest_above(f["Version"])
        if path == "/api/check":
            if not found:
                return 200, {"IsUpdateEbale": False, "CheckUserStatus": "no package above %s" % f["Version"], "UpdatePackageInfo": None}
            return 200, {"IsUpdateEbale": True, "CheckUserStatus": "package %s for %s" % (found[0], f["VersionName"]),
                         "UpdatePackageInfo": package_info(found[0], found[1], f["Version"])}
        if not found:
            return 404, "no package above %s" % f["Version"]
        with open(found[1], "rb") as z:
            return 200, z.read()

    def do_POST(self):
        path, raw = urlsplit(self.path).path.rstrip("/").lower(), self.read_body()
        if path not in ("/api/check", "/api/download"):
            return self.send(404, "not found")
        try:
            f = json.loads(raw or "{}")
        except ValueError:
            f = None
        status, body = self.answer(path, f if isinstance(f, dict) else {})
        told = "%d bytes" % len(body) if isinstance(body, bytes) else body
        with LOCK:
            REQUESTS.append({"time": time.strftime("%Y-%m-%dT%H:%M:%S"), "path": self.path, "status": status, "answer": told})
        print("POST %s -> %d %s" % (self.path, status, json.dumps(told, ensure_ascii=False)), flush=True)
        self.send(status, body, "application/zip" if isinstance(body, bytes) else None)

if __name__ == "__main__":
    host, port = (sys.argv[1:2] or ["127.0.0.1"])[0], (sys.argv[2:3] or ["8093"])[0]
    print("update server stand-in on %s:%s serving %s" % (host, port, FOLDER), flush=True)
    ThreadingHTTPServer((host, int(port)), Handler).serve_forever()
