/* Stand-in, not the product: part of the virtual serial cable (see cable.py). Loaded with
 * LD_PRELOAD into Mono, it answers the modem-line ioctls that Mono's SerialPort makes and that a
 * pseudo-terminal refuses ("Inappropriate ioctl for device"): on a pty, TIOCMGET reports DSR, CTS
 * and CD up and the lines set with TIOCMSET/TIOCMBIS/TIOCMBIC are kept. Any other call, or any
 * call on another device, goes to the real ioctl. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

static int lines = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;

static int is_pty(int fd)
{
    struct stat st;
    /* Unix98 pty slaves have majors 136 to 143. */
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    if ((request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC) && is_pty(fd)) {
        int *value = (int *)arg;
        if (request == TIOCMGET)
            *value = lines;
        else if (request == TIOCMSET)
            lines = *value | TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
        else if (request == TIOCMBIS)
            lines |= *value;
        else
            lines &= ~*value;
        return 0;
    }
    return real_ioctl(fd, request, arg);
}
