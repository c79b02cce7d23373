# Stand-in for the portal's mail server: SMTP on port 587 of this machine with STARTTLS and a login that it accepts; each message is stored as a file in the Maildir mail/.
import os, signal, ssl, subprocess
from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult

mail = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'mail')
handler = Mailbox(mail)
cert, key = mail + '/localhost.pem', mail + '/localhost.key'
subprocess.run(['openssl', 'req', '-x509', '-newkey', 'rsa:2048', '-nodes', '-days', '3650', '-subj', '/CN=localhost',
                '-addext', 'subjectAltName=DNS:localhost', '-keyout', key, '-out', cert], check=True, stderr=subprocess.DEVNULL)
# cert-sync makes Mono's trust store hold just the list that it is given, and loses a certificate that replaces one of the same
# subject: first the machine's own list, then that list with this certificate.
with open(mail + '/trusted.pem', 'w') as trusted:
    trusted.write(open('/etc/ssl/certs/ca-certificates.crt').read() + open(cert).read())
for trust in ['/etc/ssl/certs/ca-certificates.crt', mail + '/trusted.pem']:
    subprocess.run(['cert-sync', trust], check=True, stdout=subprocess.DEVNULL)
tls = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
tls.load_cert_chain(cert, key)
tls.set_ciphers('DEFAULT@SECLEVEL=0')
Controller(handler, hostname='localhost', port=587, tls_context=tls, require_starttls=True,
           authenticator=lambda server, session, envelope, mechanism, auth_data: AuthResult(success=True)).start()
signal.pause()
