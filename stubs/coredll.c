/* Stand-in for the device's coredll (Windows CE kernel and power services): only the entry
 * points the Navigator calls. The machine counts as a device that is always on; the platform
 * asked for through SystemParametersInfo is the machine's OS name, or the one the environment
 * variable DEVICE_PLATFORM names. LocalAlloc and LocalFree (#33, #36 on the device) are mapped
 * by name in Navigator.exe.config. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/utsname.h>

#define LMEM_ZEROINIT 0x0040
#define POWER_STATE_ON 0x10000
#define SPI_GETOEMINFO 257
#define SPI_GETPLATFORMTYPE 258

void *LocalAlloc(int flags, int size)
{
	return (flags & LMEM_ZEROINIT) ? calloc(1, size) : malloc(size);
}

void *LocalFree(void *mem)
{
	free(mem);
	return NULL;
}

/* Writes the state name as UTF-16, as the device does. */
int GetSystemPowerState(uint16_t *buf, int length, uint32_t *flags)
{
	const char *name = "on";
	int n = 0;
	for (; name[n] && (n + 1) * 2 < length; n++) buf[n] = (uint16_t)name[n];
	if (length >= 2) buf[n] = 0;
	*flags = POWER_STATE_ON;
	return 0;
}

int SetSystemPowerState(const char *state, int stateFlags, int options)
{
	return 0;
}

int SystemParametersInfo(int action, int param, uint16_t *buf, int winIni)
{
	struct utsname info;
	const char *name = getenv("DEVICE_PLATFORM");
	int n = 0;
	if (action != SPI_GETOEMINFO && action != SPI_GETPLATFORMTYPE) return 0;
	if (name == NULL)
	{
		if (uname(&info) != 0) return 0;
		name = info.sysname;
	}
	for (; name[n] && (n + 1) * 2 < param; n++) buf[n] = (uint16_t)(unsigned char)name[n];
	buf[n] = 0;
	return 1;
}
