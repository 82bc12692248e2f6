/* Stand-in for the screen and GDI functions of Windows CE's coredll.dll: there is no device screen
 * here, so drawing calls do nothing but log and answer with non-zero handles. SHLoadDIBitmap really
 * opens the bitmap file and fails where it is missing or is no bitmap. */
#include "../stub.h"
#include <stdint.h>

static intptr_t next_handle = 0x1000;
static int last_error;

static void *new_handle(void) { return (void *)__sync_add_and_fetch(&next_handle, 4); }

void *GetDC(void *hwnd) { stub_log("GetDC %p", hwnd); return new_handle(); }
void *CreateCompatibleDC(void *hdc) { return new_handle(); }
void *CreateCompatibleBitmap(void *hdc, int w, int h) { return new_handle(); }
void *SelectObject(void *hdc, void *obj) { return new_handle(); }
int DeleteObject(void *obj) { return 1; }
int DeleteDC(void *hdc) { return 1; }
int ReleaseDC(void *hwnd, void *hdc) { return 1; }
int GetLastError(void) { return last_error; }
void *CreateRectRgn(int l, int t, int r, int b) { return new_handle(); }
/* The colour is a COLORREF; callers declare it as int or long, and its low 32 bits hold it. */
void *CreateSolidBrush(uint32_t color) { stub_log("CreateSolidBrush %06x", color & 0xffffff); return new_handle(); }
int FillRgn(void *hdc, void *rgn, void *brush) { stub_log("FillRgn"); return 1; }

/* HORZRES (8) and VERTRES (10) give the device screen, 480x272 unless STUB_SCREEN=WxH says otherwise. */
int GetDeviceCaps(void *hdc, int index)
{
    int w = 480, h = 272;
    const char *s = getenv("STUB_SCREEN");
    if (s)
        sscanf(s, "%dx%d", &w, &h);
    if (index == 8)
        return w;
    if (index == 10)
        return h;
    return 0;
}

void *SHLoadDIBitmap(const char *name)
{
    char path[1024];
    char magic[2] = {0, 0};
    stub_ce_path(name, path, sizeof path);
    FILE *f = fopen(path, "rb");
    if (f) {
        if (fread(magic, 1, 2, f) != 2)
            magic[0] = 0;
        fclose(f);
    }
    if (magic[0] != 'B' || magic[1] != 'M') {
        last_error = 2; /* ERROR_FILE_NOT_FOUND */
        stub_log("SHLoadDIBitmap %s failed", name);
        return 0;
    }
    stub_log("SHLoadDIBitmap %s", name);
    return new_handle();
}

int BitBlt(void *dst, int x, int y, int w, int h, void *src, int sx, int sy, uint32_t rop)
{
    stub_log("BitBlt %d %d %d %d", x, y, w, h);
    return 1;
}
