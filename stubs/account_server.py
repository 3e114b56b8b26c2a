#!/usr/bin/env python3
"""Stand-in for the account server, which is not here. Serves on 127.0.0.1 (port 5080, or the
first argument): POST /login checks username and password against accounts.json beside it and
answers the account's status, with the services and servers when the status is OK or FirstUse;
POST /change-password checks the old password and keeps the new one in memory."""
import json, os, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs

DATA = json.load(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'accounts.json')))
ACCOUNTS = DATA['accounts']


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        form = {k: v[0] for k, v in parse_qs(self.rfile.read(int(self.headers.get('Content-Length', 0))).decode()).items()}
        account = ACCOUNTS.get(form.get('username', ''))
        known = account is not None and account['password'] == form.get('password')
        if self.path == '/login':
            status = account['status'] if known else 'Wrong'
            reply = {'UserAccount': {'Status': status}}
            if status in ('OK', 'FirstUse'):
                reply.update(Servers=DATA['servers'], Services=DATA['services'], AppSettings=DATA['appSettings'])
        elif self.path == '/change-password':
            if known and form.get('new_password'):
                account['password'] = form['new_password']
            reply = {'Status': 'success' if known and form.get('new_password') else 'failed'}
        else:
            self.send_error(404)
            return
        body = json.dumps(reply).encode()
        self.send_response(200)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


server = HTTPServer(('127.0.0.1', int(sys.argv[1]) if len(sys.argv) > 1 else 5080), Handler)
print('listening on port %d' % server.server_port, flush=True)
server.serve_forever()
