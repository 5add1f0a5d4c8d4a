#!/usr/bin/env python3
# Stand-in for Paytm's service (not reachable here) on 127.0.0.1:8092: Initiate and Process
# Transaction, and a bank page listing the form posted to it.
import html, json, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl

tokens = {}  # txnToken -> (mid, orderId)


def result(status, code, message, **rest):
    return dict(resultInfo={"resultStatus": status, "resultCode": code, "resultMsg": message}, **rest)


def initiate(head, body, host):
    try:
        amount = float(body["txnAmount"]["value"])
    except (KeyError, ValueError):
        amount = 0
    if not head.get("signature"):
        return result("F", "2005", "Checksum provided is invalid")
    if not amount > 0:
        return result("F", "1007", "Invalid txn amount")
    token = uuid.uuid4().hex
    tokens[token] = (body["mid"], body["orderId"])
    return result("S", "0000", "Success", txnToken=token)


def process(head, body, host):
    token, mode = head.get("txnToken"), body.get("paymentMode")
    if tokens.get(token) != (body.get("mid"), body.get("orderId")):
        return result("F", "2004", "Invalid txnToken")
    field = "payerAccount" if mode == "UPI" else "channelCode"
    if not body.get(field):
        return result("F", "1001", field + " is missing")
    content = {"mid": body["mid"], "orderId": body["orderId"], "txnToken": token, "paymentMode": mode, field: body[field]}
    return result("S", "0000", "Success", bankForm={"redirectForm": {"actionUrl": "http://%s/bank" % host, "content": content}})


APIS = {"/theia/api/v1/initiateTransaction": initiate, "/theia/api/v1/processTransaction": process}


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        data = self.rfile.read(int(self.headers["Content-Length"])).decode()
        path = self.path.split("?")[0]
        if path == "/bank":
            fields = "".join("<li>%s = %s</li>" % (html.escape(k), html.escape(v)) for k, v in parse_qsl(data))
            text, kind = "<h1>Bank page</h1><ul>%s</ul>" % fields, "text/html"
        elif path in APIS:
            request = json.loads(data)
            text, kind = json.dumps({"head": {}, "body": APIS[path](request["head"], request["body"], self.headers["Host"])}), "application/json"
        else:
            return self.send_error(404)
        self.send_response(200)
        self.send_header("Content-Type", kind + "; charset=utf-8")
        self.end_headers()
        self.wfile.write(text.encode())


ThreadingHTTPServer(("127.0.0.1", 8092), Handler).serve_forever()
