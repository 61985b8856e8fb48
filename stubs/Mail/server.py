# Starts the mail server the mail accounts are fetched from: Debian's dovecot (dovecot-imapd,
# dovecot-pop3d) with the repo's stubs/Mail/dovecot.conf, IMAP on the given port and POP3 on the
# next one, its folders (config, sockets, state, log, maildirs) under <temp>/melvabex-dovecot-<port>.
# Any user name logs in with the password "melvabex" and gets its own maildir.
# Run: python3 stubs/Mail/server.py 127.0.0.1 8110   (IMAP 8110, POP3 8111); it stays in the foreground.
import os, pwd, shutil, sys, tempfile

host, port = sys.argv[1], int(sys.argv[2])
run = os.path.join(tempfile.gettempdir(), "melvabex-dovecot-%d" % port)
for sub in ("run", "state", "mail"):
    os.makedirs(os.path.join(run, sub), exist_ok=True)
mail_user = pwd.getpwnam("dovecot")
os.chown(os.path.join(run, "mail"), mail_user.pw_uid, mail_user.pw_gid)
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "dovecot.conf")) as f:
    conf = f.read()
for key, value in (("@HOST@", host), ("@RUN@", run), ("@IMAP@", str(port)), ("@POP3@", str(port + 1))):
    conf = conf.replace(key, value)
path = os.path.join(run, "dovecot.conf")
with open(path, "w") as f:
    f.write(conf)
dovecot = shutil.which("dovecot") or "/usr/sbin/dovecot"
os.execv(dovecot, [dovecot, "-F", "-c", path])
