#!/bin/sh
# Cria um certificado de teste autoassinado (RSA 2048, 10 anos) e o coloca, com a chave privada, nos
# certificados pessoais do usuário no Mono (~/.config/.mono/certs), onde Principal o encontra pelo
# subject. Não faz nada quando já existe um com o mesmo subject. Uso: certificado-teste.sh ["Nome"]
set -e
NOME="${1:-Dratetec Teste}"
if certmgr -list -c My | grep -Fx "  Subject Name:  CN=$NOME" >/dev/null; then exit 0; fi
d=$(mktemp -d)
openssl req -x509 -newkey rsa:2048 -nodes -keyout "$d/chave.pem" -out "$d/cert.pem" -days 3650 -subj "/CN=$NOME" 2>/dev/null
openssl x509 -in "$d/cert.pem" -outform DER -out "$d/cert.cer"
openssl pkcs12 -export -in "$d/cert.pem" -inkey "$d/chave.pem" -out "$d/cert.pfx" -passout pass:teste \
    -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
certmgr -add -c My "$d/cert.cer" >/dev/null
certmgr -importKey -c -p teste My "$d/cert.pfx" >/dev/null
rm -rf "$d"
