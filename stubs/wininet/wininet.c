/* Stands in for wininet.dll's InternetGetConnectedState: answers from this machine's network interfaces. */
#include <stddef.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <netinet/in.h>
#include <sys/socket.h>

#define INTERNET_CONNECTION_LAN 0x02

/*
 * TRUE (flags INTERNET_CONNECTION_LAN) when an interface other than loopback is up and running
 * with an IPv4 address or an IPv6 address that is not link-local; otherwise FALSE, flags 0.
 */
int InternetGetConnectedState(int *lpdwFlags, int dwReserved)
{
    struct ifaddrs *interfaces, *i;
    int connected = 0;

    (void)dwReserved;
    if (getifaddrs(&interfaces) == 0)
    {
        for (i = interfaces; i != NULL && !connected; i = i->ifa_next)
        {
            if (i->ifa_addr == NULL || (i->ifa_flags & IFF_LOOPBACK)
                || !(i->ifa_flags & IFF_UP) || !(i->ifa_flags & IFF_RUNNING))
            {
                continue;
            }
            if (i->ifa_addr->sa_family == AF_INET)
            {
                connected = 1;
            }
            else if (i->ifa_addr->sa_family == AF_INET6
                     && !IN6_IS_ADDR_LINKLOCAL(&((struct sockaddr_in6 *)i->ifa_addr)->sin6_addr))
            {
                connected = 1;
            }
        }
        freeifaddrs(interfaces);
    }
    if (lpdwFlags != NULL)
    {
        *lpdwFlags = connected ? INTERNET_CONNECTION_LAN : 0;
    }
    return connected;
}
