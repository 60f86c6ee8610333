/*
 * Stand-in for wlanapi.dll and the Wi-Fi adapter behind it: the hosted-network functions that
 * Norvomex.Foundation.Native.NativeMethods imports, for Linux, where there is no WLAN service.
 * Mono loads it as libwlanapi.so for "wlanapi.dll". One adapter that supports the hosted network;
 * its settings (SSID, passphrase, allowed) and state (started/stopped) live in memory for the
 * life of the process. No station ever joins, so no peer notification is sent.
 * Windows types: DWORD/ULONG/BOOL are 32 bits, HANDLE/PVOID pointers.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <pthread.h>
#include "adapter.h"

typedef uint32_t DWORD;
typedef int32_t BOOL;

#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_SUPPORTED 50
#define ERROR_BAD_CONFIGURATION 1610
#define ERROR_INVALID_STATE 5023

enum { opcode_connection_settings, opcode_security_settings, opcode_station_profile, opcode_enable };
enum { state_unavailable, state_idle, state_active };
enum { reason_success = 0, reason_unspecified = 1, reason_bad_parameters = 2, reason_read_only = 6 };
enum { value_query_only = 0, value_set_by_user = 2 };
#define DOT11_AUTH_ALGO_RSNA_PSK 7
#define DOT11_CIPHER_ALGO_CCMP 4
#define DOT11_PHY_TYPE_HT 7

typedef struct { DWORD uSSIDLength; unsigned char ucSSID[32]; } DOT11_SSID;
typedef struct { DOT11_SSID hostedNetworkSSID; DWORD dwMaxNumberOfPeers; } CONNECTION_SETTINGS;
typedef struct { DWORD dot11AuthAlgo; DWORD dot11CipherAlgo; } SECURITY_SETTINGS;
typedef struct { unsigned char PeerMacAddress[6]; DWORD PeerAuthState; } PEER_STATE;
typedef struct {
    DWORD HostedNetworkState;
    unsigned char IPDeviceID[16];
    unsigned char wlanHostedNetworkBSSID[6];
    DWORD dot11PhyType;
    DWORD ulChannelFrequency;
    DWORD dwNumberOfPeers;
    PEER_STATE PeerList[1];
} HOSTED_NETWORK_STATUS;

static const unsigned char VirtualAdapterGuid[16] = VIRTUAL_ADAPTER_GUID_BYTES;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static intptr_t last_handle;
static int configured;
static BOOL allowed = 1;
static int started;
static CONNECTION_SETTINGS connection;
static unsigned char passphrase[64]; /* with its terminating NUL */
static DWORD passphrase_length;

#define CHECK_HANDLE(h) if ((h) == NULL) return ERROR_INVALID_HANDLE
#define SET_REASON(p, r) if ((p) != NULL) *(DWORD *)(p) = (r)

static DWORD current_state(void)
{
    if (!allowed)
        return state_unavailable;
    return started ? state_active : state_idle;
}

static void *copy_out(const void *data, size_t size)
{
    void *p = malloc(size);
    if (p != NULL)
        memcpy(p, data, size);
    return p;
}

DWORD WlanOpenHandle(DWORD dwClientVersion, void *pReserved, DWORD *pdwNegotiatedVersion, void **phClientHandle)
{
    if (phClientHandle == NULL || pdwNegotiatedVersion == NULL || pReserved != NULL)
        return ERROR_INVALID_PARAMETER;
    if (dwClientVersion < 1)
        return ERROR_NOT_SUPPORTED;
    pthread_mutex_lock(&lock);
    *phClientHandle = (void *)++last_handle;
    pthread_mutex_unlock(&lock);
    *pdwNegotiatedVersion = dwClientVersion > 2 ? 2 : dwClientVersion;
    return ERROR_SUCCESS;
}

DWORD WlanCloseHandle(void *hClientHandle, void *pReserved)
{
    CHECK_HANDLE(hClientHandle);
    return ERROR_SUCCESS;
}

void WlanFreeMemory(void *pMemory)
{
    free(pMemory);
}

DWORD WlanRegisterNotification(void *hClientHandle, DWORD dwNotifSource, BOOL bIgnoreDuplicate,
    void (*funcCallback)(void *, void *), void *pCallbackContext, void *pReserved, DWORD *pdwPrevNotifSource)
{
    CHECK_HANDLE(hClientHandle);
    if (pdwPrevNotifSource != NULL)
        *pdwPrevNotifSource = 0;
    return ERROR_SUCCESS;
}

