/* Stand-in for launchpad.dll's PIC reset (visionPicReset), which VisionWifi calls at the end of a
 * fast-log stream: there is no PIC here, so the call logs and succeeds. */
#include "../stub.h"

int visionPicReset(void) { stub_log("visionPicReset"); return 1; }
