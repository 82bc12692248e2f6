/* Stand-in for launchpad.dll's lpSystemActivity, which VisionBluetooth calls every 5 s to keep the
 * handheld from going to sleep: this machine does not sleep, so it only logs the call. */
#include "../stub.h"

int lpSystemActivity(void) { stub_log("lpSystemActivity"); return 1; }
