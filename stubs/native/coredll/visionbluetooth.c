/* Stand-in for the clock functions of Windows CE's coredll.dll that VisionBluetooth calls (BF set
 * date, BG set time). The device clock is this machine's UTC clock plus an offset kept by the
 * process: SetSystemTime moves the offset, not this machine's clock, and GetSystemTime reads it back. */
#include "../stub.h"
#include <pthread.h>
#include <time.h>

typedef struct {
    int16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} systemtime;

static long long offset_ms;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static long long utc_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    return ts.tv_sec * 1000LL + ts.tv_nsec / 1000000;
}

void GetSystemTime(systemtime *st)
{
    long long ms;
    time_t secs;
    struct tm tm;
    pthread_mutex_lock(&lock);
    ms = utc_ms() + offset_ms;
    pthread_mutex_unlock(&lock);
    secs = (time_t)(ms / 1000);
    gmtime_r(&secs, &tm);
    st->wYear = (int16_t)(tm.tm_year + 1900);
    st->wMonth = (int16_t)(tm.tm_mon + 1);
    st->wDayOfWeek = (int16_t)tm.tm_wday;
    st->wDay = (int16_t)tm.tm_mday;
    st->wHour = (int16_t)tm.tm_hour;
    st->wMinute = (int16_t)tm.tm_min;
    st->wSecond = (int16_t)tm.tm_sec;
    st->wMilliseconds = (int16_t)(ms % 1000);
}

int SetSystemTime(const systemtime *st)
{
    struct tm tm;
    time_t secs;
    memset(&tm, 0, sizeof tm);
    tm.tm_year = st->wYear - 1900;
    tm.tm_mon = st->wMonth - 1;
    tm.tm_mday = st->wDay;
    tm.tm_hour = st->wHour;
    tm.tm_min = st->wMinute;
    tm.tm_sec = st->wSecond;
    if (st->wMonth < 1 || st->wMonth > 12 || st->wDay < 1 || st->wDay > 31 || st->wHour > 23 ||
        st->wMinute > 59 || st->wSecond > 59) {
        stub_log("SetSystemTime invalid");
        return 0;
    }
    secs = timegm(&tm);
    pthread_mutex_lock(&lock);
    offset_ms = secs * 1000LL + st->wMilliseconds - utc_ms();
    pthread_mutex_unlock(&lock);
    stub_log("SetSystemTime %04d-%02d-%02d %02d:%02d:%02d", st->wYear, st->wMonth, st->wDay, st->wHour,
             st->wMinute, st->wSecond);
    return 1;
}
