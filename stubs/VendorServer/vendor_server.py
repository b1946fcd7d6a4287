#!/usr/bin/env python3
"""Stand-in for the vendor's servers (install API, analytics counters, tracking, file downloads)
and a plain collector for the Google Analytics endpoint, for runs and tests on this machine.

    python3 vendor_server.py --port 8123 --files <folder> --record <file>

It listens on 127.0.0.1 only. Its answers are computed from the folder it serves:
  POST /installer/installinfo  the setup package IxneviaSetup.7z (URL, MD5, SHA1), the version in
                               version.txt, one bundled app per apps/<uid>.opk, main.html as the
                               main page when present
                               and the experiments in experiments.json when present
  GET  /installer/gamelist     the URL of gameslist.gz (version 1) when present, else an empty URL
  GET  /files/<path>           the file itself
Every request to /counter, /stats and /__utm.gif (and to the install API) is recorded as one JSON
line in the record file: {"path": ..., "query": ..., "body": ...}.
"""
import argparse
import hashlib
import json
import os
import threading
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

RECORD_LOCK = threading.Lock()


def digest(path, name):
    h = hashlib.new(name)
    with open(path, "rb") as f:
        for chunk in iter(lambda: f.read(1 << 16), b""):
            h.update(chunk)
    return h.hexdigest()


class Handler(BaseHTTPRequestHandler):
    def log_message(self, fmt, *args):
        pass

    def base(self):
        return "http://%s:%d" % self.server.server_address

    def file_url(self, name):
        return self.base() + "/files/" + urllib.parse.quote(name)

    def record(self, body):
        url = urllib.parse.urlsplit(self.path)
        line = {"path": url.path, "query": dict(urllib.parse.parse_qsl(url.query)), "body": body}
        with RECORD_LOCK, open(self.server.record, "a") as f:
            f.write(json.dumps(line) + "\n")

    def answer(self, code, payload, content_type="application/json"):
        data = payload if isinstance(payload, bytes) else json.dumps(payload).encode()
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def experiments(self):
        path = os.path.join(self.server.files, "experiments.json")
        return json.load(open(path)) if os.path.isfile(path) else {}

    def install_info(self):
        files = self.server.files
        setup = os.path.join(files, "IxneviaSetup.7z")
        if not os.path.isfile(setup):
            return self.answer(200, {"Result": 2})
        version_file = os.path.join(files, "version.txt")
        version = open(version_file).read().strip() if os.path.isfile(version_file) else "1.0.0.0"
        apps = {}
        apps_dir = os.path.join(files, "apps")
        if os.path.isdir(apps_dir):
            for position, name in enumerate(sorted(n for n in os.listdir(apps_dir) if n.endswith(".opk"))):
                uid = name[:-4]
                apps[uid] = {"UID": uid, "URL": self.file_url("apps/" + name), "BuiltIn": False,
                             "TopFive": position < 5, "Position": position, "Logical": False}
        main_page = os.path.join(files, "main.html")
        return self.answer(200, {
            "Result": 1,
            "UpdateVersionInfo64Bit": {"Version": version, "FullSetup": {
                "Url": self.file_url("IxneviaSetup.7z"), "Md5": digest(setup, "md5"), "SHA1": digest(setup, "sha1")}},
            "BundledApps": apps,
            "Experiments": self.experiments(),
            "MainPageUrl": self.file_url("main.html") if os.path.isfile(main_page) else None,
            "MainPageData": [],
            "GaId": "UA-00000000-1",
            "Ftue": "default",
            "DefaultSkinId": "",
            "StateTimes": {},
            "AllowWindowsInsider": False,
            "VideoEncoderSupport": True,
        })

    def do_GET(self):
        path = urllib.parse.unquote(urllib.parse.urlsplit(self.path).path)
        if path == "/installer/gamelist":
            self.record(None)
            games = os.path.join(self.server.files, "gameslist.gz")
            url = self.file_url("gameslist.gz") + "?version=1" if os.path.isfile(games) else ""
            return self.answer(200, {"Result": 1, "GameListVersion": 1, "GameListGzipURL": url})
        if path.endswith("/__utm.gif"):
            self.record(None)
            return self.answer(200, b"GIF89a", "image/gif")
        if path.startswith("/files/"):
            target = os.path.realpath(os.path.join(self.server.files, path[len("/files/"):]))
            if target.startswith(os.path.realpath(self.server.files) + os.sep) and os.path.isfile(target):
                with open(target, "rb") as f:
                    return self.answer(200, f.read(), "application/octet-stream")
        return self.answer(404, {"Result": 2})

    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        raw = self.rfile.read(length).decode("utf-8") if length else ""
        try:
            body = json.loads(raw) if raw else None
        except ValueError:
            return self.answer(400, {"Result": 6})
        path = urllib.parse.urlsplit(self.path).path
        self.record(body)
        if path == "/installer/installinfo":
            return self.install_info()
        if path in ("/counter", "/stats"):
            return self.answer(200, {"Result": 1})
        return self.answer(404, {"Result": 2})


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--files", required=True)
    parser.add_argument("--record", required=True)
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.files = os.path.abspath(args.files)
    server.record = os.path.abspath(args.record)
    print("listening on http://127.0.0.1:%d/" % args.port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
