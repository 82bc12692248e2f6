/* Stand-in for lpReset of the device's launchpad.dll, which reboots the handheld: here the program
 * that asked for it ends at once (exit code 0), as it would with the reboot. */
#include "../stub.h"
#include <unistd.h>

int lpReset(void)
{
    stub_log("lpReset");
    fflush(NULL);
    _exit(0);
}
