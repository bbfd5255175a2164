/*
 * Stand-in for the native SysReporter.dll that the reporter imports (GetMID).
 * It returns this machine's id: on Windows the MachineGuid of the system's cryptography key,
 * elsewhere the system's machine-id file. The managed marshaller frees the returned string, with
 * CoTaskMemFree on Windows and free elsewhere, so it is allocated to match.
 */
#include <stdio.h>
#include <string.h>

#ifdef _WIN32
#include <windows.h>
#include <objbase.h>

__declspec(dllexport) char *GetMID(void)
{
    char id[128];
    DWORD size = sizeof(id);
    if (RegGetValueA(HKEY_LOCAL_MACHINE, "SOFTWARE\\Microsoft\\Cryptography", "MachineGuid",
                     RRF_RT_REG_SZ | RRF_SUBKEY_WOW6464KEY, NULL, id, &size) != ERROR_SUCCESS)
        return NULL;

    char *copy = CoTaskMemAlloc(strlen(id) + 1);
    if (copy != NULL)
        strcpy(copy, id);
    return copy;
}
#else
char *GetMID(void)
{
    const char *paths[] = { "/etc/machine-id", "/var/lib/dbus/machine-id" };
    char id[128];

    for (size_t i = 0; i < sizeof(paths) / sizeof(paths[0]); i++)
    {
        FILE *file = fopen(paths[i], "r");
        if (file == NULL)
            continue;

        char *line = fgets(id, sizeof(id), file);
        fclose(file);
        if (line != NULL)
        {
            id[strcspn(id, "\r\n")] = '\0';
            if (id[0] != '\0')
                return strdup(id);
        }
    }

    return NULL;
}
#endif
