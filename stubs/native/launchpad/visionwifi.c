/* Stand-in for launchpad.dll's PIC reset (visionPicReset), which CalroVan (Timing_Stop, ReSync),
 * VisionBluetooth and VisionWifi call to stop what the PIC is doing. The PIC is the device behind
 * JalreNex.Vision.ComPort ("COM4:"): while that port is open, the reset reaches its stand-in over the
 * port's connection (the socket of stubs/native/coredll/serial.c connected to STUB_COM4) as the frame
 * of EscapeCommFunction RESETDEV (7). */
#include "../stub.h"
#include <arpa/inet.h>
#include <dirent.h>
#include <netinet/in.h>
#include <sys/socket.h>

int visionPicReset(void)
{
    const char *target = getenv("STUB_COM4");
    uint8_t frame[9] = {'E', 4, 0, 0, 0, 7, 0, 0, 0};
    char host[64];
    int tcp;
    struct sockaddr_in want, peer;
    socklen_t len;
    struct dirent *e;
    DIR *dir;
    stub_log("visionPicReset");
    if (!target || sscanf(target, "%63[^:]:%d", host, &tcp) != 2 || !(dir = opendir("/proc/self/fd")))
        return 1;
    memset(&want, 0, sizeof want);
    inet_pton(AF_INET, host, &want.sin_addr);
    while ((e = readdir(dir))) {
        len = sizeof peer;
        if (getpeername(atoi(e->d_name), (struct sockaddr *)&peer, &len) == 0 && peer.sin_family == AF_INET &&
            peer.sin_port == htons((uint16_t)tcp) && peer.sin_addr.s_addr == want.sin_addr.s_addr)
            send(atoi(e->d_name), frame, sizeof frame, MSG_NOSIGNAL);
    }
    closedir(dir);
    return 1;
}
