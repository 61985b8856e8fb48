# Stands in for the product's licence server. It ALWAYS REFUSES: it never
# issues a certificate, key or account (the update server has its own stand-in, stubs/UpdateServer). It reads and checks what each client
# call posts, names the fields it finds wrong, and answers in the form that call parses, so the
# client reports the refusal through its own failure path.
# Run: python3 stubs/LicenseServer/server.py 127.0.0.1 8091
#
# Web.config appSetting: PELVORAUpDownAddress = http://127.0.0.1:8091/ . Paths (case-insensitive,
# trailing "/" ignored):
#   POST api/licence/state     UpdateStateUri  form Version,SN,CertType,..  -> 200 {"IsUpdate":false,"Message":why}
#   POST api/licence/key       VerifyUri       form SN,Host,PuKey           -> 200 text "@ERR@#why"
#   POST api/licence/activate  ActiveUri       fingerprint XML              -> 200 text "REFUSED#why"
#   POST api/licence/renew     UpdateUri       fingerprint XML              -> 200 text "REFUSED#why"
#   POST Api/ValidateAdmin/    (fixed in code) form admin,passWord,..       -> 200 {"Result":false,"Message":why,..}
#   POST api/app/bind          BindAppUri      form SN,Phone,FullName,DeviceSN -> 200 {"Result":false,..}
#   POST api/app/unbind        UnBindAppUri    form SN,Phone                -> 200 {"Result":false,..}
#   POST /api/pelvoraTenantState form spn                                   -> 401 text why
#   GET  /_requests            the refused requests so far, as a JSON list. Anything else -> 404.
import base64, binascii, ipaddress, json, re, sys, threading, time
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

REFUSED, LOCK = [], threading.Lock()
VERSION, BOOL, NUMBER, ANY = (r"\d+(\.\d+){1,3}", "a version"), (r"True|False", "True/False"), (r"-?\d+", "a number"), None

def attempt(fn, *errors):
    def test(v):
        try:
            return fn(v)
        except errors:
            return None
    return test

b64text = attempt(lambda v: base64.b64decode(v, validate=True).decode("utf-8"), binascii.Error, UnicodeDecodeError)
is_ip = attempt(ipaddress.ip_address, ValueError)

# base64 of an RSA key in .NET XML form: <RSAKeyValue><Modulus/><Exponent/>..</RSAKeyValue>
key_xml = attempt(lambda v: ET.fromstring(b64text(v) or ""), ET.ParseError)
is_key = lambda v: (k := key_xml(v)) is not None and k.tag == "RSAKeyValue" and all(map(k.findtext, ("Modulus", "Exponent")))

KEY, TEXT64, IP = (is_key, "a base64 RSA key"), (b64text, "base64 text"), (is_ip, "an IP address")

def check(f, rules):
    """rules: {field: None, (regex, what) or (test, what)} -> {field: why it is refused}."""
    bad = {}
    for name, rule in rules.items():
        v = "" if f.get(name) is None else str(f.get(name))
        if not v:
            bad[name] = "missing"
        elif rule and not (re.fullmatch(rule[0], v) if isinstance(rule[0], str) else rule[0](v)):
            bad[name] = "not " + rule[1]
    return bad

def licence_state(f):
    bad = check(f, {"Version": VERSION, "SN": ANY, "CertType": ANY, "CertVersion": NUMBER, "IsMachineCode": BOOL,
                    "IsClientIP": BOOL, "IsHost": BOOL, "DisableNet": BOOL})
    for flag, name in (("IsMachineCode", "MachineCode"), ("IsClientIP", "ClientIP"), ("IsHost", "Host")):
        if f.get(flag) == "True" and not f.get(name):
            bad[name] = "missing although %s is True" % flag
    bad.update(check(f, {"ClientIP": IP}) if f.get("ClientIP") else {})
    return bad, "renewal refused: serial '%s' holds no licence on this server" % f.get("SN", "")

def fingerprint(body, what):
    try:
        root = ET.fromstring(body)
    except ET.ParseError:
        return {"body": "not an XML fingerprint"}, what + " refused"
    bad = {} if root.tag == "root" else {"root": "is <%s>, not <root>" % root.tag}
    f = {n: root.findtext(n) for n in ("DEEncHz", "PKey")}
    # a renewal that keeps its key pair sends DEEncHz empty; an activation always sends its new public key
    bad.update(check(f, {"PKey": KEY, "DEEncHz": KEY} if what == "activation" or f["DEEncHz"] else {"PKey": KEY}))
    if not re.search(VERSION[0] + "$", "".join(root.itertext()).strip()):
        bad["Version"] = "missing at the end of the fingerprint"
    return bad, what + " refused: no certificate is issued to this installation"

