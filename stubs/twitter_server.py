#!/usr/bin/env python3
"""A stand-in for Twitter's old REST API (XML replies, OAuth 1.0), for running and testing
this project here.

It is not the real service: it serves only what OAuthTwitterClient calls. Sign-in is plain:
oauth/request_token issues a request token, oauth/authorize?oauth_token=... is the page a person
opens and shows that token's PIN for the data file's signed-in user, and oauth/access_token trades
the token and its PIN for an access token. Every API call must carry the consumer key of the data
file and an access token issued here, with an HMAC-SHA1 signature (RFC 5849) that verifies.
Users, follows, statuses, retweets and direct messages come from twitter_data.json beside it;
posted statuses are kept in memory.

    python3 stubs/twitter_server.py PORT [DATA_FILE]

then point the client at it: TWITTER_URL=http://127.0.0.1:PORT/
"""
import base64
import hashlib
import hmac
import json
import os
import secrets
import sys
import threading
import time
import xml.etree.ElementTree as ET
from html import escape
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, quote, urlencode, urlsplit

RATE_LIMIT = 150
USER_COLORS = {"profile_background_color": "C0DEED", "profile_text_color": "333333",
               "profile_link_color": "0084B4", "profile_sidebar_fill_color": "DDEEF6",
               "profile_sidebar_border_color": "C0DEED"}


class Fail(Exception):
    def __init__(self, status, message):
        Exception.__init__(self, message)
        self.status = status


def encode(text):
    return quote(text, safe="~")


def signature(method, url, params, consumer_secret, token_secret):
    normalized = "&".join("%s=%s" % pair for pair in sorted(
        (encode(k), encode(v)) for k, v in params if k != "oauth_signature"))
    base = "&".join((method.upper(), encode(url), encode(normalized)))
    key = "%s&%s" % (encode(consumer_secret), encode(token_secret))
    return base64.b64encode(hmac.new(key.encode(), base.encode(), hashlib.sha1).digest()).decode()


