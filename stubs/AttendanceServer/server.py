"""Stand-in for the attendance web service: a small HTTP server on loopback that accepts one
account. Usage: python3 server.py HOST:PORT USERNAME PASSWORD (port 0 picks a free one).
It prints its address, then each row or record that it stores."""
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

host, port = sys.argv[1].rsplit(":", 1)
username, password = sys.argv[2], sys.argv[3]
biologs, records = {}, []


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.headers.get("Transfer-Encoding") == "chunked":
            while size := int(self.rfile.readline(), 16):
                body += self.rfile.read(size)
                self.rfile.readline()
            self.rfile.readline()
        body = body.decode()
        if self.path == "/mobilescripts/insertbiologs.php":
            form = {key: values[0] for key, values in parse_qs(body, keep_blank_values=True).items()}
            if form.get("username") != username or form.get("userpass") != password:
                return self.answer(401, "wrong username or password")
            if not form.get("emp_id") or not form.get("tdate"):
                return self.answer(400, "emp_id and tdate are required")
            biologs[form["emp_id"], form["tdate"]] = form
            print("biolog", json.dumps(form, sort_keys=True), flush=True)
            return self.answer(200, "saved")
        if self.path == "/api/upload-logs":
            try:
                logs = json.loads(body)["records"]
                if not isinstance(logs, list) or not all(isinstance(log, dict) for log in logs):
                    raise ValueError("records must be a list of objects")
            except (ValueError, KeyError, TypeError) as error:
                return self.answer(400, f"malformed: {error}")
            records.extend(logs)
            print("records", json.dumps(logs, sort_keys=True), flush=True)
            return self.answer(200, "saved")
        self.answer(404, "not found")

    def answer(self, status, text):
        self.send_response(status)
        self.send_header("Content-Type", "text/plain")
        self.end_headers()
        self.wfile.write(text.encode())

    def log_message(self, format, *args):
        pass


server = ThreadingHTTPServer((host, int(port)), Handler)
print(f"Listening on http://{host}:{server.server_port}", flush=True)
server.serve_forever()
