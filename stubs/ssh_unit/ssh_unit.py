#!/usr/bin/python3
"""Stand-in for a networked unit (JB70, display, ESN) behind SSH, for tests and manual runs.

It answers password logins (any user and password) on 127.0.0.1, serves SFTP and runs the few
shell commands the service software sends (ls, rm, mkdir, chmod, cat, echo > file, find,
killall, reboot, ts_calibrate, pwd). Every path is taken inside the folder given on the command
line, which stands for the unit's "/": no command or transfer reads or writes outside that folder,
no real program is started, and "reboot" only logs. Each command is logged on stdout. The host
key is made on the first start and kept in host_key beside this script.

    /usr/bin/python3 ssh_unit.py FOLDER [PORT]     (PORT defaults to 22, which the code uses)

Needs Debian's python3-paramiko. Stops when its stdin closes or on Ctrl-C.
"""
import glob
import os
import shutil
import socket
import stat
import sys
import threading
import time

import paramiko
from cryptography.hazmat.primitives import serialization
from cryptography.hazmat.primitives.asymmetric import ed25519
from paramiko.sftp import SFTP_OK, SFTP_NO_SUCH_FILE, SFTP_PERMISSION_DENIED

ROOT = None


def real(vpath):
    """Maps a path of the unit to a path inside ROOT; None if it would lead outside."""
    v = os.path.normpath("/" + vpath.replace("\\", "/"))
    r = os.path.normpath(os.path.join(ROOT, v.lstrip("/")))
    if os.path.realpath(r) != ROOT and not os.path.realpath(r).startswith(ROOT + os.sep):
        return None
    return r


def virtual(rpath):
    rel = os.path.relpath(rpath, ROOT).replace(os.sep, "/")
    return "/" if rel == "." else "/" + rel


# ---------------------------------------------------------------- shell commands

def split_words(command):
    """Shell-like split: quotes and backslashes as in sh; each word is a list of (char, quoted)."""
    words, word, quote, i = [], None, None, 0
    while i < len(command):
        c = command[i]
        if quote:
            if c == quote:
                quote = None
            elif c == "\\" and quote == '"' and i + 1 < len(command):
                i += 1
                word.append((command[i], True))
            else:
                word.append((c, True))
        elif c in "'\"":
            quote = c
            word = word if word is not None else []
        elif c == "\\" and i + 1 < len(command):
            i += 1
            word = word if word is not None else []
            word.append((command[i], True))
        elif c.isspace():
            if word is not None:
                words.append(word)
            word = None
        elif c == ">":
            if word is not None:
                words.append(word)
            words.append([(">", False)])
            word = None
        else:
            word = word if word is not None else []
            word.append((c, False))
        i += 1
    if word is not None:
        words.append(word)
    return words


def expand(word):
    """A word as text, or the matching paths of the unit when it holds an unquoted * or ?."""
    text = "".join(c for c, q in word)
    if not any(c in "*?" and not q for c, q in word):
        return [text]
    pattern = "".join(glob.escape(c) if q else c for c, q in word)
    found = [virtual(f) for f in sorted(glob.glob(glob.escape(ROOT) + "/" + pattern.lstrip("/")))]
    return [f for f in found if real(f) is not None] or [text]


class Result:
    def __init__(self):
        self.out, self.err, self.status = [], [], 0

    def fail(self, msg, status=1):
        self.err.append(msg + "\n")
        self.status = status


def split_options(args):
    opts, rest, ended = "", [], False
    for a in args:
        if not ended and a == "--":
            ended = True
        elif not ended and a.startswith("-") and len(a) > 1:
            opts += a[1:]
        else:
            rest.append(a)
    return opts, rest


def cmd_ls(args, res):
    opts, paths = split_options(args)
    for p in paths or ["/"]:
        r = real(p)
        if r is None or not os.path.lexists(r):
            res.fail("ls: cannot access '%s': No such file or directory" % p, 2)
        elif os.path.isdir(r):
            for n in sorted(os.listdir(r)):
                if "a" in opts or not n.startswith("."):
                    res.out.append(n + "\n")
        else:
            res.out.append(p + "\n")


def cmd_rm(args, res):
    opts, paths = split_options(args)
    for p in paths:
        r = real(p)
        if r is None or r == ROOT:
            res.fail("rm: cannot remove '%s': Permission denied" % p)
        elif not os.path.lexists(r):
            if "f" not in opts:
                res.fail("rm: cannot remove '%s': No such file or directory" % p)
        elif os.path.isdir(r) and not os.path.islink(r):
            if "r" in opts or "R" in opts:
                shutil.rmtree(r)
            else:
                res.fail("rm: cannot remove '%s': Is a directory" % p)
        else:
            os.remove(r)