class Twitter:
    def __init__(self, path):
        with open(path, encoding="utf-8") as data:
            data = json.load(data)
        self.consumer_key, self.consumer_secret = data["consumer_key"], data["consumer_secret"]
        self.signed_in = data["signed_in"]
        self.users = {user["screen_name"]: user for user in data["users"]}
        self.statuses = data["statuses"]
        self.direct_messages = data["direct_messages"]
        self.request_tokens = {}   # token -> {"secret", "pin"}
        self.access_tokens = {}    # token -> {"secret", "user", "remaining"}
        self.lock = threading.Lock()

    # --- OAuth -------------------------------------------------------------------------------

    def verify(self, method, url, params, token_secrets):
        values = dict(params)
        if values.get("oauth_consumer_key") != self.consumer_key:
            raise Fail(401, "Invalid consumer key")
        if values.get("oauth_signature_method") != "HMAC-SHA1":
            raise Fail(401, "Unsupported signature method")
        if not any(hmac.compare_digest(values.get("oauth_signature", ""),
                                       signature(method, url, params, self.consumer_secret, secret))
                   for secret in token_secrets):
            raise Fail(401, "Incorrect signature")

    def request_token(self, method, url, params):
        self.verify(method, url, params, [""])
        token, secret = secrets.token_hex(12), secrets.token_hex(16)
        self.request_tokens[token] = {"secret": secret, "pin": None}
        return urlencode({"oauth_token": token, "oauth_token_secret": secret,
                          "oauth_callback_confirmed": "true"})

    def authorize_page(self, params):
        token = self.request_tokens.get(dict(params).get("oauth_token"))
        if token is None:
            raise Fail(404, "Unknown request token")
        token["pin"] = token["pin"] or "%07d" % secrets.randbelow(10 ** 7)
        return ("<html><head><meta charset=\"utf-8\"><title>Authorize</title></head><body>"
                "<p>%s has allowed the application.</p><p>PIN: <code id=\"oauth_pin\">%s</code></p>"
                "</body></html>") % (escape(self.signed_in), token["pin"])

    def access_token(self, method, url, params):
        values = dict(params)
        request = self.request_tokens.get(values.get("oauth_token"))
        if request is None:
            raise Fail(401, "Invalid request token")
        # The client keeps only the request token, so it may sign this step without its secret.
        self.verify(method, url, params, [request["secret"], ""])
        if request["pin"] is None or values.get("oauth_verifier") != request["pin"]:
            raise Fail(401, "Invalid oauth_verifier")
        del self.request_tokens[values["oauth_token"]]
        token, secret = "%d-%s" % (self.users[self.signed_in]["id"], secrets.token_hex(12)), secrets.token_hex(16)
        self.access_tokens[token] = {"secret": secret, "user": self.signed_in, "remaining": RATE_LIMIT}
        return urlencode({"oauth_token": token, "oauth_token_secret": secret,
                          "user_id": self.users[self.signed_in]["id"], "screen_name": self.signed_in})

    def caller(self, method, url, params):
        access = self.access_tokens.get(dict(params).get("oauth_token"))
        if access is None:
            raise Fail(401, "Could not authenticate with OAuth.")
        self.verify(method, url, params, [access["secret"]])
        return access

    # --- XML ---------------------------------------------------------------------------------

    def user_xml(self, name, viewer, tag="user"):
        user = self.users[name]
        element = ET.Element(tag)
        followers = [u for u in self.users.values() if name in u["follows"]]
        fields = [("id", user["id"]), ("name", user["name"]), ("screen_name", name),
                  ("location", user["location"]), ("description", user["description"]),
                  ("profile_image_url", "http://a0.twimg.example/%s.png" % name),
                  ("url", user["url"]), ("protected", "false"), ("followers_count", len(followers))]
        fields += list(USER_COLORS.items())
        fields += [("friends_count", len(user["follows"])), ("created_at", user["created_at"]),
                   ("favourites_count", 0),
                   ("utc_offset", "" if user["utc_offset"] is None else user["utc_offset"]),
                   ("time_zone", user["time_zone"]), ("profile_background_image_url", ""),
                   ("profile_background_tile", "false"), ("notifications", "false"),
                   ("geo_enabled", "false"), ("verified", "false"),
                   ("following", "true" if name in self.users[viewer]["follows"] else "false"),
                   ("statuses_count", sum(1 for s in self.statuses if s["user"] == name)),
                   ("lang", user["lang"]), ("contributors_enabled", "false")]
        for key, value in fields:
            ET.SubElement(element, key).text = str(value)
        return element

    def status_xml(self, status, viewer, tag="status"):
        element = ET.Element(tag)
        reply = next((s for s in self.statuses if s["id"] == status.get("in_reply_to")), None)
        for key, value in [("created_at", status["created_at"]), ("id", status["id"]),
                           ("text", status["text"]), ("source", status.get("source", "web")),
                           ("truncated", "false"),
                           ("in_reply_to_status_id", reply["id"] if reply else ""),
                           ("in_reply_to_user_id", self.users[reply["user"]]["id"] if reply else ""),
                           ("favorited", "false"),
                           ("in_reply_to_screen_name", reply["user"] if reply else "")]:
            ET.SubElement(element, key).text = str(value)
        original = next((s for s in self.statuses if s["id"] == status.get("retweet_of")), None)
        if original:
            element.append(self.status_xml(original, viewer, "retweeted_status"))
        element.append(self.user_xml(status["user"], viewer))
        for key in ("geo", "coordinates", "place", "contributors"):
            ET.SubElement(element, key)
        return element

    def message_xml(self, message, viewer):
        element = ET.Element("direct_message")
        for key, value in [("id", message["id"]), ("sender_id", self.users[message["sender"]]["id"]),
                           ("text", message["text"]),
                           ("recipient_id", self.users[message["recipient"]]["id"]),
                           ("created_at", message["created_at"]),
                           ("sender_screen_name", message["sender"]),
                           ("recipient_screen_name", message["recipient"])]:
            ET.SubElement(element, key).text = str(value)
        element.append(self.user_xml(message["sender"], viewer, "sender"))
        element.append(self.user_xml(message["recipient"], viewer, "recipient"))
        return element

    # --- API ---------------------------------------------------------------------------------

    def timeline(self, name, user, values):
        if name == "statuses/update":
            return self.update(user, values)
        if name in ("direct_messages", "direct_messages/sent"):
            side = "recipient" if name == "direct_messages" else "sender"
            items = [m for m in self.direct_messages if m[side] == user]
            root, build = ET.Element("direct-messages", type="array"), self.message_xml
        else:
            mine = lambda s: s["user"] == user
            retweeted = {s.get("retweet_of") for s in self.statuses if s["user"] != user}
            select = {
                "statuses/home_timeline": lambda s: mine(s) or s["user"] in self.users[user]["follows"],
                "statuses/user_timeline": mine,
                "statuses/mentions": lambda s: "@" + user in s["text"],
                "statuses/replies": lambda s: "@" + user in s["text"],
                "statuses/retweeted_by_me": lambda s: mine(s) and "retweet_of" in s,
                "statuses/retweeted_to_me": lambda s: "retweet_of" in s and s["user"] in self.users[user]["follows"],
                "statuses/retweets_of_me": lambda s: mine(s) and s["id"] in retweeted,
            }.get(name)
            if select is None:
                raise Fail(404, "Not found")
            items = [s for s in self.statuses if select(s)]
            root, build = ET.Element("statuses", type="array"), self.status_xml
        try:
            since_id, max_id = int(values.get("since_id", 0)), int(values.get("max_id", 0))
            count, page = min(int(values.get("count", 20)), 200), max(int(values.get("page", 1)), 1)
        except ValueError:
            raise Fail(400, "Invalid paging parameter")
        items = sorted((i for i in items if i["id"] > since_id and (max_id <= 0 or i["id"] <= max_id)),
                       key=lambda i: i["id"], reverse=True)
        for item in items[(page - 1) * count:page * count]:
            root.append(build(item, user))
        return root

    def update(self, user, values):
        text = values.get("status", "")
        if not text:
            raise Fail(403, "Status is empty.")
        if len(text) > 140:
            raise Fail(403, "Status is over 140 characters.")
        with self.lock:
            status = {"id": max(s["id"] for s in self.statuses) + 1, "user": user, "text": text,
                      "source": "API", "created_at": time.strftime("%a %b %d %H:%M:%S +0000 %Y", time.gmtime())}
            self.statuses.append(status)
        return self.status_xml(status, user)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    twitter = None

    def do_GET(self):
        self.answer("GET")

    def do_POST(self):
        self.answer("POST")

    def answer(self, method):
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length).decode("utf-8")
        parts = urlsplit(self.path)
        params = parse_qsl(parts.query, keep_blank_values=True)
        if self.headers.get("Content-Type", "").startswith("application/x-www-form-urlencoded"):
            params += parse_qsl(body, keep_blank_values=True)
        url = "http://%s%s" % (self.headers.get("Host", "").lower(), parts.path)
        twitter, access = self.twitter, None
        try:
            with twitter.lock:
                if parts.path == "/oauth/request_token":
                    return self.send(200, "text/plain", twitter.request_token(method, url, params))
                if parts.path == "/oauth/authorize":
                    return self.send(200, "text/html; charset=utf-8", twitter.authorize_page(params))
                if parts.path == "/oauth/access_token":
                    return self.send(200, "text/plain", twitter.access_token(method, url, params))
                if not parts.path.endswith(".xml"):
                    raise Fail(404, "Not found")
                access = twitter.caller(method, url, params)
                access["remaining"] = max(access["remaining"] - 1, 0)
            if (parts.path == "/statuses/update.xml") != (method == "POST"):
                raise Fail(400, "This method requires a %s." % ("POST" if method == "GET" else "GET"))
            element = twitter.timeline(parts.path[1:-4], access["user"], dict(params))
            self.send(200, "application/xml; charset=utf-8", ET.tostring(element, encoding="unicode"), access)
        except Fail as failure:
            error = ET.Element("hash")
            ET.SubElement(error, "request").text = parts.path
            ET.SubElement(error, "error").text = str(failure)
            self.send(failure.status, "application/xml; charset=utf-8", ET.tostring(error, encoding="unicode"), access)

    def send(self, status, content_type, text, access=None):
        data = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.send_header("X-RateLimit-Limit", str(RATE_LIMIT))
        self.send_header("X-RateLimit-Remaining", str(access["remaining"] if access else RATE_LIMIT))
        self.end_headers()
        self.wfile.write(data)


def main():
    port = int(sys.argv[1])
    data = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "twitter_data.json")
    Handler.twitter = Twitter(data)
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print("Twitter stand-in on http://127.0.0.1:%d/" % port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
