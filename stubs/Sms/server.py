# Stands in for the five SMS gateways of part 001's senders (outside servers), one port each from
# the given port on, each answering in the form its sender parses and recording what it accepts:
#   port+0  SmsEnt (SOAP 1.1 web service, SmsEntWb proxy)  appSetting SmsEntWbUrl   = http://127.0.0.1:8100/
#           mdsmssend/mdgxsend(sn, pwd, mobile, content, ...) -> an id or an error code; mdgetSninfo -> {"balance": n}
#   port+1  SMSCb (REST, form posts)                         appSetting SmsCbUrl      = http://127.0.0.1:8101/api/
#           POST SMSPoint.aspx cpno,username,pass,phones,message; POST QueryBalance -> {"success","code","message"[,"balance"]}
#   port+2  SMSMeilian (plain-text posts, GBK)               appSetting SmsMeilianUrl = http://127.0.0.1:8102/sms.aspx
#           ?action=sendmessage|query|querybalance  userid,account,password,mobile,content -> "1" / an error code / "balance/used"
#   port+3  SMSYifeng (SOAP envelope)                        appSetting SmsYifengUrl  = http://127.0.0.1:8103/sdk/SDKService
#           ws:sendSMS arg0..arg4 -> the bare code ("0" success), ws:serialPwdUpd arg0,arg1 -> code
#   port+4  SMSZhihui (form posts)                           appSetting SmsZhihuiUrl  = http://127.0.0.1:8104/sendSms.do
#           name,pwd(MD5),mobile,content | action=overage -> <returnsms><msgid>code</msgid><message/></returnsms>
# Each account starts with 1000 messages; every number sent to takes one. GET /_received on any port
# lists the messages accepted so far (gateway, account, mobile, content) as JSON.
# Run: python3 stubs/Sms/server.py 127.0.0.1 8100
import hashlib, itertools, json, re, sys, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, unquote, unquote_plus, urlsplit
from xml.sax.saxutils import escape

RECEIVED, LOCK, IDS, USED = [], threading.Lock(), itertools.count(1000001), {}
START = 1000
MOBILE = re.compile(r"^1\d{10}$|^09\d{8}$|^\+?\d{8,15}$")

def numbers(text):
    return [n for n in (text or "").split(",") if n != ""]

def balance(gateway, account):
    return START - USED.get((gateway, account), 0)

def accept(gateway, account, pairs):
    """Records each (mobile, content) pair, takes them from the account's balance; None when it lacks enough."""
    with LOCK:
        if balance(gateway, account) < len(pairs):
            return None
        USED[(gateway, account)] = USED.get((gateway, account), 0) + len(pairs)
        for mobile, content in pairs:
            RECEIVED.append({"gateway": gateway, "account": account, "mobile": mobile, "content": content})
        return next(IDS)

def check_numbers(mobiles):
    if not mobiles:
        return "empty"
    return "bad" if any(not MOBILE.match(m) for m in mobiles) else None

def is_md5(text):
    return bool(re.match(r"^[0-9a-fA-F]{32}$", text or ""))

def xml_args(body):
    return {int(k): v for k, v in re.findall(r"<(?:\w+:)?arg(\d)>(.*?)</(?:\w+:)?arg\1>", body, re.S)}

def soap_field(body, name):
    m = re.search(r"<(?:\w+:)?%s(?:\s[^>]*)?(?:/>|>(.*?)</(?:\w+:)?%s>)" % (name, name), body, re.S)
    if not m or m.group(1) is None:
        return None
    return m.group(1).replace("&lt;", "<").replace("&gt;", ">").replace("&quot;", '"').replace("&apos;", "'").replace("&amp;", "&")

def sms_ent(path, query, body, headers):
    text = body.decode("utf-8")
    action = (headers.get("SOAPAction") or "").strip('"').rsplit("/", 1)[-1]
    sn, pwd = soap_field(text, "sn"), soap_field(text, "pwd")
    if not sn:
        result = "-1"
    elif not is_md5(pwd):
        result = "-2"
    elif action == "mdgetSninfo":
        result = json.dumps({"sn": sn, "balance": balance("SmsEnt", sn)})
    elif action in ("mdsmssend", "mdgxsend"):
        mobiles, content = numbers(soap_field(text, "mobile")), soap_field(text, "content") or ""
        contents = [unquote_plus(c) for c in content.split(",")] if action == "mdgxsend" else [unquote_plus(content)] * len(mobiles)
        fault = check_numbers(mobiles)
        if fault == "empty":
            result = "-992"
        elif fault:
            result = "-990"
        elif not content or any(c == "" for c in contents):
            result = "-33344444"
        elif len(contents) != len(mobiles):
            result = "-5"
        else:
            sent = accept("SmsEnt", sn, list(zip(mobiles, contents)))
            result = "-4" if sent is None else str(sent)
    else:
        return 500, "text/xml; charset=utf-8", fault_envelope("unknown action " + action)
    envelope = ('<?xml version="1.0" encoding="utf-8"?><s:Envelope xmlns:s="http://schemas.xmlsoap.org/soap/envelope/">'
                '<s:Body><{0}Response xmlns="http://tempuri.org/"><{0}Result>{1}</{0}Result></{0}Response></s:Body></s:Envelope>')
    return 200, "text/xml; charset=utf-8", envelope.format(action, escape(result))

def fault_envelope(message):
    return ('<?xml version="1.0" encoding="utf-8"?><s:Envelope xmlns:s="http://schemas.xmlsoap.org/soap/envelope/"><s:Body>'
            '<s:Fault><faultcode>s:Client</faultcode><faultstring>%s</faultstring></s:Fault></s:Body></s:Envelope>' % escape(message))

