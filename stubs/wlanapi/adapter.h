/* Stand-in for the hosted network's virtual Wi-Fi adapter: its GUID, shared by wlanapi.c and iphlpapi.c. */
#define VIRTUAL_ADAPTER_GUID_BYTES { 0xe0, 0xbb, 0xae, 0x52, 0xd6, 0x2d, 0x97, 0x4a, 0x9f, 0x2e, 0xa0, 0x51, 0x40, 0x22, 0x73, 0xf4 }
#define VIRTUAL_ADAPTER_NAME "\\DEVICE\\TCPIP_{52AEBBE0-2DD6-4A97-9F2E-A051402273F4}"
#define VIRTUAL_ADAPTER_INDEX 0x52ae
