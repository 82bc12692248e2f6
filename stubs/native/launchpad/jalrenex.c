/* Stand-in for the launchpad.dll functions that JalreNex's Vision class declares beyond the other
 * files here: whether the handheld's keyboard unit is fitted (the setting STUB_KEYBOARD, 1 or 0;
 * default 1, as this machine has a keyboard) and the board revision letter (STUB_PCB_REVISION;
 * default '?', not known, as there is no board here). */
#include "../stub.h"

int IsKeyboardConnected(void)
{
    const char *s = getenv("STUB_KEYBOARD");
    int connected = s && *s ? atoi(s) != 0 : 1;
    stub_log("IsKeyboardConnected %d", connected);
    return connected;
}

char visionPcbRevision(void)
{
    const char *s = getenv("STUB_PCB_REVISION");
    char rev = s && *s ? s[0] : '?';
    stub_log("visionPcbRevision %c", rev);
    return rev;
}
