"""ComfyUI (sample): a stand-in repository for the program's ComfyUI package. Standard library only.
Serves one web page and prints its address as ComfyUI does; inference connects to a ComfyUI server."""
import argparse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

parser = argparse.ArgumentParser()
parser.add_argument("--listen", nargs="?", const="0.0.0.0", default="127.0.0.1")
parser.add_argument("--port", type=int, default=8188)
parser.add_argument("--cpu", action="store_true")
args = parser.parse_args()


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        self.send_response(200)
        self.send_header("Content-Type", "text/html")
        self.end_headers()
        self.wfile.write(b"<body><h1>ComfyUI (sample)</h1></body>")


server = ThreadingHTTPServer((args.listen, args.port), Handler)
print(f"To see the GUI go to: http://{args.listen}:{server.server_port}", flush=True)
server.serve_forever()
