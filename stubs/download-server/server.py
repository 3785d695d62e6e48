#!/usr/bin/env python3
"""Stand-in for the vendor's download server, for MaPSetup's KsDownload.

Serves on 127.0.0.1 at /download/ an index of FOLDER, one table row a line in the shape that
KsDownload reads (name, size, modification time as yyyy-MM-dd HH:mm), and each file of FOLDER
under /download/NAME; anything else is 404. It ends with the process that started it.

    python3 server.py FOLDER PORT
"""
import datetime
import html
import http.server
import os
import sys
import threading
import time
import urllib.parse


class Handler(http.server.BaseHTTPRequestHandler):
    folder = "."

    def do_GET(self):
        path = urllib.parse.unquote(urllib.parse.urlparse(self.path).path)
        if path == "/download/":
            self.send(self.index().encode("utf-8"), "text/html; charset=utf-8")
            return
        name = path[len("/download/"):] if path.startswith("/download/") else ""
        file = os.path.join(self.folder, name)
        if not name or "/" in name or name.startswith(".") or not os.path.isfile(file):
            self.send_error(404)
            return
        with open(file, "rb") as f:
            self.send(f.read(), "application/octet-stream")

    def index(self):
        rows = []
        for name in sorted(os.listdir(self.folder)):
            file = os.path.join(self.folder, name)
            if not os.path.isfile(file):
                continue
            stat = os.stat(file)
            time = datetime.datetime.fromtimestamp(stat.st_mtime).strftime("%Y-%m-%d %H:%M")
            name = html.escape(name)
            rows.append(f'<tr><td><a href="{name}">{name}</a></td><td>{stat.st_size / 1048576:.2f} MB</td>'
                        f'<td align="right">{time}</td></tr>')
        return "<html><body><table>\n" + "\n".join(rows) + "\n</table></body></html>\n"

    def send(self, body, content_type):
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


def exit_with_parent(parent):
    while os.getppid() == parent:
        time.sleep(1)
    os._exit(0)


if __name__ == "__main__":
    threading.Thread(target=exit_with_parent, args=(os.getppid(),), daemon=True).start()
    Handler.folder = sys.argv[1]
    http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[2])), Handler).serve_forever()
