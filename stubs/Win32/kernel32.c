/* Stand-in for the Windows kernel32.dll: FormatMessageW with FORMAT_MESSAGE_FROM_SYSTEM, writing
   the system text of the error codes the netapi32 and mpr stand-ins return. */
#include <stdint.h>
#include <stddef.h>

typedef uint16_t wchar16;

#define FORMAT_MESSAGE_FROM_SYSTEM 0x1000

static const struct { uint32_t code; const char *text; } messages[] = {
	{ 8, "Not enough memory resources are available to process this command." },
	{ 53, "The network path was not found." },
	{ 67, "The network name cannot be found." },
	{ 124, "The system call level is not correct." },
	{ 1004, "Invalid flags." },
	{ 1355, "The specified domain either does not exist or could not be contacted." },
	{ 2250, "This network connection does not exist." },
	{ 6118, "The list of servers for this workgroup is not currently available" },
};

/* Returns the characters written without the terminator; 0 when the code is unknown or the
   buffer (nSize characters) is too small. */
uint32_t FormatMessageW(uint32_t flags, const void *source, uint32_t id, uint32_t language,
	wchar16 *buffer, uint32_t size, void *arguments)
{
	size_t i, n;
	const char *text = NULL;
	if (!(flags & FORMAT_MESSAGE_FROM_SYSTEM) || !buffer) return 0;
	for (i = 0; i < sizeof messages / sizeof messages[0]; i++)
		if (messages[i].code == id) text = messages[i].text;
	if (!text) return 0;
	for (n = 0; text[n]; n++);
	if (n + 3 > size) return 0;
	for (i = 0; i < n; i++) buffer[i] = (unsigned char)text[i];
	buffer[n] = '\r';
	buffer[n + 1] = '\n';
	buffer[n + 2] = 0;
	return (uint32_t)(n + 2);
}