def cmd_mkdir(args, res):
    opts, paths = split_options(args)
    for p in paths:
        r = real(p)
        if r is None:
            res.fail("mkdir: cannot create directory '%s': Permission denied" % p)
        elif os.path.exists(r):
            if "p" not in opts:
                res.fail("mkdir: cannot create directory '%s': File exists" % p)
        elif "p" in opts:
            os.makedirs(r)
        elif not os.path.isdir(os.path.dirname(r)):
            res.fail("mkdir: cannot create directory '%s': No such file or directory" % p)
        else:
            os.mkdir(r)


def cmd_chmod(args, res):
    for p in args[1:]:
        r = real(p)
        if r is None or not os.path.exists(r):
            res.fail("chmod: cannot access '%s': No such file or directory" % p)
        else:
            os.chmod(r, int(args[0], 8))


def cmd_cat(args, res):
    for p in args:
        r = real(p)
        if r is None or not os.path.isfile(r):
            res.fail("cat: can't open '%s': No such file or directory" % p)
        else:
            with open(r, "r", errors="replace") as f:
                res.out.append(f.read())


def cmd_find(args, res):
    for p in args or ["."]:
        r = real(p)
        if r is None or not os.path.lexists(r):
            res.fail("find: %s: No such file or directory" % p)
            continue
        res.out.append(p + "\n")
        if os.path.isdir(r):
            for d, dirs, files in os.walk(r):
                for n in sorted(dirs + files):
                    res.out.append(p.rstrip("/") + "/" + os.path.relpath(os.path.join(d, n), r) + "\n")


def cmd_killall(args, res):
    # No program runs in the stand-in, so there is never a process to kill.
    for name in split_options(args)[1]:
        if not name.isdigit():
            res.fail("killall: %s: no process killed" % name)


def cmd_ts_calibrate(args, res):
    # No touch panel: the calibration keeps the identity constants and stores them.
    constants = "1 0 0 0 1 0 1"
    os.makedirs(real("/etc"), exist_ok=True)
    with open(real("/etc/pointercal"), "w") as f:
        f.write(constants + "\n")
    res.out.append("Calibration constants: " + constants + "\n")


COMMANDS = {
    "ls": cmd_ls, "rm": cmd_rm, "mkdir": cmd_mkdir, "chmod": cmd_chmod, "cat": cmd_cat,
    "find": cmd_find, "killall": cmd_killall, "ts_calibrate": cmd_ts_calibrate,
    "pwd": lambda args, res: res.out.append("/\n"),
    "reboot": lambda args, res: None, "/sbin/reboot": lambda args, res: None,
    "echo": lambda args, res: res.out.append(" ".join(args) + "\n"),
}


def run(command):
    res = Result()
    words = split_words(command)
    target = None
    if len(words) >= 2 and words[-2] == [(">", False)]:
        target = "".join(c for c, q in words[-1])
        words = words[:-2]
    args = [a for w in words for a in expand(w)]
    if not args:
        return res
    handler = COMMANDS.get(args[0])
    if handler is None:
        res.fail("sh: %s: not found" % args[0], 127)
        return res
    try:
        handler(args[1:], res)
    except Exception as e:
        res.fail("%s: %s" % (args[0], e))
    if target is not None:
        r = real(target)
        if r is None or not os.path.isdir(os.path.dirname(r)):
            res.out = []
            res.fail("sh: can't create %s: nonexistent directory" % target)
        else:
            with open(r, "w") as f:
                f.write("".join(res.out))
            res.out = []
    return res


# ---------------------------------------------------------------- SSH and SFTP

class Handle(paramiko.SFTPHandle):
    def stat(self):
        return paramiko.SFTPAttributes.from_stat(os.fstat(self.filename_fd))

    def chattr(self, attr):
        return SFTP_OK


