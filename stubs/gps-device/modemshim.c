/* Part of the stand-in for the Bluetooth GPS receiver (see start.sh): preloaded into the viewer
 * (LD_PRELOAD), it answers the modem-line ioctls with success where a pty refuses them. Mono's
 * SerialPort.Open always sets DTR and RTS, which a pty refuses with ENOTTY, so without this the
 * port never opens. Every other call goes to the C library unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...) = 0;
    va_list args;
    void *argument;
    int result;

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    va_start(args, request);
    argument = va_arg(args, void *);
    va_end(args);

    result = real_ioctl(fd, request, argument);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        /* no modem lines: report them all low */
        if (request == TIOCMGET)
            *(int *)argument = 0;
        errno = 0;
        return 0;
    }
    return result;
}
