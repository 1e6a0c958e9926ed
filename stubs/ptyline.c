/*
 * Stand-in for the modem control lines of a serial port, loaded with LD_PRELOAD. A pseudo
 * terminal (such as one that socat makes for a serial scale) has no RTS/DTR lines, so
 * Mono's SerialPort.Open fails there with "Inappropriate ioctl for device". Where the real
 * ioctl fails with ENOTTY, TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC are answered from a line state
 * kept here; every other call is passed on unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

static int modem_lines;

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int result;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (real_ioctl == NULL)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, arg);
	if (result == -1 && errno == ENOTTY && arg != NULL) {
		switch (request) {
		case TIOCMGET:
			*(int *)arg = modem_lines;
			return 0;
		case TIOCMSET:
			modem_lines = *(int *)arg;
			return 0;
		case TIOCMBIS:
			modem_lines |= *(int *)arg;
			return 0;
		case TIOCMBIC:
			modem_lines &= ~*(int *)arg;
			return 0;
		}
	}
	return result;
}
