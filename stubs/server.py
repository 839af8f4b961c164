#!/usr/bin/env python3
"""Stand-in for the installer's download, analytics and API servers (local runs and tests only).

python3 stubs/server.py [port]    (default 8080, localhost only)
- serves stubs/www/; in .xml files http://localhost:8080 becomes this server's own address;
- GET .../<name>.zip zips the folder www/<name>/ on the fly (Data.zip, Redistributables.zip; any
  path before the name, such as /cdn/ for the fast URL, leads to the same folder);
- GET /update/config.json lists www/Data/ as the diff-update config (RelativePath, MD5Hash, Size),
  and /update/files/<md5>/<url-encoded name> serves those files;
- Installer.exe (InstallerInfo's DataUrl, needed by an update run) is a build copied into www/;
- any POST (analytics, API) is answered 200 and its body appended as one line to server.log.
"""
import hashlib, http.server, io, json, os, sys, urllib.parse, zipfile

HERE = os.path.dirname(os.path.abspath(__file__))
WWW = os.path.join(HERE, 'www')
DATA = os.path.join(WWW, 'Data')
LOG = os.path.join(HERE, 'server.log')
PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8080
BASE = 'http://localhost:%d' % PORT
FILES = '/update/files/'


def read(path):
    with open(path, 'rb') as f:
        return f.read()


def walk(folder):
    for parent, _, names in os.walk(folder):
        for name in sorted(names):
            path = os.path.join(parent, name)
            yield os.path.relpath(path, folder), path


def data_files():
    return [(rel, hashlib.md5(read(path)).hexdigest(), path) for rel, path in walk(DATA)]


class Handler(http.server.SimpleHTTPRequestHandler):
    def __init__(self, *args, **kwargs):
        super().__init__(*args, directory=WWW, **kwargs)

    def content(self):
        path = urllib.parse.unquote_plus(urllib.parse.urlparse(self.path).path)
        if path == '/update/config.json':
            config = [{'RelativePath': rel, 'MD5Hash': md5, 'Size': os.path.getsize(p)} for rel, md5, p in data_files()]
            return 'application/json', json.dumps(config).encode()
        if path.startswith(FILES):
            md5, _, name = path[len(FILES):].partition('/')
            for rel, file_md5, p in data_files():
                if file_md5 == md5 and os.path.basename(p) == name:
                    return 'application/octet-stream', read(p)
        folder = os.path.join(WWW, os.path.basename(path)[:-4])
        if path.endswith('.zip') and os.path.isdir(folder):
            buffer = io.BytesIO()
            with zipfile.ZipFile(buffer, 'w', zipfile.ZIP_DEFLATED) as archive:
                for rel, p in walk(folder):
                    archive.write(p, rel)
            return 'application/zip', buffer.getvalue()
        file = self.translate_path(self.path)
        if path.endswith('.xml') and os.path.isfile(file):
            return 'text/xml', read(file).replace(b'http://localhost:8080', BASE.encode())
        return None

    def answer(self, with_body):
        found = self.content()
        if found is None:
            return super().do_GET() if with_body else super().do_HEAD()
        self.send_response(200)
        self.send_header('Content-Type', found[0])
        self.send_header('Content-Length', str(len(found[1])))
        self.end_headers()
        if with_body:
            self.wfile.write(found[1])

    def do_GET(self):
        self.answer(True)

    def do_HEAD(self):
        self.answer(False)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        with open(LOG, 'a', encoding='utf-8') as log:
            log.write(body.decode('utf-8', 'replace').replace('\r', ' ').replace('\n', ' ') + '\n')
        self.send_response(200)
        self.send_header('Content-Length', '0')
        self.end_headers()


if __name__ == '__main__':
    http.server.ThreadingHTTPServer(('localhost', PORT), Handler).serve_forever()
