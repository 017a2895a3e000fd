/*
 * Stand-in for a serial port's modem lines (DTR, RTS, ...), loaded with LD_PRELOAD.
 * A pty from stubs/device.sh has no modem lines and refuses their ioctls with ENOTTY, so Mono's
 * SerialPort.Open fails on it. Where the real call failed that way, the four modem-line requests
 * answer success here, and TIOCMGET reports no line set. Every other call goes through unchanged.
 * Build: gcc -shared -fPIC -o stubs/modemlines.so stubs/modemlines.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int result;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...)) dlsym(RTLD_NEXT, "ioctl");

	result = real_ioctl(fd, request, arg);
	if (result == -1 && errno == ENOTTY &&
	    (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
	{
		if (request == TIOCMGET)
			*(int *) arg = 0;
		return 0;
	}
	return result;
}
