"""Hello WebUI: a sample package for the program's package manager. Standard library only.
Serves one web page and prints its address; lines sent to its input are echoed."""
import argparse
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

parser = argparse.ArgumentParser()
parser.add_argument("--host", default="127.0.0.1")
parser.add_argument("--port", type=int, default=7860)
parser.add_argument("--dark", action="store_true")
args = parser.parse_args()
page = ("<body style='background:#222;color:#eee'>" if args.dark else "<body>") + "<h1>Hello WebUI</h1></body>"


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        self.send_response(200)
        self.send_header("Content-Type", "text/html")
        self.end_headers()
        self.wfile.write(page.encode())


def echo_input():
    for line in sys.stdin:
        print("Received:", line.strip(), flush=True)


server = ThreadingHTTPServer((args.host, args.port), Handler)
threading.Thread(target=echo_input, daemon=True).start()
print(f"Running on local URL: http://{args.host}:{server.server_port}", flush=True)
server.serve_forever()
