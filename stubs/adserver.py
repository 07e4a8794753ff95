#!/usr/bin/env python3
"""Stand-in for the ad server and the address service, which can't be had here.

The program reaches it through http_proxy, so a request arrives with its full URL, whatever its host:
- /adserver/render?...&adm=t or adm=b: the XML of one text or image ad, its own ads in turn;
- /scripts/getip.php: the caller's address as this server sees it, on the first line;
- /stub/banner.png: the banner image, a blank placeholder; /stub/pixel: a tracking pixel.
Each request is logged on standard error. Usage: adserver.py PORT
"""
import http.server
import itertools
import os
import sys
import urllib.parse
from xml.sax.saxutils import escape

# headline, body text, action text
ADS = [
    ("Slide into the weekend", "Fifteen tiles, one gap, no limits.", "Play now"),
    ("Puzzle of the day", "A new board every morning.", "Try it"),
    ("Beat your best time", "Share your record with friends.", "Join"),
]
TURNS = {"t": itertools.count(), "b": itertools.count()}
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "banner.png"), "rb") as f:
    BANNER = f.read()


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        adm = urllib.parse.parse_qs(url.query).get("adm", [""])[0]
        if url.path == "/adserver/render" and adm in TURNS:
            self.answer("text/xml", self.ad(adm).encode())
        elif url.path == "/scripts/getip.php":
            self.answer("text/plain", (self.client_address[0] + "\n").encode())
        elif url.path == "/stub/banner.png":
            self.answer("image/png", BANNER)
        elif url.path == "/stub/pixel":
            self.answer("image/png", b"")
        else:
            self.send_error(404)

    def ad(self, adm):
        n = next(TURNS[adm]) % len(ADS)
        headline, body, action = ADS[n]
        base = "http://%s:%d/stub/" % self.server.server_address
        if adm == "t":
            content = "<text><headline>%s</headline><bodyText>%s</bodyText></text>" % (escape(headline), escape(body))
        else:
            content = "<banner><actionText>%s</actionText><image><url>%sbanner.png</url></image></banner>" % (escape(action), base)
        return ('<?xml version="1.0"?><ads><ad><clickUrl>http://www.example.com/ads/%d</clickUrl><body>%s</body>'
                '<trackingPixelUrl>%spixel?ad=%d&amp;adm=%s</trackingPixelUrl></ad></ads>' % (n, content, base, n, adm))

    def answer(self, content_type, data):
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
