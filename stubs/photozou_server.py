#!/usr/bin/env python3
"""A stand-in for the Photozou REST API, for running and testing this project here.

It is not the real service: it serves only what PhotozouAPI calls (nop, photo_album,
photo_add) with HTTP Basic authentication, from the accounts in photozou_data.json beside it,
and keeps uploaded photos in memory. Each upload is logged on standard output.

    python3 stubs/photozou_server.py PORT [DATA_FILE]

then point the client at it: PHOTOZOU_API_URL=http://127.0.0.1:PORT/rest/
"""
import base64
import itertools
import json
import os
import re
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape, quoteattr

ALBUM_FIELDS = ("album_id", "user_id", "name", "description", "perm_type", "perm_type2",
                "order_type", "photo_num", "perm_msg", "upload_email")


class Fail(Exception):
    def __init__(self, status, code, msg):
        Exception.__init__(self, msg)
        self.status, self.code, self.msg = status, code, msg


def parse_multipart(body, boundary):
    """Splits a multipart/form-data body as RFC 2046 defines it: {name: (headers, content)}."""
    delimiter = b"--" + boundary
    if body.startswith(delimiter):
        position = 0
    else:
        position = body.find(b"\r\n" + delimiter)
        if position < 0:
            raise Fail(400, "INVALID_BODY", "no multipart delimiter")
        position += 2
    parts = {}
    while True:
        position += len(delimiter)
        if body[position:position + 2] == b"--":
            return parts
        line_end = body.find(b"\r\n", position)
        if line_end < 0:
            raise Fail(400, "INVALID_BODY", "broken multipart delimiter")
        start = line_end + 2
        end = body.find(b"\r\n" + delimiter, start)
        if end < 0:
            raise Fail(400, "INVALID_BODY", "no closing multipart delimiter")
        head, separator, content = body[start:end].partition(b"\r\n\r\n")
        if not separator:
            raise Fail(400, "INVALID_BODY", "multipart part without headers")
        headers = {}
        for line in head.decode("utf-8").split("\r\n"):
            key, _, value = line.partition(":")
            headers[key.strip().lower()] = value.strip()
        name = re.search(r'\bname="([^"]*)"', headers.get("content-disposition", ""))
        if name:
            parts[name.group(1)] = (headers, content)
        position = end + 2


class PhotozouStore:
    def __init__(self, path):
        with open(path, encoding="utf-8") as data:
            self.users = json.load(data)["users"]
        self.photo_ids = itertools.count(3001)
        self.lock = threading.Lock()

    def login(self, authorization):
        """The account for an Authorization header, None without one, Fail when it is wrong."""
        if not authorization or not authorization.startswith("Basic "):
            return None
        try:
            mail_address, _, password = base64.b64decode(authorization[6:]).decode("utf-8").partition(":")
        except ValueError:
            raise Fail(401, "ERROR_AUTH", "invalid authorization header")
        for user in self.users:
            if user["mail_address"] == mail_address and user["password"] == password:
                return user
        raise Fail(401, "ERROR_AUTH", "mail address or password is wrong")

    def nop(self, user, form):
        return "<info><user_id>%d</user_id></info>" % user["user_id"]

    def photo_album(self, user, form):
        albums = []
        for album in user["albums"]:
            fields = dict(album, user_id=user["user_id"])
            albums.append("<album>%s</album>" % "".join(
                "<%s>%s</%s>" % (key, escape(str(fields[key])), key) for key in ALBUM_FIELDS))
        return "<info>%s</info>" % "".join(albums)

    def photo_add(self, user, form):
        album_id = form.get("album_id", ({}, b""))[1].decode("utf-8")
        album = next((a for a in user["albums"] if str(a["album_id"]) == album_id), None)
        if album is None:
            raise Fail(400, "ERROR_ALBUM", "album %s is not this user's" % album_id)
        if "photo" not in form:
            raise Fail(400, "ERROR_PHOTO", "no photo was sent")
        headers, content = form["photo"]
        title = form.get("photo_title", ({}, b""))[1].decode("utf-8")
        tags = form.get("tag", ({}, b""))[1].decode("utf-8").split()
        file_name = re.search(r'filename="([^"]*)"', headers.get("content-disposition", ""))
        with self.lock:
            photo_id = next(self.photo_ids)
            album.setdefault("photos", []).append(
                {"photo_id": photo_id, "title": title, "tags": tags, "bytes": len(content)})
            album["photo_num"] += 1
        print("photo_add album=%s title=%r tags=%r file=%r type=%s bytes=%d" % (
            album_id, title, tags, file_name.group(1) if file_name else None,
            headers.get("content-type"), len(content)), flush=True)
        url = "http://photozou.jp/photo/show/%d/%d" % (user["user_id"], photo_id)
        image = '<a href="%s"><img src="%s/%%s" alt=%s/></a>' % (url, url, quoteattr(title))
        return "<photo_id>%d</photo_id><large_tag>%s</large_tag><medium_tag>%s</medium_tag><url>%s</url>" % (
            photo_id, escape(image % "large"), escape(image % "medium"), url)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    store = None

    def do_GET(self):
        self.answer()

    def do_POST(self):
        self.answer()

    def answer(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        name = os.path.basename(self.path.split("?")[0])
        try:
            if name not in ("nop", "photo_album", "photo_add"):
                raise Fail(404, "ERROR_API", "no such API")
            user = self.store.login(self.headers.get("Authorization"))
            if user is None:
                raise Fail(401, "ERROR_AUTH", "authorization is required")
            form = {}
            content_type = self.headers.get("Content-Type", "")
            if content_type.startswith("multipart/form-data"):
                boundary = re.search(r'boundary="?([^";]+)"?', content_type)
                if not boundary:
                    raise Fail(400, "INVALID_BODY", "no multipart boundary")
                form = parse_multipart(body, boundary.group(1).encode("ascii"))
            self.send("ok", getattr(self.store, name)(user, form), 200)
        except Fail as failure:
            self.send("fail", '<err code=%s msg=%s/>' % (quoteattr(failure.code), quoteattr(failure.msg)),
                      failure.status)

    def send(self, stat, content, status):
        data = ('<?xml version="1.0" encoding="UTF-8"?>\n<rsp stat="%s">%s</rsp>' % (stat, content)).encode("utf-8")
        self.send_response(status)
        if status == 401:
            self.send_header("WWW-Authenticate", 'Basic realm="photozou"')
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def main():
    port = int(sys.argv[1])
    data = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "photozou_data.json")
    Handler.store = PhotozouStore(data)
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print("Photozou stand-in on http://127.0.0.1:%d/rest/" % port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
