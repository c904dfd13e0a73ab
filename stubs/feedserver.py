#!/usr/bin/env python3
# Stand-in for the mail service's unread-mail Atom feed, which these machines cannot reach.
# python3 stubs/feedserver.py PORT USER PASSWORD FOLDER, on 127.0.0.1 only: each file in FOLDER is
# one unread mail, its first line the sender's address and its second line the subject.
import base64, os, sys, time
from http.server import BaseHTTPRequestHandler, HTTPServer
from xml.sax.saxutils import escape

port, user, password, folder = sys.argv[1:5]
wanted = "Basic " + base64.b64encode((user + ":" + password).encode()).decode()


class Feed(BaseHTTPRequestHandler):
    def do_GET(self):
        if self.headers.get("Authorization") != wanted:
            self.send_response(401)
            self.send_header("WWW-Authenticate", 'Basic realm="mail"')
            self.send_header("Content-Length", "0")
            self.end_headers()
            return
        paths = [os.path.join(folder, n) for n in os.listdir(folder)]
        paths = sorted((p for p in paths if os.path.isfile(p)), key=os.path.getmtime, reverse=True)
        entries = ""
        for p in paths:
            with open(p, encoding="utf-8", errors="replace") as f:
                lines = f.read().splitlines() + ["", ""]
            when = time.strftime("%Y-%m-%dT%H:%M:%SZ", time.gmtime(os.path.getmtime(p)))
            sender = escape(lines[0])
            entries += ("<entry><title>%s</title><modified>%s</modified><author><name>%s</name>"
                        "<email>%s</email></author></entry>" % (escape(lines[1]), when, sender, sender))
        body = ('<?xml version="1.0" encoding="UTF-8"?><feed xmlns="http://purl.org/atom/ns#" version="0.3">'
                "<fullcount>%d</fullcount>%s</feed>" % (len(paths), entries)).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/atom+xml; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", int(port)), Feed).serve_forever()
