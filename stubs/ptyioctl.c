/* Stands in for the modem-control lines of a real serial port (Windows COM port / USB serial
 * adapter): an LD_PRELOAD library whose ioctl() passes every call to the real one and turns only
 * the ENOTTY that a pseudo-terminal gives for TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC into success
 * (TIOCMGET reports no lines set), so Mono's System.IO.Ports.SerialPort can open a pty. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real) real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, request, arg);
    if (r < 0 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg) *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return r;
}
