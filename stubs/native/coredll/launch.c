/* Stand-in for the shell, disk and window-message functions of Windows CE's coredll.dll that the
 * launcher (VisionLaunch) calls.
 * SHGetFileInfo: the programs here carry no icon resource, so every file that exists gets the
 * shell's application icon, read from \DataFlash\Vision\app.ico (a blank placeholder shipped with
 * VisionLaunch) through libgdiplus, whose image handle is what Mono's Icon.FromHandle takes as an HICON.
 * A missing file fails as on the device.
 * GetDiskFreeSpaceEx: the free and total bytes of the file system that holds the folder here.
 * SendMessage: there is no CE window behind Mono's handles, so a message is only logged and
 * answered with 0. */
#include "../stub.h"
#include <dlfcn.h>
#include <sys/stat.h>
#include <sys/statvfs.h>

#define SHGFI_ICON 0x100
#define APP_ICON "\\DataFlash\\Vision\\app.ico"

typedef struct {
    void *hIcon;
    intptr_t iIcon;
    uint32_t dwAttributes;
    char szDisplayName[260];
    char szTypeName[80];
} SHFILEINFO;

static void *load_image(const char *ce_file)
{
    static int (*from_file)(const uint16_t *, void **);
    char path[1024];
    uint16_t wide[1024];
    void *image = 0;
    size_t i;

    if (!from_file) {
        void *gdiplus = dlopen("libgdiplus.so.0", RTLD_NOW);
        if (!gdiplus)
            gdiplus = dlopen("libgdiplus.so", RTLD_NOW);
        if (!gdiplus)
            return 0;
        from_file = (int (*)(const uint16_t *, void **))dlsym(gdiplus, "GdipCreateBitmapFromFile");
        if (!from_file)
            return 0;
    }
    stub_ce_path(ce_file, path, sizeof path);
    for (i = 0; path[i] && i + 1 < sizeof wide / sizeof wide[0]; i++)
        wide[i] = (unsigned char)path[i];
    wide[i] = 0;
    if (from_file(wide, &image) != 0)
        return 0;
    return image;
}

uintptr_t SHGetFileInfo(const char *name, uint32_t attributes, SHFILEINFO *info, uint32_t size, uint32_t flags)
{
    char path[1024];
    struct stat st;

    stub_ce_path(name, path, sizeof path);
    if (stat(path, &st) != 0) {
        stub_log("SHGetFileInfo %s failed", name);
        return 0;
    }
    info->hIcon = 0;
    if (flags & SHGFI_ICON) {
        info->hIcon = load_image(APP_ICON);
        if (!info->hIcon) {
            stub_log("SHGetFileInfo %s no icon", name);
            return 0;
        }
    }
    stub_log("SHGetFileInfo %s", name);
    return 1;
}

int GetDiskFreeSpaceEx(const char *root, uint64_t *available, uint64_t *total, uint64_t *total_free)
{
    char path[1024];
    struct statvfs vfs;

    stub_ce_path(root, path, sizeof path);
    if (statvfs(path, &vfs) != 0) {
        stub_log("GetDiskFreeSpaceEx %s failed", root);
        return 0;
    }
    if (available)
        *available = (uint64_t)vfs.f_bavail * vfs.f_frsize;
    if (total)
        *total = (uint64_t)vfs.f_blocks * vfs.f_frsize;
    if (total_free)
        *total_free = (uint64_t)vfs.f_bfree * vfs.f_frsize;
    stub_log("GetDiskFreeSpaceEx %s %llu", root, (unsigned long long)vfs.f_bavail * vfs.f_frsize);
    return 1;
}

intptr_t SendMessage(void *hwnd, uint32_t msg, uintptr_t wparam, intptr_t lparam)
{
    stub_log("SendMessage %p %u %u", hwnd, msg, (unsigned)wparam);
    return 0;
}
