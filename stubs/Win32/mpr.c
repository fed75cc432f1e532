/* Stand-in for the Windows mpr.dll: WNetAddConnection3W records a connection to a share's
   remote name, WNetCancelConnectionW removes it (ERROR_NOT_CONNECTED when there is none). */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;
typedef struct { int32_t scope, type, display_type, usage; wchar16 *local_name, *remote_name, *comment, *provider; } NETRESOURCEW;
typedef struct connection { struct connection *next; wchar16 name[]; } connection;

#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_BAD_NET_NAME 67
#define ERROR_NOT_CONNECTED 2250

static connection *connections;

static int lower(int c) { return c >= 'A' && c <= 'Z' ? c + 32 : c; }

static int wequal(const wchar16 *a, const wchar16 *b)
{
	while (*a && lower(*a) == lower(*b)) a++, b++;
	return lower(*a) == lower(*b);
}

/* A remote name is a UNC path: \\server\share. */
static int is_unc(const wchar16 *s)
{
	const wchar16 *p;
	if (!s || s[0] != '\\' || s[1] != '\\' || !s[2] || s[2] == '\\') return 0;
	for (p = s + 2; *p && *p != '\\'; p++);
	return *p == '\\' && p[1];
}

uint32_t WNetAddConnection3W(void *owner, NETRESOURCEW *res, const wchar16 *password, const wchar16 *user, uint32_t flags)
{
	size_t n = 0;
	connection *c;
	if (!res || !is_unc(res->remote_name)) return ERROR_BAD_NET_NAME;
	for (c = connections; c; c = c->next)
		if (wequal(c->name, res->remote_name)) return 0;
	while (res->remote_name[n]) n++;
	if (!(c = malloc(sizeof *c + (n + 1) * sizeof(wchar16)))) return ERROR_NOT_ENOUGH_MEMORY;
	memcpy(c->name, res->remote_name, (n + 1) * sizeof(wchar16));
	c->next = connections;
	connections = c;
	return 0;
}

/* Called as the module declares it: name, flags, force. */
uint32_t WNetCancelConnectionW(const wchar16 *name, uint32_t flags, int32_t force)
{
	connection **p, *c;
	if (!name) return ERROR_NOT_CONNECTED;
	for (p = &connections; (c = *p); p = &c->next)
		if (wequal(c->name, name)) {
			*p = c->next;
			free(c);
			return 0;
		}
	return ERROR_NOT_CONNECTED;
}
