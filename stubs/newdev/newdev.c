/* Stand-in for Windows' Newdev.dll (driver install), not the real library: Mono loads it for
 * 006's DllImport("Newdev.dll"). A device is plugged in when the scripted-device folder
 * $EVMERIA_DEVICES holds VVVV_PPPP.txt for the hardware id's VID and PID; installing records the
 * INF as that device's driver in VVVV_PPPP.driver beside it. Errors go to errno, which Mono
 * hands to Marshal.GetLastWin32Error. */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_NO_SUCH_DEVINST ((int)0xE000020B)

int UpdateDriverForPlugAndPlayDevices(void *hwndParent, const char *hardwareId, const char *fullInfPath,
                                      unsigned int installFlags, int *needReboot)
{
    char inf[4096], device[4096];
    const char *devices = getenv("EVMERIA_DEVICES");
    const char *vid = strstr(hardwareId, "VID_"), *pid = strstr(hardwareId, "PID_");
    FILE *driver;
    size_t i;

    if (needReboot)
        *needReboot = 0;
    snprintf(inf, sizeof inf, "%s", fullInfPath);
    for (i = 0; inf[i]; i++)
        if (inf[i] == '\\')
            inf[i] = '/';
    if (access(inf, R_OK) != 0) {
        errno = ERROR_FILE_NOT_FOUND;
        return 0;
    }
    if (!devices || !vid || !pid ||
        snprintf(device, sizeof device, "%s/%.4s_%.4s.txt", devices, vid + 4, pid + 4) >= (int)sizeof device ||
        access(device, F_OK) != 0) {
        errno = ERROR_NO_SUCH_DEVINST;
        return 0;
    }
    strcpy(device + strlen(device) - 4, ".driver");
    driver = fopen(device, "w");
    if (!driver)
        return 0;
    fprintf(driver, "%s\n", fullInfPath);
    fclose(driver);
    return 1;
}
