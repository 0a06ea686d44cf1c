#!/bin/bash
# Certificado del servidor sustituto para localhost: deja localhost.pfx en esta carpeta y lo agrega a los de
# confianza del sistema (como root), que es donde el cliente lo valida.
set -euo pipefail
cd "$(dirname "$0")"
openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
    -keyout localhost.key -out /usr/local/share/ca-certificates/ksosalpe-localhost.crt
openssl pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass: \
    -inkey localhost.key -in /usr/local/share/ca-certificates/ksosalpe-localhost.crt -out localhost.pfx
rm localhost.key
update-ca-certificates
