# The FTP server of the AdminAccess file tests: pyftpdlib (python3-pyftpdlib) on 127.0.0.1, one
# account with write access to a folder. NLST of a folder names its entries with the folder as it
# was asked for ("NLST prompts" -> "prompts/hello.wav"), as the FTP servers AdminAccess was written
# for answer it (ListDirectoryContents cuts that prefix off).
#   python3 ftpserver.py PORT USER PASSWORD FOLDER
import logging
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer


class Handler(FTPHandler):
    def pre_process_command(self, line, cmd, arg):
        self.asked = arg
        FTPHandler.pre_process_command(self, line, cmd, arg)

    def ftp_NLST(self, path):
        if not self.asked or not self.fs.isdir(path):
            return FTPHandler.ftp_NLST(self, path)
        names = sorted(self.run_as_current_user(self.fs.listdir, path))
        prefix = self.asked.rstrip('/') + '/'
        self.push_dtp_data(''.join(prefix + n + '\r\n' for n in names).encode('utf8'), cmd="NLST")
        return path


logging.basicConfig(level=logging.INFO)
port, user, password, folder = sys.argv[1:5]
authorizer = DummyAuthorizer()
authorizer.add_user(user, password, folder, perm="elradfmwMT")
Handler.authorizer = authorizer
FTPServer(("127.0.0.1", int(port)), Handler).serve_forever()