form_check = lambda rules, reason: lambda f: (check(f, rules), reason(f))
text = lambda tag: lambda why: (200, tag + "#" + why.replace("#", " "))  # one "tag#message", no second '#'
message = lambda why: (200, {"Result": False, "Message": why, "ErrorCode": "600", "Data": None})
app_sn = lambda f: b64text(f.get("SN", "")) or ""
ROUTES = {  # path -> (posted as, check(posted) -> ({field: why}, reason), answer(reason) -> (status, body))
    "/api/licence/state": ("form", licence_state, lambda why: (200, {"IsUpdate": False, "Message": why})),
    "/api/licence/key": ("form", form_check({"SN": ANY, "Host": ANY, "PuKey": KEY},
                         lambda f: "key refused: serial '%s' holds no licence here" % f.get("SN", "")), text("@ERR@")),
    "/api/licence/activate": ("xml", lambda b: fingerprint(b, "activation"), text("REFUSED")),
    "/api/licence/renew": ("xml", lambda b: fingerprint(b, "renewal"), text("REFUSED")),
    "/api/validateadmin": ("form", form_check({"admin": ANY, "passWord": ANY, "VersionName": ANY, "Version": VERSION},
                           lambda f: "activation refused: '%s' is no licence administrator here" % f.get("admin", "")), message),
    "/api/app/bind": ("form", form_check({"SN": TEXT64, "Phone": ANY, "FullName": ANY, "DeviceSN": ANY},
                      lambda f: "app binding refused: serial '%s' has no app licence here" % app_sn(f)), message),
    "/api/app/unbind": ("form", form_check({"SN": TEXT64, "Phone": ANY},
                        lambda f: "app unbinding refused: serial '%s' has no app licence here" % app_sn(f)), message),
    "/api/pelvoratenantstate": ("form", form_check({"spn": ANY}, lambda f: "tenant state refused: serial '%s' is unknown here"
                                                   % f.get("spn", "")), lambda why: (401, why)),
}

json_object = attempt(lambda raw: (lambda f: f if isinstance(f, dict) else {})(json.loads(raw or "{}")), ValueError)
PARSE = {"xml": lambda raw: raw, "json": lambda raw: json_object(raw) or {},
         "form": lambda raw: {k: v[0] for k, v in parse_qs(raw, keep_blank_values=True).items()}}

class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    log_message = lambda self, *args: None  # each request is logged once, by do_GET/do_POST

    def send(self, status, body):
        data = (body if isinstance(body, str) else json.dumps(body, ensure_ascii=False)).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", ("text/plain" if isinstance(body, str) else "application/json") + "; charset=utf-8")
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
        path = urlsplit(self.path).path.rstrip("/").lower()
        print("GET %s" % self.path, flush=True)
        if path == "/_requests":
            with LOCK:
                return self.send(200, list(REFUSED))
        self.send(405, "use POST") if path in ROUTES else self.send(404, "not found")

    def do_POST(self):
        path, raw = urlsplit(self.path).path.rstrip("/").lower(), self.read_body()
        if path not in ROUTES:
            print("POST %s -> 404" % self.path, flush=True)
            return self.send(404, "not found")
        kind, check_posted, answer = ROUTES[path]
        bad, why = check_posted(PARSE[kind](raw))
        why += "; " + ", ".join("%s %s" % kv for kv in bad.items()) if bad else ""
        status, body = answer(why)
        with LOCK:
            REFUSED.append({"time": time.strftime("%Y-%m-%dT%H:%M:%S"), "method": "POST", "path": self.path,
                            "status": status, "refused": bad, "reason": why})
        print("POST %s -> %d refused %s: %s" % (self.path, status, json.dumps(bad), why), flush=True)
        self.send(status, body)

if __name__ == "__main__":
    host, port = (sys.argv[1:3] + ["127.0.0.1", "8091"])[0], (sys.argv[2:3] + ["8091"])[0]
    print("licence server stand-in (always refuses) on %s:%s" % (host, port), flush=True)
    ThreadingHTTPServer((host, int(port)), Handler).serve_forever()
