/* Shared helpers of the native stand-ins for the Windows CE and device libraries (coredll.dll,
 * launchpad.dll, mmtimer.dll, ...): a call log and the mapping of CE paths to this machine.
 * STUB_LOG=<file> appends one line per call there, so a run can show what the program asked for. */
#ifndef STUB_H
#define STUB_H
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

static inline void stub_log(const char *fmt, ...)
{
    const char *path = getenv("STUB_LOG");
    if (!path || !*path)
        return;
    FILE *f = fopen(path, "a");
    if (!f)
        return;
    va_list ap;
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
    fclose(f);
}

/* A CE path such as \DataFlash\Vision\a.bmp names /DataFlash/Vision/a.bmp here, as Mono's
 * MONO_IOMAP=all maps it for the managed side. */
static inline void stub_ce_path(const char *ce, char *out, size_t size)
{
    size_t i;
    for (i = 0; ce[i] && i + 1 < size; i++)
        out[i] = ce[i] == '\\' ? '/' : ce[i];
    out[i] = 0;
}
#endif
