/* Stand-in for a real serial port's modem-control lines: LD_PRELOAD shim so Mono's SerialPort works on a socat pty. */
/*
 * Mono's SerialPort.Open sets RTS/DTR through TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC.
 * A pty has no modem lines and refuses these with ENOTTY (or EINVAL). When the real
 * call fails that way on a pty, pretend it worked: keep the line bits per process,
 * TIOCMGET returns them (DSR, CTS and CD on by default, as a cabled device would).
 *
 * Build: gcc -shared -fPIC -o libptyioctl.so ptyioctl.c -ldl
 * Use:   LD_PRELOAD=/path/libptyioctl.so mono Program.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>

static int (*real_ioctl)(int, unsigned long, ...);
static int lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

static int is_pty(int fd)
{
    struct stat st;
    char *name;
    if (fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode))
        return 0;
    /* Unix98 pty slaves have major 136..143; the master is /dev/ptmx (5,2). */
    if (major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143)
        return 1;
    name = ptsname(fd);
    return name != NULL;
}

int ioctl(int fd, unsigned long req, ...)
{
    va_list ap;
    void *arg;
    int rc, err;

    va_start(ap, req);
    arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    rc = real_ioctl(fd, req, arg);
    if (rc != -1)
        return rc;
    err = errno;
    if ((err != ENOTTY && err != EINVAL) || !is_pty(fd))
        return rc;

    switch (req) {
    case TIOCMGET:
        if (arg == NULL) break;
        *(int *)arg = lines;
        return 0;
    case TIOCMSET:
        if (arg == NULL) break;
        lines = *(int *)arg;
        return 0;
    case TIOCMBIS:
        if (arg == NULL) break;
        lines |= *(int *)arg;
        return 0;
    case TIOCMBIC:
        if (arg == NULL) break;
        lines &= ~*(int *)arg;
        return 0;
    }
    errno = err;
    return rc;
}
