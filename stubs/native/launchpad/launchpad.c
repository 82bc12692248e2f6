/* Stand-in for the device's launchpad.dll (display brightness and the power of the external UART
 * module): there is no such hardware here, so each call logs and succeeds. */
#include "../stub.h"

int lpSetLcdBrightnessExtPower(int running, int idle) { stub_log("lpSetLcdBrightnessExtPower %d %d", running, idle); return 1; }
int lpSetLcdBrightnessBatPower(int running, int idle) { stub_log("lpSetLcdBrightnessBatPower %d %d", running, idle); return 1; }
int visionExtPowerOn(void) { stub_log("visionExtPowerOn"); return 1; }
int visionExtPowerOff(void) { stub_log("visionExtPowerOff"); return 1; }
