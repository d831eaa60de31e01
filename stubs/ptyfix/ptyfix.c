/*
 * ptyfix: a stand-in for the modem lines of a serial port, for running the program under Mono
 * against a pseudo-terminal (for example one made by `socat pty,raw,echo=0,link=COM5 -`).
 * A pty has no modem lines, so the kernel refuses TIOCMGET and its kin, and Mono's
 * SerialPort.Open fails. Loaded with LD_PRELOAD, this library passes every ioctl on; only when
 * the kernel refuses a modem-line request on a terminal does it answer it itself, keeping the
 * lines that were set (DTR, RTS...) per file descriptor and reporting CTS, DSR and CD as on,
 * as a connected device would.
 * Build: gcc -shared -fPIC -o stubs/ptyfix/libptyfix.so stubs/ptyfix/ptyfix.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

#define MAX_FD 4096

static int modemLines[MAX_FD];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*realIoctl)(int, unsigned long, ...) = 0;
    va_list args;
    void *argp;
    int result, *lines;

    va_start(args, request);
    argp = va_arg(args, void *);
    va_end(args);
    if (!realIoctl)
        realIoctl = (int (*)(int, unsigned long, ...)) dlsym(RTLD_NEXT, "ioctl");
    result = realIoctl(fd, request, argp);
    if (result != -1 || (errno != ENOTTY && errno != EINVAL) || fd < 0 || fd >= MAX_FD || !isatty(fd))
        return result;

    lines = (int *) argp;
    switch (request)
    {
    case TIOCMGET:
        *lines = modemLines[fd] | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
        return 0;
    case TIOCMSET:
        modemLines[fd] = *lines & (TIOCM_DTR | TIOCM_RTS);
        return 0;
    case TIOCMBIS:
        modemLines[fd] |= *lines & (TIOCM_DTR | TIOCM_RTS);
        return 0;
    case TIOCMBIC:
        modemLines[fd] &= ~*lines;
        return 0;
    }
    errno = ENOTTY;
    return -1;
}
