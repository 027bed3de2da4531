#!/usr/bin/env python3
"""Platzhalter (Stand-in) für den ELVAZO-iS-Server, mit dem der ELVAZO Network Client eine Sitzung führt.

Hört auf 127.0.0.1 (Port als Argument, Standard 7070). Je Verbindung liest er den Programmaufruf (erste Zeile),
meldet, dass das Programm gestartet ist, beantwortet jede weitere Zeile mit derselben Zeile und beendet die
Sitzung bei der Zeile ENDE. Textzeilen in UTF-8.
"""
import socketserver
import sys


class Session(socketserver.StreamRequestHandler):
    def send(self, text):
        self.wfile.write((text + "\n").encode("utf-8"))

    def handle(self):
        program_call = self.rfile.readline().decode("utf-8").strip()
        print("Sitzung:", program_call, flush=True)
        self.send("Programm %s wurde gestartet." % program_call)
        for raw in self.rfile:
            line = raw.decode("utf-8").rstrip("\r\n")
            if line == "ENDE":
                break
            self.send(line)
        print("Sitzung beendet:", program_call, flush=True)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 7070
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    with socketserver.ThreadingTCPServer(("127.0.0.1", port), Session) as server:
        print("ELVAZO-iS-Server (Platzhalter) auf 127.0.0.1:%d" % port, flush=True)
        server.serve_forever()
