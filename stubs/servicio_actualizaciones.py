#!/usr/bin/env python3
"""Stand-in for the update service and the download server, which are not part of this project.

Usage: python3 stubs/servicio_actualizaciones.py <folder> [port]   (port 8085 by default, as in src/App.config)

POST /checkUpdates (idEquipo, version, aplicacion, ambiente): answers from <folder>/<aplicacion>/,
disponible SI with the first file's date, its MD5 and a URL of this server for it, or NO with a razon.
GET /archivos/<aplicacion>/<file>: the file's bytes, as application/octet-stream.
"""
import hashlib
import os
import sys
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote, unquote
from xml.sax.saxutils import escape

CARPETA = sys.argv[1]
PUERTO = int(sys.argv[2]) if len(sys.argv) > 2 else 8085


class Servicio(BaseHTTPRequestHandler):
    def do_POST(self):
        campos = {k: v[0] for k, v in parse_qs(self.rfile.read(int(self.headers["Content-Length"])).decode()).items()}
        aplicacion = campos.get("aplicacion", "")
        carpeta = os.path.join(CARPETA, aplicacion)
        archivos = sorted(os.listdir(carpeta)) if aplicacion and os.path.isdir(carpeta) else []
        if not archivos:
            cuerpo = "<disponible>NO</disponible><razon>%s</razon>" % escape(
                "no hay archivo de la dependencia %s para el equipo %s" % (aplicacion, campos.get("idEquipo", "")))
        else:
            ruta = os.path.join(carpeta, archivos[0])
            with open(ruta, "rb") as f:
                md5 = hashlib.md5(f.read()).hexdigest()
            cuerpo = ("<disponible>SI</disponible><fecha>%s</fecha><version>%s</version><mensaje>%s</mensaje>"
                      "<hash>%s</hash><url>http://127.0.0.1:%d/archivos/%s/%s</url>") % (
                time.strftime("%Y-%m-%d %H:%M:%S", time.localtime(os.path.getmtime(ruta))),
                escape(campos.get("version", "")),
                escape("%s (%d bytes) para el ambiente %s" % (archivos[0], os.path.getsize(ruta), campos.get("ambiente", ""))),
                md5, PUERTO, quote(aplicacion), quote(archivos[0]))
        self.enviar(("<?xml version=\"1.0\" encoding=\"utf-8\"?><respuesta>%s</respuesta>" % cuerpo).encode(), "text/xml; charset=utf-8")

    def do_GET(self):
        partes = [unquote(p) for p in self.path.split("/")]
        ruta = os.path.join(CARPETA, *partes[2:]) if len(partes) == 4 and partes[1] == "archivos" else ""
        if not os.path.isfile(ruta):
            self.send_error(404)
            return
        with open(ruta, "rb") as f:
            self.enviar(f.read(), "application/octet-stream")

    def enviar(self, datos, tipo):
        self.send_response(200)
        self.send_header("Content-Type", tipo)
        self.send_header("Content-Length", str(len(datos)))
        self.end_headers()
        self.wfile.write(datos)


print("servicio de actualizaciones en http://127.0.0.1:%d/checkUpdates, carpeta %s" % (PUERTO, CARPETA), flush=True)
ThreadingHTTPServer(("127.0.0.1", PUERTO), Servicio).serve_forever()
