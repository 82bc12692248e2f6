/* Stand-in for the coredll.dll functions that JalreNex's Win32 and Vision classes declare beyond
 * gdi.c and serial.c. There is no device screen or printer here: the drawing calls log and answer
 * with non-zero handles, and CreateDC finds no printer on "LPT1:". The performance counter is this
 * machine's monotonic clock in nanoseconds. Window longs are kept per window and index, as the
 * window manager keeps them. SetUserDefaultLCID logs the locale the program sets. */
#include "../stub.h"
#include <pthread.h>
#include <time.h>

static intptr_t next_handle = 0x20000;
static void *new_handle(void) { return (void *)__sync_add_and_fetch(&next_handle, 4); }
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

void *GetCapture(void) { return new_handle(); }
void *CreatePen(int style, int width, uint32_t color) { stub_log("CreatePen %d %d %06x", style, width, color & 0xffffff); return new_handle(); }
int SelectClipRgn(void *hdc, void *rgn) { return 2; /* SIMPLEREGION */ }
int Polyline(void *hdc, const int32_t *pts, int n) { stub_log("Polyline %d", n); return 1; }
int PatBlt(void *hdc, int x, int y, int w, int h, uint32_t rop) { stub_log("PatBlt %d %d %d %d %08x", x, y, w, h, rop); return 1; }
int DrawEdge(void *hdc, int32_t *rect, uint32_t edge, uint32_t flags) { stub_log("DrawEdge %u %u", edge, flags); return 1; }
int ShowWindowAsync(void *hwnd, int cmd) { stub_log("ShowWindowAsync %p %d", hwnd, cmd); return 1; }

/* The mix mode of the last SetROP2; the first call gives back R2_COPYPEN (13). */
static int rop2 = 13;
int SetROP2(void *hdc, int mode) { int old = __sync_lock_test_and_set(&rop2, mode); return old; }

/* The colours of the standard Windows scheme, as 0x00BBGGRR, by COLOR_* index. */
static const uint32_t sys_colors[] = {
    0xc8d0d4, 0xa56e3a, 0x6a240a, 0x808080, 0xc8d0d4, 0xffffff, 0x000000, 0x000000, 0x000000,
    0xffffff, 0xc8d0d4, 0xc8d0d4, 0x808080, 0x6a240a, 0xffffff, 0xc8d0d4, 0x808080, 0x808080,
    0x000000, 0xc8d0d4, 0xffffff, 0x404040, 0xc8d0d4, 0x000000, 0xe1ffff};
int GetSysColor(int index)
{
    index &= 0xff; /* CE ORs SYS_COLOR_INDEX_FLAG (0x40000000) into the index */
    return index < (int)(sizeof sys_colors / sizeof sys_colors[0]) ? (int)sys_colors[index] : 0;
}

/* No window of the program is known to this library, so the rectangle cannot be had. */
int GetWindowRect(void *hwnd, int32_t *rect) { return 0; }

int QueryPerformanceFrequency(uint64_t *freq) { *freq = 1000000000ull; return 1; }
int QueryPerformanceCounter(uint64_t *count)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    *count = (uint64_t)ts.tv_sec * 1000000000ull + (uint64_t)ts.tv_nsec;
    return 1;
}

/* Printing: no printer is attached, so CreateDC fails and nothing is printed. */
void *CreateDC(const uint16_t *driver, const uint16_t *device, const uint16_t *output, void *devmode)
{
    stub_log("CreateDC: no printer");
    return 0;
}
int StartDoc(void *hdc, void *docinfo) { return hdc ? 1 : -1; }
int StartPage(void *hdc) { return hdc ? 1 : -1; }
int EndPage(void *hdc) { return hdc ? 1 : -1; }
int EndDoc(void *hdc) { return hdc ? 1 : -1; }

/* Only the serial ports of serial.c exist here, and they take no I/O controls. */
int DeviceIoControl(void *h, uint32_t code, void *in, int nin, void *out, int nout, int *returned, void *ovl)
{
    if (returned)
        *returned = 0;
    stub_log("DeviceIoControl %u unsupported", code);
    return 0;
}

#define MAX_LONGS 256
static struct { void *hwnd; int index; int32_t value; } longs[MAX_LONGS];
static int nlongs;

int32_t GetWindowLong(void *hwnd, int index)
{
    int i;
    int32_t value = 0;
    pthread_mutex_lock(&lock);
    for (i = 0; i < nlongs; i++)
        if (longs[i].hwnd == hwnd && longs[i].index == index)
            value = longs[i].value;
    pthread_mutex_unlock(&lock);
    return value;
}

/* Gives back the previous value, as Windows does. */
int32_t SetWindowLong(void *hwnd, int index, int32_t value)
{
    int i;
    int32_t old = 0;
    pthread_mutex_lock(&lock);
    for (i = 0; i < nlongs && !(longs[i].hwnd == hwnd && longs[i].index == index); i++)
        ;
    if (i < nlongs)
        old = longs[i].value;
    else if (nlongs < MAX_LONGS)
        nlongs++;
    else
        i = MAX_LONGS - 1;
    longs[i].hwnd = hwnd;
    longs[i].index = index;
    longs[i].value = value;
    pthread_mutex_unlock(&lock);
    stub_log("SetWindowLong %p %d %08x", hwnd, index, (uint32_t)value);
    return old;
}

int SetUserDefaultLCID(uint32_t lcid) { stub_log("SetUserDefaultLCID %u", lcid); return 1; }
