# Stand-in for the mail server the server's settings name: an SMTP server on this machine
# (Python's smtpd) that takes every message and keeps it as a file in the folder given.
# Usage: smtp_sink.py PORT FOLDER
import os, sys, time, warnings
warnings.simplefilter("ignore", DeprecationWarning)
import asyncore, smtpd


class Sink(smtpd.SMTPServer):
    def process_message(self, peer, mailfrom, rcpttos, data, **kwargs):
        name = os.path.join(sys.argv[2], "%d-%d.eml" % (time.time() * 1000, os.getpid()))
        with open(name, "wb") as f:
            f.write(("X-From: %s\nX-To: %s\n" % (mailfrom, ", ".join(rcpttos))).encode() + data)


os.makedirs(sys.argv[2], exist_ok=True)
Sink(("127.0.0.1", int(sys.argv[1])), None, decode_data=False)
asyncore.loop()
