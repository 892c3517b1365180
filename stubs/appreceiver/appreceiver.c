/*
 * Stand-in for the maker's AppReceiver library (AppReceiver.dll), which the launcher's VPN step
 * asks for the network location of a store and for a connectivity check that may start a VPN;
 * mapped for Mono by <dllmap> in DazzleLauncher.dll.config.
 *
 * GetNetworkLocationForStore resolves the host of the store URL it is given: a loopback or private
 * (10/8, 172.16/12, 192.168/16) address is NetworkLocationLAN, any other address
 * NetworkLocationOutside; a URL or host that can't be resolved gives false. No VPN is here:
 * ConnectivityCheck starts none and returns AR_STATUS_SUCCESS, so this machine's connection is used
 * as it is. The values are those of the enums in DazzleLauncher/src/LaunchResult.cs.
 */
#include <netdb.h>
#include <netinet/in.h>
#include <stdint.h>
#include <string.h>
#include <sys/socket.h>

#define NETWORK_LOCATION_LAN 2u
#define NETWORK_LOCATION_OUTSIDE 4u
#define AR_STATUS_SUCCESS 0
#define MAXHOST 256

/* The host of a URL (scheme://[user@]host[:port]/...) or of a bare host name, in ASCII. */
static int url_host(const uint16_t *url, char *host)
{
    char text[1024];
    const char *start, *end, *at;
    size_t n = 0;
    while (url[n] && n + 1 < sizeof text) {
        text[n] = url[n] < 0x80 ? (char)url[n] : '?';
        n++;
    }
    text[n] = 0;
    start = strstr(text, "://");
    start = start ? start + 3 : text;
    end = start + strcspn(start, "/?#");
    for (at = start; at < end; at++)
        if (*at == '@') start = at + 1;
    if (*start == '[') {
        start++;
        end = strchr(start, ']');
        if (!end) return 0;
    } else {
        const char *colon = memchr(start, ':', (size_t)(end - start));
        if (colon) end = colon;
    }
    n = (size_t)(end - start);
    if (n == 0 || n >= MAXHOST) return 0;
    memcpy(host, start, n);
    host[n] = 0;
    return 1;
}

static int is_lan(const struct sockaddr *addr)
{
    if (addr->sa_family == AF_INET) {
        uint32_t a = ntohl(((const struct sockaddr_in *)addr)->sin_addr.s_addr);
        return (a >> 24) == 127 || (a >> 24) == 10 || (a >> 20) == 0xAC1 || (a >> 16) == 0xC0A8;
    }
    return IN6_IS_ADDR_LOOPBACK(&((const struct sockaddr_in6 *)addr)->sin6_addr);
}

int GetNetworkLocationForStore(const uint16_t *storeUrl, uint32_t *location)
{
    char host[MAXHOST];
    struct addrinfo hints, *found;
    if (!storeUrl || !location || !url_host(storeUrl, host)) return 0;
    memset(&hints, 0, sizeof hints);
    hints.ai_family = AF_UNSPEC;
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(host, NULL, &hints, &found) != 0) return 0;
    *location = is_lan(found->ai_addr) ? NETWORK_LOCATION_LAN : NETWORK_LOCATION_OUTSIDE;
    freeaddrinfo(found);
    return 1;
}

int ConnectivityCheck(int startVpn)
{
    (void)startVpn;
    return AR_STATUS_SUCCESS;
}
