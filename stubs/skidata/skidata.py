#!/usr/bin/env python3
"""Stand-in of the app's web server (skidata.example). It serves the feed file named on the command
line at /gadget/data/datahandler.ashx, read anew at each request, and prints and answers each
news-alert registration at /gadget/data/register.ashx; anything else is 404. The phone reaches it
through its proxy setting, so a request line carries the whole URL.

Usage: skidata.py FEED [COMMAND ...]
With a COMMAND, it runs that command with http_proxy pointing here and stops when it ends."""
import http.server
import os
import subprocess
import sys
import threading
import urllib.parse


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        if url.path == "/gadget/data/datahandler.ashx":
            with open(sys.argv[1], "rb") as feed:
                body = feed.read()
        elif url.path == "/gadget/data/register.ashx":
            query = urllib.parse.parse_qs(url.query)
            print("skidata: news-alert registration: " + ", ".join(
                "%s=%s" % (key, query.get(key, [""])[0]) for key in ("uri", "tile", "toast", "resorts")), flush=True)
            body = b"OK"
        else:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


def main():
    if len(sys.argv) < 2:
        sys.exit(__doc__)
    server = http.server.ThreadingHTTPServer(("127.0.0.1", 0), Handler)
    proxy = "http://127.0.0.1:%d" % server.server_address[1]
    if len(sys.argv) == 2:
        print("skidata: serving %s; set http_proxy=%s" % (sys.argv[1], proxy), flush=True)
        server.serve_forever()
    threading.Thread(target=server.serve_forever, daemon=True).start()
    sys.exit(subprocess.call(sys.argv[2:], env=dict(os.environ, http_proxy=proxy)))


if __name__ == "__main__":
    main()
