/* Stand-in for DeviceEventWin32.dll, the native device notification DLL.
 * RegisterWindow() marks device notifications registered (on Windows it opens the
 * notification window). Once registered, getDeviceName() takes the first line
 * "<inserted> <device name>" of the device-events file (the path in the environment
 * variable CYREZO_DEVICE_EVENTS, else device-events.txt in the current folder),
 * removes that line from the file, and hands back the name as an ANSI BSTR (4-byte
 * length before the characters, allocated with malloc) and the flag: 0 removed,
 * 1 inserted, 2 found but not installed. With no line it leaves both untouched. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

static volatile int registered = 0;

void RegisterWindow(void)
{
	registered = 1;
}

static char *ansiBstr(const char *text, size_t length)
{
	char *block = malloc(sizeof(uint32_t) + length + 2);
	uint32_t size = (uint32_t)length;
	memcpy(block, &size, sizeof(size));
	memcpy(block + sizeof(size), text, length);
	block[sizeof(size) + length] = 0;
	block[sizeof(size) + length + 1] = 0;
	return block + sizeof(size);
}

void getDeviceName(char **deviceName, int *inserted)
{
	const char *path = getenv("CYREZO_DEVICE_EVENTS");
	FILE *file;
	char *text, *line, *end, *name;
	long length;

	if (!registered)
		return;
	if (path == NULL || *path == 0)
		path = "device-events.txt";
	file = fopen(path, "rb");
	if (file == NULL)
		return;
	fseek(file, 0, SEEK_END);
	length = ftell(file);
	fseek(file, 0, SEEK_SET);
	text = malloc(length + 1);
	length = (long)fread(text, 1, length, file);
	text[length] = 0;
	fclose(file);

	for (line = text; *line == '\n' || *line == '\r'; line++)
		;
	if (*line != 0) {
		end = line + strcspn(line, "\r\n");
		*inserted = (int)strtol(line, &name, 10);
		if (*name == ' ')
			name++;
		*deviceName = ansiBstr(name, end > name ? (size_t)(end - name) : 0);
		file = fopen(path, "wb");
		if (file != NULL) {
			fputs(end + strspn(end, "\r\n"), file);
			fclose(file);
		}
	}
	free(text);
}
