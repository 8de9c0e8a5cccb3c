/*
 * Stand-in for the modem lines of a real serial port, preloaded (LD_PRELOAD) into the tool's and
 * the tests' process so that they can talk to the cash register stand-in over a pseudo-terminal.
 * Mono's SerialPort sets DTR and RTS through TIOCMGET/TIOCMSET, which a pty refuses with ENOTTY.
 * On a pty those requests are answered as by a line with no modem signals: TIOCMGET gives 0 and
 * the setters succeed. Every other request, and every other device, goes to the real ioctl.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

/* Unix98 pty slaves have the major numbers 136 to 143. */
static int is_pty(int fd)
{
    struct stat st;
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);

    if (real_ioctl == NULL) {
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    }
    int result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && is_pty(fd)
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET) {
            *(int *)arg = 0;
        }
        return 0;
    }
    return result;
}
