/*
 * Stand-in for iphlpapi.dll: the two IP Helper functions that give the hosted network's virtual
 * adapter (see adapter.h) an IPv4 address. Mono loads it as libiphlpapi.so for "iphlpapi.dll".
 * The addresses live in memory for the life of the process.
 */
#include <stdint.h>
#include <pthread.h>
#include "adapter.h"

typedef uint32_t DWORD;

#define ERROR_SUCCESS 0
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_PARAMETER 87
#define ERROR_OBJECT_ALREADY_EXISTS 5010
#define MAX_ADDRESSES 16

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct { DWORD address, mask; } addresses[MAX_ADDRESSES];
static int address_count;

/* AdapterName is UTF-16, as the Unicode entry point on Windows takes it. */
DWORD GetAdapterIndex(const uint16_t *AdapterName, DWORD *IfIndex)
{
    const char *expected = VIRTUAL_ADAPTER_NAME;
    int i;
    if (AdapterName == NULL || IfIndex == NULL)
        return ERROR_INVALID_PARAMETER;
    for (i = 0; expected[i] != 0; i++)
    {
        uint16_t c = AdapterName[i], e = (uint16_t)expected[i];
        if (c >= 'a' && c <= 'z')
            c -= 'a' - 'A';
        if (c != e)
            return ERROR_INVALID_PARAMETER;
    }
    if (AdapterName[i] != 0)
        return ERROR_INVALID_PARAMETER;
    *IfIndex = VIRTUAL_ADAPTER_INDEX;
    return ERROR_SUCCESS;
}

/* Address and IpMask are in network byte order. NTEContext is the address's slot. */
DWORD AddIPAddress(DWORD Address, DWORD IpMask, DWORD IfIndex, DWORD *NTEContext, DWORD *NTEInstance)
{
    DWORD result = ERROR_SUCCESS;
    int i;
    if (IfIndex != VIRTUAL_ADAPTER_INDEX || NTEContext == NULL || NTEInstance == NULL)
        return ERROR_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    for (i = 0; i < address_count; i++)
        if (addresses[i].address == Address)
            result = ERROR_OBJECT_ALREADY_EXISTS;
    if (result == ERROR_SUCCESS && address_count == MAX_ADDRESSES)
        result = ERROR_NOT_ENOUGH_MEMORY;
    if (result == ERROR_SUCCESS)
    {
        addresses[address_count].address = Address;
        addresses[address_count].mask = IpMask;
        *NTEContext = (DWORD)address_count++;
        *NTEInstance = 1;
    }
    pthread_mutex_unlock(&lock);
    return result;
}
