/*
 * Stand-in for the WiGig dock and its native production SDK (ProductionSdk.dll), which these
 * machines lack: one simulated dock, with only the functions the burner calls. Statuses are
 * 0 for success and 1 for failure. The dock's password comes from PRODUCTION_SDK_DOCK_PASSWORD
 * (unset: empty). An empty package fails verification. Built as libProductionSdk.so by
 * WiGigDockFlashBurner.csproj.
 */
#include <iconv.h>
#include <limits.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { STATUS_SUCCESS = 0, STATUS_FAILURE = 1 };
enum { SLOT_FACTORY = 0 };
enum { REJECT_NONE = 6 }; /* FW_UPGRADE_REJECTED_COUNT: no reject reason applies */
enum
{
    UPGRADE_STARTED = 1,
    UPGRADE_FILE_TRANSFER,
    UPGRADE_VERIFICATION,
    UPGRADE_ICS_UPDATE = 8,
    UPGRADE_RESETING_DEVICE
};
static const unsigned int UPGRADE_ERROR_VERIFICATION = 0x80000002u; /* an empty package */

typedef void (*upgrade_status_callback)(unsigned int status, unsigned int progress);

static const unsigned char dock_mac[6] = { 0x00, 0x11, 0x22, 0xAA, 0xBB, 0xCC };

/* The handles handed out are the addresses of these two. */
static int sdk_handle, session_handle;
static int sdk_open, session_open;

static upgrade_status_callback subscribed;
static pthread_t upgrade_thread;
static int upgrade_running;
static FILE *upgrade_file;
static int upgrade_slot, upgrade_reset;

static int sdk_ok(void *hWrapperHandle)
{
    return sdk_open && hWrapperHandle == &sdk_handle;
}

static int session_ok(void *hWrapperHandle, void *hDockManagementHandle)
{
    return sdk_ok(hWrapperHandle) && session_open && hDockManagementHandle == &session_handle;
}

static void report(unsigned int status, unsigned int progress)
{
    if (subscribed != NULL)
    {
        subscribed(status, progress);
    }
}

static void *burn(void *unused)
{
    char chunk[1024];
    long size, done = 0;
    size_t n;
    unsigned int status;

    (void)unused;
    fseek(upgrade_file, 0, SEEK_END);
    size = ftell(upgrade_file);
    rewind(upgrade_file);

    report(UPGRADE_STARTED, 0);
    while ((n = fread(chunk, 1, sizeof chunk, upgrade_file)) > 0)
    {
        done += (long)n;
        report(UPGRADE_FILE_TRANSFER, (unsigned int)(done * 100 / size));
    }
    fclose(upgrade_file);
    if (done == 0)
    {
        report(UPGRADE_ERROR_VERIFICATION, 0);
        return NULL;
    }

    /* Without a reset, the burn ends with the ICS update. */
    for (status = UPGRADE_VERIFICATION; status <= (upgrade_reset ? UPGRADE_RESETING_DEVICE : UPGRADE_ICS_UPDATE); status++)
    {
        report(status, 100);
    }
    fprintf(stderr, "ProductionSdk stand-in: burned %ld bytes to the %s slot, %s.\n", done,
            upgrade_slot == SLOT_FACTORY ? "factory" : "current",
            upgrade_reset ? "the dock resets" : "no reset");
    return NULL;
}

int IntelWiGigSdk_Initialize(void **phWrapperHandle)
{
    sdk_open = 1;
    *phWrapperHandle = &sdk_handle;
    return STATUS_SUCCESS;
}

int IntelWiGigSdk_Finalize(void *hWrapperHandle)
{
    if (!sdk_ok(hWrapperHandle))
    {
        return STATUS_FAILURE;
    }
    sdk_open = 0;
    return STATUS_SUCCESS;
}

int IntelWiGigSdk_SubscribeDockFWUpgradeStatus(void *hWrapperHandle, upgrade_status_callback pCallback)
{
    if (!sdk_ok(hWrapperHandle))
    {
        return STATUS_FAILURE;
    }
    subscribed = pCallback;
    return STATUS_SUCCESS;
}

int IntelWiGigSdk_UnSubscribeDockFWUpgradeStatus(void *hWrapperHandle)
{
    if (!sdk_ok(hWrapperHandle))
    {
        return STATUS_FAILURE;
    }
    if (upgrade_running)
    {
        pthread_join(upgrade_thread, NULL);
        upgrade_running = 0;
    }
    subscribed = NULL;
    return STATUS_SUCCESS;
}

int IntelWiGigSdk_ReadMacAddress(void *hWrapperHandle, unsigned char *pMacAddress, unsigned char buffLen)
{
    if (!sdk_ok(hWrapperHandle) || buffLen < sizeof dock_mac)
    {
        return STATUS_FAILURE;
    }
    memcpy(pMacAddress, dock_mac, sizeof dock_mac);
    return STATUS_SUCCESS;
}

/* The password arrives as UTF-16LE bytes, its length counted in characters. */
static int password_matches(const unsigned char *pPassword, unsigned char passwordLength)
{
    const char *expected = getenv("PRODUCTION_SDK_DOCK_PASSWORD");
    char utf8[1024];
    char *in = (char *)pPassword, *out = utf8;
    size_t inLeft = passwordLength * 2u, outLeft = sizeof utf8 - 1;
    iconv_t utf16ToUtf8 = iconv_open("UTF-8", "UTF-16LE");
    size_t converted = iconv(utf16ToUtf8, &in, &inLeft, &out, &outLeft);

    iconv_close(utf16ToUtf8);
    *out = '\0';
    return converted != (size_t)-1 && strcmp(utf8, expected != NULL ? expected : "") == 0;
}

int IntelWiGigSdk_InitializeDockManagementSession(void *hWrapperHandle, const unsigned char *pDockMacAddress,
                                                  const unsigned char *pPassword, unsigned char passwordLength,
                                                  int passwordType, void **phDockManagementHandle)
{
    (void)passwordType;
    *phDockManagementHandle = NULL;
    if (!sdk_ok(hWrapperHandle) || memcmp(pDockMacAddress, dock_mac, sizeof dock_mac) != 0 ||
        !password_matches(pPassword, passwordLength))
    {
        return STATUS_FAILURE;
    }
    session_open = 1;
    *phDockManagementHandle = &session_handle;
    return STATUS_SUCCESS;
}

int IntelWiGigSdk_FinalizeDockManagementSession(void *hWrapperHandle, void *hDockManagementHandle)
{
    if (!session_ok(hWrapperHandle, hDockManagementHandle))
    {
        return STATUS_FAILURE;
    }
    session_open = 0;
    return STATUS_SUCCESS;
}

int IntelWiGigSdk_CmdStartDockFWUpgrade(void *hWrapperHandle, void *hDockManagementHandle, int slotId,
                                        const char *pFileName, unsigned int fileNameLength, int bIsResetNeeded,
                                        int *pRejectReason)
{
    char path[PATH_MAX];

    *pRejectReason = REJECT_NONE;
    snprintf(path, sizeof path, "%.*s", (int)fileNameLength, pFileName);
    if (!session_ok(hWrapperHandle, hDockManagementHandle) || (upgrade_file = fopen(path, "rb")) == NULL)
    {
        return STATUS_FAILURE;
    }
    upgrade_slot = slotId;
    upgrade_reset = bIsResetNeeded;
    upgrade_running = pthread_create(&upgrade_thread, NULL, burn, NULL) == 0;
    return upgrade_running ? STATUS_SUCCESS : STATUS_FAILURE;
}
