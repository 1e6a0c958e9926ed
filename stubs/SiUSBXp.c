/*
 * Stand-in for Silicon Labs' USBXpress driver library (SiUSBXp64.dll), which with a USB
 * scale cannot be had here. Built as libSiUSBXp64.so, it has only the calls that
 * SLUSBXpress64DLL makes. It stands for one attached scale when SIUSBXP_INPUT names a file,
 * and for no device otherwise: the bytes appended to that file are what the scale sends.
 * Each byte is handed over once; a file that shrinks is read again from its start.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define SI_SUCCESS 0x00
#define SI_INVALID_HANDLE 0x01
#define SI_READ_ERROR 0x02
#define SI_DEVICE_NOT_FOUND 0xFF

static char input_path[4096];
static long input_offset;
/* A handle is pointer-sized, as the driver's HANDLE is; the one device's is this address. */
static char device;
#define DEVICE_HANDLE ((void *)&device)

/* The input file, or NULL when no scale is attached; a new file starts from its beginning. */
static const char *input_file(void)
{
	const char *path = getenv("SIUSBXP_INPUT");
	if (path == NULL || *path == '\0')
		return NULL;
	if (strcmp(path, input_path) != 0) {
		snprintf(input_path, sizeof input_path, "%s", path);
		input_offset = 0;
	}
	return input_path;
}

static long bytes_waiting(void)
{
	struct stat st;
	const char *path = input_file();
	if (path == NULL || stat(path, &st) != 0)
		return 0;
	if (st.st_size < input_offset)
		input_offset = 0;
	return st.st_size - input_offset;
}

int SI_GetNumDevices(int *numDevices)
{
	*numDevices = input_file() != NULL ? 1 : 0;
	return *numDevices > 0 ? SI_SUCCESS : SI_DEVICE_NOT_FOUND;
}

int SI_Open(int deviceNum, void **handle)
{
	if (input_file() == NULL || deviceNum != 0)
		return SI_DEVICE_NOT_FOUND;
	*handle = DEVICE_HANDLE;
	return SI_SUCCESS;
}

int SI_Close(void *handle)
{
	return handle == DEVICE_HANDLE ? SI_SUCCESS : SI_INVALID_HANDLE;
}

int SI_SetTimeouts(int readTimeout, int writeTimeout)
{
	return SI_SUCCESS;
}

int SI_SetBaudRate(void *handle, int baudRate)
{
	return handle == DEVICE_HANDLE ? SI_SUCCESS : SI_INVALID_HANDLE;
}

int SI_CheckRXQueue(void *handle, unsigned int *bytesInQueue, unsigned int *queueStatus)
{
	if (handle != DEVICE_HANDLE)
		return SI_INVALID_HANDLE;
	*bytesInQueue = (unsigned int)bytes_waiting();
	*queueStatus = *bytesInQueue > 0 ? 0x02 : 0x00; /* SI_RX_READY or SI_RX_EMPTY */
	return SI_SUCCESS;
}

int SI_Read(void *handle, unsigned char *buffer, int bytesToRead, int *bytesReturned, int overlapped)
{
	FILE *f;
	*bytesReturned = 0;
	if (handle != DEVICE_HANDLE)
		return SI_INVALID_HANDLE;
	if (bytes_waiting() == 0)
		return SI_SUCCESS;
	f = fopen(input_path, "rb");
	if (f == NULL || fseek(f, input_offset, SEEK_SET) != 0) {
		if (f != NULL)
			fclose(f);
		return SI_READ_ERROR;
	}
	*bytesReturned = (int)fread(buffer, 1, (size_t)bytesToRead, f);
	fclose(f);
	input_offset += *bytesReturned;
	return SI_SUCCESS;
}
