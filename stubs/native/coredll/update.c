/* Stand-in for the power and registry functions of Windows CE's coredll.dll that the updater
 * (VisionUpdate) calls.
 * GetSystemPowerStatusEx2: there is no battery or DC jack here; the AC line status comes from the
 * setting STUB_AC_LINE (0 not plugged in, 1 plugged in, 255 unknown; default 1).
 * RegOpenKeyEx, RegSetValueEx, RegCloseKey: the keys of HKEY_LOCAL_MACHINE are the folders of Mono's
 * file registry ($MONO_REGISTRY_PATH/LocalMachine, default /etc/mono/registry/LocalMachine, names in
 * lower case), so a value set here is read back by Microsoft.Win32.Registry. An absent key does not
 * open, as on the device. */
#include "../stub.h"
#include <ctype.h>
#include <sys/stat.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define HKEY_LOCAL_MACHINE ((uintptr_t)0x80000002)
#define REG_DWORD 4

typedef struct {
    uint8_t ACLineStatus, BatteryFlag, BatteryLifePercent, Reserved1;
    uint32_t BatteryLifeTime, BatteryFullLifeTime;
    uint8_t Reserved2, BackupBatteryFlag, BackupBatteryLifePercent, Reserved3;
    uint32_t BackupBatteryLifeTime, BackupBatteryFullLifeTime;
    uint32_t BatteryVoltage, BatteryCurrent, BatteryAverageCurrent, BatteryAverageInterval;
    uint32_t BatterymAHourConsumed, BatteryTemperature, BackupBatteryVoltage;
    uint8_t BatteryChemistry;
} power_status_ex2;

uint32_t GetSystemPowerStatusEx2(void *status, uint32_t len, int update)
{
    power_status_ex2 s;
    const char *ac = getenv("STUB_AC_LINE");
    memset(&s, 0, sizeof s);
    s.ACLineStatus = (uint8_t)(ac && *ac ? atoi(ac) : 1);
    s.BatteryFlag = 128;             /* no system battery */
    s.BatteryLifePercent = 255;      /* unknown */
    s.BatteryLifeTime = s.BatteryFullLifeTime = 0xFFFFFFFF;
    s.BackupBatteryFlag = 128;
    s.BackupBatteryLifePercent = 255;
    s.BackupBatteryLifeTime = s.BackupBatteryFullLifeTime = 0xFFFFFFFF;
    if (len > sizeof s)
        len = sizeof s;
    memcpy(status, &s, len);
    stub_log("GetSystemPowerStatusEx2 ACLineStatus=%d", s.ACLineStatus);
    return len;
}

/* The folder of HKEY_LOCAL_MACHINE\<sub> in Mono's file registry. */
static void key_folder(const char *sub, char *out, size_t size)
{
    const char *root = getenv("MONO_REGISTRY_PATH");
    size_t n;
    snprintf(out, size, "%s/LocalMachine/", root && *root ? root : "/etc/mono/registry");
    n = strlen(out);
    for (; *sub && n + 1 < size; sub++)
        out[n++] = *sub == '\\' ? '/' : (char)tolower((unsigned char)*sub);
    out[n] = 0;
}

int RegOpenKeyEx(uintptr_t key, const char *sub, int options, int sam, uintptr_t *result)
{
    char path[1024];
    struct stat st;
    *result = 0;
    if (key != HKEY_LOCAL_MACHINE)
        return ERROR_INVALID_HANDLE;
    key_folder(sub, path, sizeof path);
    stub_log("RegOpenKeyEx HKLM\\%s", sub);
    if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode))
        return ERROR_FILE_NOT_FOUND;
    *result = (uintptr_t)strdup(path);
    return ERROR_SUCCESS;
}

/* Writes the value into the key's values.xml, in place of one of the same name. */
int RegSetValueEx(uintptr_t key, const char *name, void *reserved, int type, const int32_t *data, int size)
{
    char file[1100], head[300], *text = NULL, *start, *end;
    long len = 0;
    FILE *f;
    if (key == 0 || key == HKEY_LOCAL_MACHINE)
        return ERROR_INVALID_HANDLE;
    if (type != REG_DWORD || size != 4)
        return 87; /* ERROR_INVALID_PARAMETER: the updater sets DWORDs only */
    stub_log("RegSetValueEx %s %s=%d", (char *)key, name, *data);
    snprintf(file, sizeof file, "%s/values.xml", (char *)key);
    f = fopen(file, "r");
    if (f) {
        fseek(f, 0, SEEK_END);
        len = ftell(f);
        rewind(f);
        text = calloc(1, len + 1);
        len = (long)fread(text, 1, len, f);
        fclose(f);
    }
    if (!text || !strstr(text, "</values>")) {
        free(text);
        text = strdup("<values>\n</values>\n");
    }
    snprintf(head, sizeof head, "<value name=\"%s\"", name);
    start = strstr(text, head);
    if (start && (end = strstr(start, "</value>")) != NULL)
        memmove(start, end + 8 + (end[8] == '\n'), strlen(end + 8 + (end[8] == '\n')) + 1);
    start = strstr(text, "</values>");
    f = fopen(file, "w");
    if (!f) {
        free(text);
        return 5; /* ERROR_ACCESS_DENIED */
    }
    fwrite(text, 1, start - text, f);
    fprintf(f, "<value name=\"%s\"\ntype=\"int\">%d</value>\n%s", name, *data, start);
    fclose(f);
    free(text);
    return ERROR_SUCCESS;
}

int RegCloseKey(uintptr_t key)
{
    if (key == 0 || key == HKEY_LOCAL_MACHINE)
        return ERROR_INVALID_HANDLE;
    free((void *)key);
    return ERROR_SUCCESS;
}
