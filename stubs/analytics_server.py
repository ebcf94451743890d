"""Stand-in for the analytics server that the custom actions send their events to.

Listens on 127.0.0.1 at the port given on the command line. GET /i with app_key, device_id and
events (a JSON list of events) prints one line per event and answers {"result": "Success"};
a missing parameter, or events that are not a JSON list, gets status 400.
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path != "/i":
            return self.answer(404, "Unknown path: " + url.path)
        query = parse_qs(url.query)
        for name in ("app_key", "device_id", "events"):
            if not query.get(name):
                return self.answer(400, "Missing parameter: " + name)
        try:
            events = json.loads(query["events"][0])
        except ValueError:
            events = None
        if not isinstance(events, list):
            return self.answer(400, "events is not a JSON list")
        for event in events:
            print(query["device_id"][0], event.get("key"), event.get("count"),
                  json.dumps(event.get("segmentation")), flush=True)
        self.answer(200, "Success")

    def answer(self, status, result):
        body = json.dumps({"result": result}).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