/* Like Windows, makes up an SSID and a passphrase the first time, and keeps them after. */
DWORD WlanHostedNetworkInitSettings(void *hClientHandle, DWORD *pFailReason, void *pvReserved)
{
    static const char letters[] = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";
    CHECK_HANDLE(hClientHandle);
    pthread_mutex_lock(&lock);
    if (!configured)
    {
        int i;
        srand((unsigned)time(NULL) ^ (unsigned)getpid());
        connection.hostedNetworkSSID.uSSIDLength =
            (DWORD)snprintf((char *)connection.hostedNetworkSSID.ucSSID, 32, "HostedNetwork-%04d", rand() % 10000);
        connection.dwMaxNumberOfPeers = 100;
        for (i = 0; i < 16; i++)
            passphrase[i] = (unsigned char)letters[rand() % (sizeof(letters) - 1)];
        passphrase[16] = 0;
        passphrase_length = 17;
        configured = 1;
    }
    pthread_mutex_unlock(&lock);
    SET_REASON(pFailReason, reason_success);
    return ERROR_SUCCESS;
}

DWORD WlanHostedNetworkQueryProperty(void *hClientHandle, DWORD OpCode, DWORD *pdwDataSize, void **ppvData,
    DWORD *pWlanOpcodeValueType, void *pvReserved)
{
    SECURITY_SETTINGS security = { DOT11_AUTH_ALGO_RSNA_PSK, DOT11_CIPHER_ALGO_CCMP };
    const void *data;
    DWORD size;
    DWORD type = value_set_by_user;
    CHECK_HANDLE(hClientHandle);
    if (pdwDataSize == NULL || ppvData == NULL || pWlanOpcodeValueType == NULL)
        return ERROR_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    switch (OpCode)
    {
    case opcode_connection_settings: data = &connection; size = sizeof(connection); break;
    case opcode_security_settings: data = &security; size = sizeof(security); type = value_query_only; break;
    case opcode_enable: data = &allowed; size = sizeof(allowed); break;
    default: pthread_mutex_unlock(&lock); return ERROR_INVALID_PARAMETER;
    }
    if (OpCode == opcode_connection_settings && !configured)
    {
        pthread_mutex_unlock(&lock);
        return ERROR_BAD_CONFIGURATION;
    }
    *ppvData = copy_out(data, size);
    pthread_mutex_unlock(&lock);
    if (*ppvData == NULL)
        return ERROR_NOT_ENOUGH_MEMORY;
    *pdwDataSize = size;
    *pWlanOpcodeValueType = type;
    return ERROR_SUCCESS;
}

DWORD WlanHostedNetworkSetProperty(void *hClientHandle, DWORD OpCode, DWORD dwDataSize, void *pvData,
    DWORD *pFailReason, void *pvReserved)
{
    CHECK_HANDLE(hClientHandle);
    SET_REASON(pFailReason, reason_bad_parameters);
    if (pvData == NULL)
        return ERROR_INVALID_PARAMETER;
    if (OpCode == opcode_connection_settings)
    {
        const CONNECTION_SETTINGS *settings = pvData;
        if (dwDataSize < sizeof(CONNECTION_SETTINGS) || settings->hostedNetworkSSID.uSSIDLength < 1
            || settings->hostedNetworkSSID.uSSIDLength > 32 || settings->dwMaxNumberOfPeers < 1)
            return ERROR_INVALID_PARAMETER;
        pthread_mutex_lock(&lock);
        connection = *settings;
        configured = 1;
        pthread_mutex_unlock(&lock);
    }
    else if (OpCode == opcode_enable)
    {
        if (dwDataSize < sizeof(BOOL))
            return ERROR_INVALID_PARAMETER;
        pthread_mutex_lock(&lock);
        allowed = *(BOOL *)pvData ? 1 : 0;
        if (!allowed)
            started = 0;
        pthread_mutex_unlock(&lock);
    }
    else
    {
        SET_REASON(pFailReason, reason_read_only);
        return ERROR_INVALID_PARAMETER;
    }
    SET_REASON(pFailReason, reason_success);
    return ERROR_SUCCESS;
}