def sms_cb(path, query, body, headers):
    form = dict(parse_qsl(body.decode("utf-8"), keep_blank_values=True))
    action = path.rsplit("/", 1)[-1]
    account = form.get("username", "")
    if not form.get("cpno") or not account or not form.get("pass"):
        answer = {"success": False, "code": "E01", "message": "account, user name and password are required"}
    elif action == "QueryBalance":
        answer = {"success": True, "code": "0", "message": "ok", "balance": {"sms": balance("SMSCb", account), "standard": 0}}
    elif action == "SMSPoint.aspx":
        mobiles, message = numbers(form.get("phones")), form.get("message", "")
        fault = check_numbers(mobiles)
        if fault:
            answer = {"success": False, "code": "E02", "message": "no phone number" if fault == "empty" else "invalid phone number"}
        elif not message:
            answer = {"success": False, "code": "E03", "message": "empty message"}
        else:
            sent = accept("SMSCb", account, [(m, message) for m in mobiles])
            answer = ({"success": False, "code": "E04", "message": "insufficient balance"} if sent is None
                      else {"success": True, "code": "0", "message": "%d sent, batch %d" % (len(mobiles), sent)})
    else:
        return 404, "text/plain", "not found"
    return 200, "application/json; charset=utf-8", json.dumps(answer, ensure_ascii=False)

def sms_meilian(path, query, body, headers):
    form = {k: unquote(v) for k, v in (p.split("=", 1) for p in body.decode("gbk").split("&") if "=" in p)}
    action, account = query.get("action", ""), form.get("account", "")
    if not account:
        result = "508"
    elif not form.get("password"):
        result = "505"
    elif action == "query":
        result = "1"
    elif action == "querybalance":
        result = "%d/%d" % (balance("SMSMeilian", account), START - balance("SMSMeilian", account))
    elif action == "sendmessage":
        mobiles, content = numbers(form.get("mobile")), form.get("content", "")
        fault = check_numbers(mobiles)
        if fault:
            result = "500" if fault == "empty" else "6"
        elif not content:
            result = "0"
        elif len(content.encode("utf-8")) > 500:
            result = "2007"
        else:
            result = "1" if accept("SMSMeilian", account, [(m, content) for m in mobiles]) is not None else "500"
    else:
        result = "510"
    return 200, "text/plain; charset=utf-8", result

def sms_yifeng(path, query, body, headers):
    text = body.decode("utf-8")
    args = xml_args(text)
    if "sendSMS" in text:
        sn, pwd, mobiles, content = args.get(0, ""), args.get(2, ""), numbers(args.get(3)), unquote_plus(args.get(4, ""))
        if not sn:
            result = "108"
        elif not pwd:
            result = "305"
        elif not mobiles or any(not re.match(r"^1\d{10}$", m) for m in mobiles):
            result = "307"
        else:
            result = "0" if accept("SMSYifeng", sn, [(m, content) for m in mobiles]) is not None else "1019"
    elif "serialPwdUpd" in text:
        result = "0" if args.get(0) and args.get(1) else "303"
    else:
        result = "-2"
    return 200, "text/plain; charset=utf-8", result

def sms_zhihui(path, query, body, headers):
    form = dict(parse_qsl(body.decode("utf-8"), keep_blank_values=True))
    account = form.get("name", "")
    if not account or not is_md5(form.get("pwd")):
        code, message = "-1", "user name or password is wrong"
    elif form.get("action") == "overage":
        code, message = "0", str(balance("SMSZhihui", account))
    else:
        mobiles, content = numbers(form.get("mobile")), form.get("content", "")
        fault = check_numbers(mobiles)
        if fault:
            code, message = "-2", "no phone number" if fault == "empty" else "invalid phone number"
        elif not content:
            code, message = "-3", "empty content"
        elif accept("SMSZhihui", account, [(m, content) for m in mobiles]) is None:
            code, message = "-4", "insufficient balance"
        else:
            code, message = "0", "%d sent" % len(mobiles)
    return 200, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?><returnsms><msgid>%s</msgid><message>%s</message></returnsms>" % (code, escape(message))

GATEWAYS = [sms_ent, sms_cb, sms_meilian, sms_yifeng, sms_zhihui]

def handler_for(gateway):
    class Handler(BaseHTTPRequestHandler):
        def reply(self, status, ctype, text):
            data = text.encode("utf-8")
            self.send_response(status)
            self.send_header("Content-Type", ctype)
            self.send_header("Content-Length", str(len(data)))
            self.end_headers()
            self.wfile.write(data)

        def do_GET(self):
            if urlsplit(self.path).path == "/_received":
                with LOCK:
                    self.reply(200, "application/json; charset=utf-8", json.dumps(RECEIVED, ensure_ascii=False))
            else:
                self.reply(404, "text/plain", "not found")

        def do_POST(self):
            url = urlsplit(self.path)
            body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
            self.reply(*gateway(url.path, dict(parse_qsl(url.query)), body, self.headers))

        def log_message(self, fmt, *args):
            sys.stderr.write("%s %s\n" % (gateway.__name__, fmt % args))
    return Handler

if __name__ == "__main__":
    host, port = sys.argv[1], int(sys.argv[2])
    servers = [ThreadingHTTPServer((host, port + i), handler_for(g)) for i, g in enumerate(GATEWAYS)]
    for s in servers[1:]:
        threading.Thread(target=s.serve_forever, daemon=True).start()
    servers[0].serve_forever()
