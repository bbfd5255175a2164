/*
 * Stand-in for the native SysReporter.dll that the reporter imports (GetMID).
 * It returns this machine's id, read from the system's machine-id file. The managed
 * marshaller frees the returned string, so it is allocated with strdup.
 */
#include <stdio.h>
#include <string.h>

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