DWORD WlanHostedNetworkQuerySecondaryKey(void *hClientHandle, DWORD *pdwKeyLength, unsigned char **ppucKeyData,
    BOOL *pbIsPassPhrase, BOOL *pbPersistent, DWORD *pFailReason, void *pvReserved)
{
    CHECK_HANDLE(hClientHandle);
    if (pdwKeyLength == NULL || ppucKeyData == NULL || pbIsPassPhrase == NULL || pbPersistent == NULL)
        return ERROR_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    *pdwKeyLength = passphrase_length;
    *ppucKeyData = passphrase_length ? copy_out(passphrase, passphrase_length) : NULL;
    pthread_mutex_unlock(&lock);
    *pbIsPassPhrase = 1;
    *pbPersistent = 1;
    SET_REASON(pFailReason, reason_success);
    return ERROR_SUCCESS;
}

/* A passphrase is 8 to 63 characters; its length counts the terminating NUL. */
DWORD WlanHostedNetworkSetSecondaryKey(void *hClientHandle, DWORD dwKeyLength, const unsigned char *pucKeyData,
    BOOL bIsPassPhrase, BOOL bPersistent, DWORD *pFailReason, void *pvReserved)
{
    CHECK_HANDLE(hClientHandle);
    if (pucKeyData == NULL || !bIsPassPhrase || dwKeyLength < 9 || dwKeyLength > 64
        || pucKeyData[dwKeyLength - 1] != 0 || strlen((const char *)pucKeyData) != dwKeyLength - 1)
    {
        SET_REASON(pFailReason, reason_bad_parameters);
        return ERROR_INVALID_PARAMETER;
    }
    pthread_mutex_lock(&lock);
    memcpy(passphrase, pucKeyData, dwKeyLength);
    passphrase_length = dwKeyLength;
    pthread_mutex_unlock(&lock);
    SET_REASON(pFailReason, reason_success);
    return ERROR_SUCCESS;
}

DWORD WlanHostedNetworkForceStart(void *hClientHandle, DWORD *pFailReason, void *pvReserved)
{
    DWORD result = ERROR_SUCCESS;
    CHECK_HANDLE(hClientHandle);
    pthread_mutex_lock(&lock);
    if (!allowed || !configured || passphrase_length == 0)
        result = allowed ? ERROR_BAD_CONFIGURATION : ERROR_INVALID_STATE;
    else
        started = 1;
    pthread_mutex_unlock(&lock);
    SET_REASON(pFailReason, result == ERROR_SUCCESS ? reason_success : reason_unspecified);
    return result;
}

DWORD WlanHostedNetworkForceStop(void *hClientHandle, DWORD *pFailReason, void *pvReserved)
{
    CHECK_HANDLE(hClientHandle);
    pthread_mutex_lock(&lock);
    started = 0;
    pthread_mutex_unlock(&lock);
    SET_REASON(pFailReason, reason_success);
    return ERROR_SUCCESS;
}

DWORD WlanHostedNetworkQueryStatus(void *hClientHandle, HOSTED_NETWORK_STATUS **ppWlanHostedNetworkStatus, void *pvReserved)
{
    HOSTED_NETWORK_STATUS *status;
    CHECK_HANDLE(hClientHandle);
    if (ppWlanHostedNetworkStatus == NULL)
        return ERROR_INVALID_PARAMETER;
    status = calloc(1, sizeof(HOSTED_NETWORK_STATUS));
    if (status == NULL)
        return ERROR_NOT_ENOUGH_MEMORY;
    pthread_mutex_lock(&lock);
    status->HostedNetworkState = current_state();
    pthread_mutex_unlock(&lock);
    if (status->HostedNetworkState != state_unavailable)
        memcpy(status->IPDeviceID, VirtualAdapterGuid, sizeof(VirtualAdapterGuid));
    if (status->HostedNetworkState == state_active)
    {
        static const unsigned char bssid[6] = { 0x02, 0x4e, 0x56, 0x4d, 0x58, 0x01 };
        memcpy(status->wlanHostedNetworkBSSID, bssid, sizeof(bssid));
        status->dot11PhyType = DOT11_PHY_TYPE_HT;
        status->ulChannelFrequency = 2437000;
    }
    *ppWlanHostedNetworkStatus = status;
    return ERROR_SUCCESS;
}
