/* Stand-in for the Windows netapi32.dll: NetServerEnum, NetServerGetInfo (level 101),
   DsEnumerateDomainTrustsW and NetApiBufferFree, answering for this machine and its domain. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <netdb.h>
#include <sys/utsname.h>

typedef uint16_t wchar16;
typedef struct { uint32_t platform_id; wchar16 *name; uint32_t version_major, version_minor, type; wchar16 *comment; } SERVER_INFO_101;
typedef struct { wchar16 *netbios_name, *dns_name; uint32_t flags, parent_index, trust_type, trust_attributes; void *sid; uint8_t guid[16]; } DS_DOMAIN_TRUSTSW;

#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_LEVEL 124
#define ERROR_BAD_NETPATH 53
#define ERROR_INVALID_FLAGS 1004
#define ERROR_NO_SUCH_DOMAIN 1355
#define ERROR_NO_BROWSER_SERVERS_FOUND 6118
#define SV_TYPE_MACHINE (0x1 | 0x2 | 0x4 | 0x1000) /* workstation, server, SQL Server, NT */
#define DS_DOMAIN_VALID_FLAGS 0x3F
#define DS_DOMAIN_THIS (0x1 | 0x4 | 0x8) /* in forest, tree root, primary */

static int lower(int c) { return c >= 'A' && c <= 'Z' ? c + 32 : c; }

/* Compares a UTF-16 name with an ASCII one, ignoring case. */
static int wequal(const wchar16 *w, const char *a)
{
	size_t i;
	for (i = 0; w[i] && a[i]; i++)
		if (w[i] > 127 || lower(w[i]) != lower((unsigned char)a[i])) return 0;
	return w[i] == 0 && a[i] == 0;
}

static wchar16 *wcopy(wchar16 *dst, const char *src)
{
	while (*src) *dst++ = (unsigned char)*src++;
	*dst++ = 0;
	return dst;
}

/* The machine's DNS domain: getdomainname, else the part of the FQDN after its first dot. */
static int this_domain(char *buf, size_t size)
{
	char host[256];
	struct hostent *he;
	char *dot;
	if (getdomainname(buf, size) == 0 && buf[0] && strcmp(buf, "(none)") != 0) return 1;
	if (gethostname(host, sizeof host) != 0) return 0;
	he = gethostbyname(host);
	dot = strchr(he ? he->h_name : host, '.');
	if (!dot || !dot[1]) return 0;
	strncpy(buf, dot + 1, size - 1);
	buf[size - 1] = 0;
	return 1;
}

/* The NetBIOS form of a domain: its first label, upper-cased. */
static void netbios_name(const char *dns, char *buf, size_t size)
{
	size_t i;
	for (i = 0; dns[i] && dns[i] != '.' && i < size - 1; i++) buf[i] = dns[i] >= 'a' && dns[i] <= 'z' ? dns[i] - 32 : dns[i];
	buf[i] = 0;
}

static int is_this_domain(const wchar16 *domain)
{
	char dns[256], nb[256];
	if (!domain || !domain[0]) return 1;
	if (!this_domain(dns, sizeof dns)) return 0;
	netbios_name(dns, nb, sizeof nb);
	return wequal(domain, dns) || wequal(domain, nb);
}

/* One SERVER_INFO_101 for this machine, with its strings in the same block. */
static SERVER_INFO_101 *this_server(void)
{
	char host[256], comment[600];
	struct utsname u;
	SERVER_INFO_101 *info;
	char *end;
	if (gethostname(host, sizeof host) != 0 || uname(&u) != 0) return NULL;
	host[sizeof host - 1] = 0;
	strcpy(comment, u.sysname);
	strcat(comment, " ");
	strncat(comment, u.release, sizeof comment - strlen(comment) - 1);
	info = calloc(1, sizeof *info + (strlen(host) + strlen(comment) + 2) * sizeof(wchar16));
	if (!info) return NULL;
	info->platform_id = 500;
	info->version_major = (uint32_t)strtoul(u.release, &end, 10);
	info->version_minor = *end == '.' ? (uint32_t)strtoul(end + 1, NULL, 10) : 0;
	info->type = SV_TYPE_MACHINE;
	info->name = (wchar16 *)(info + 1);
	info->comment = wcopy(info->name, host);
	wcopy(info->comment, comment);
	return info;
}

uint32_t NetServerEnum(const wchar16 *servername, uint32_t level, void **bufptr, uint32_t prefmaxlen,
	uint32_t *entriesread, uint32_t *totalentries, uint32_t servertype, const wchar16 *domain, uint32_t *resume)
{
	SERVER_INFO_101 *info;
	*bufptr = NULL;
	*entriesread = *totalentries = 0;
	if (level != 101) return ERROR_INVALID_LEVEL;
	if (!is_this_domain(domain)) return ERROR_NO_BROWSER_SERVERS_FOUND;
	if (!(servertype & SV_TYPE_MACHINE)) return 0;
	if (!(info = this_server())) return ERROR_NOT_ENOUGH_MEMORY;
	*bufptr = info;
	*entriesread = *totalentries = 1;
	return 0;
}

uint32_t NetServerGetInfo(const wchar16 *servername, uint32_t level, void **bufptr)
{
	char host[256];
	SERVER_INFO_101 *info;
	*bufptr = NULL;
	if (level != 101) return ERROR_INVALID_LEVEL;
	if (servername) while (*servername == '\\') servername++;
	if (gethostname(host, sizeof host) != 0) return ERROR_BAD_NETPATH;
	if (servername && servername[0] && !wequal(servername, host)) return ERROR_BAD_NETPATH;
	if (!(info = this_server())) return ERROR_NOT_ENOUGH_MEMORY;
	*bufptr = info;
	return 0;
}

uint32_t DsEnumerateDomainTrustsW(const wchar16 *servername, uint32_t flags, DS_DOMAIN_TRUSTSW **domains, uint32_t *count)
{
	char dns[256], nb[256];
	DS_DOMAIN_TRUSTSW *d;
	*domains = NULL;
	*count = 0;
	if (!flags || (flags & ~DS_DOMAIN_VALID_FLAGS)) return ERROR_INVALID_FLAGS;
	if (!this_domain(dns, sizeof dns)) return ERROR_NO_SUCH_DOMAIN;
	netbios_name(dns, nb, sizeof nb);
	d = calloc(1, sizeof *d + (strlen(dns) + strlen(nb) + 2) * sizeof(wchar16));
	if (!d) return ERROR_NOT_ENOUGH_MEMORY;
	d->netbios_name = (wchar16 *)(d + 1);
	d->dns_name = wcopy(d->netbios_name, nb);
	wcopy(d->dns_name, dns);
	d->flags = DS_DOMAIN_THIS;
	*domains = d;
	*count = (flags & DS_DOMAIN_THIS) ? 1 : 0;
	return 0;
}

uint32_t NetApiBufferFree(void *buffer)
{
	free(buffer);
	return 0;
}