class Sftp(paramiko.SFTPServerInterface):
    def canonicalize(self, path):
        return os.path.normpath("/" + path).replace("//", "/")

    def _attrs(self, r, name=None):
        a = paramiko.SFTPAttributes.from_stat(os.lstat(r))
        a.filename = name or os.path.basename(r)
        return a

    def list_folder(self, path):
        r = real(path)
        if r is None or not os.path.isdir(r):
            return SFTP_NO_SUCH_FILE
        return [self._attrs(os.path.join(r, n), n) for n in sorted(os.listdir(r))]

    def stat(self, path):
        r = real(path)
        return self._attrs(r) if r and os.path.exists(r) else SFTP_NO_SUCH_FILE

    lstat = stat

    def open(self, path, flags, attr):
        r = real(path)
        if r is None:
            return SFTP_PERMISSION_DENIED
        try:
            fd = os.open(r, flags, 0o644)
        except OSError as e:
            return paramiko.SFTPServer.convert_errno(e.errno)
        if flags & os.O_WRONLY:
            mode = "ab" if flags & os.O_APPEND else "wb"
        elif flags & os.O_RDWR:
            mode = "a+b" if flags & os.O_APPEND else "r+b"
        else:
            mode = "rb"
        f = os.fdopen(fd, mode)
        h = Handle(flags)
        h.filename_fd = fd
        h.readfile = f if mode != "wb" and mode != "ab" else None
        h.writefile = f if mode != "rb" else None
        log("sftp open " + path + (" (write)" if mode != "rb" else ""))
        return h

    def _do(self, fn, *paths):
        rs = [real(p) for p in paths]
        if None in rs:
            return SFTP_PERMISSION_DENIED
        try:
            fn(*rs)
            return SFTP_OK
        except OSError as e:
            return paramiko.SFTPServer.convert_errno(e.errno)

    def remove(self, path):
        return self._do(os.remove, path)

    def rename(self, oldpath, newpath):
        return self._do(os.rename, oldpath, newpath)

    def mkdir(self, path, attr):
        return self._do(os.mkdir, path)

    def rmdir(self, path):
        return self._do(os.rmdir, path)

    def chattr(self, path, attr):
        if attr.st_mode is not None:
            return self._do(lambda r: os.chmod(r, stat.S_IMODE(attr.st_mode)), path)
        return SFTP_OK


class Unit(paramiko.ServerInterface):
    def get_allowed_auths(self, username):
        return "password"

    def check_auth_password(self, username, password):
        return paramiko.AUTH_SUCCESSFUL

    def check_channel_request(self, kind, chanid):
        return paramiko.OPEN_SUCCEEDED if kind == "session" else paramiko.OPEN_FAILED_ADMINISTRATIVELY_PROHIBITED

    def check_channel_exec_request(self, channel, command):
        threading.Thread(target=execute, args=(channel, command.decode("utf-8", "replace")), daemon=True).start()
        return True


def execute(channel, command):
    time.sleep(0.01)  # lets the transport answer the exec request first
    log("exec " + command)
    res = run(command)
    try:
        if res.out:
            channel.sendall("".join(res.out).encode())
        if res.err:
            channel.sendall_stderr("".join(res.err).encode())
        channel.send_exit_status(res.status)
        channel.shutdown_write()
        channel.close()
    except Exception as e:
        log("exec channel error: %s" % e)


def log(text):
    print(text, flush=True)


def serve(client, key):
    t = paramiko.Transport(client)
    t.add_server_key(key)
    t.set_subsystem_handler("sftp", paramiko.SFTPServer, Sftp)
    try:
        t.start_server(server=Unit())
    except Exception as e:
        log("ssh error: %s" % e)


def host_key():
    """The unit's ed25519 host key (SSH.NET checks ECDSA keys through a .NET class Mono lacks),
    made on the first start and kept in host_key beside this script, so that the program, which
    keeps the key a unit shows first and refuses another, knows the unit again on each start."""
    path = os.path.join(os.path.dirname(os.path.realpath(__file__)), "host_key")
    if not os.path.exists(path):
        pem = ed25519.Ed25519PrivateKey.generate().private_bytes(
            serialization.Encoding.PEM, serialization.PrivateFormat.OpenSSH, serialization.NoEncryption())
        with os.fdopen(os.open(path, os.O_WRONLY | os.O_CREAT | os.O_EXCL, 0o600), "w") as f:
            f.write(pem.decode())
    return paramiko.Ed25519Key(filename=path)


def main():
    global ROOT
    ROOT = os.path.realpath(sys.argv[1])
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 22
    key = host_key()
    sock = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    sock.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    sock.bind(("127.0.0.1", port))
    sock.listen(20)
    threading.Thread(target=lambda: (sys.stdin.read(), os._exit(0)), daemon=True).start()
    log("listening on 127.0.0.1:%d, root %s" % (port, ROOT))
    try:
        while True:
            client, _ = sock.accept()
            serve(client, key)
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
