/* Stand-in for the multimedia timer of Windows CE (mmtimer.dll; the desktop's winmm.dll has the same
 * calls): each timeSetEvent runs its callback on a thread of its own after the delay, once or every
 * period, until timeKillEvent. */
#include "../stub.h"
#include <pthread.h>
#include <time.h>

#define MAX_TIMERS 256
typedef void (*timecallback)(uint32_t id, uint32_t msg, uint32_t user, uint32_t dw1, uint32_t dw2);

typedef struct {
    volatile int used, killed;
    uint32_t id, delay, periodic;
    timecallback cb;
    uintptr_t user;
} mmtimer_t;

static mmtimer_t timers[MAX_TIMERS];
static uint32_t next_id;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void add_ms(struct timespec *t, uint32_t ms)
{
    t->tv_sec += ms / 1000;
    t->tv_nsec += (long)(ms % 1000) * 1000000L;
    if (t->tv_nsec >= 1000000000L) {
        t->tv_sec++;
        t->tv_nsec -= 1000000000L;
    }
}

static void *run(void *arg)
{
    mmtimer_t *t = arg;
    struct timespec due;
    clock_gettime(CLOCK_MONOTONIC, &due);
    for (;;) {
        add_ms(&due, t->delay);
        while (clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &due, NULL) != 0)
            ;
        if (t->killed)
            break;
        t->cb(t->id, 0, (uint32_t)t->user, 0, 0);
        if (!t->periodic || t->killed)
            break;
    }
    pthread_mutex_lock(&lock);
    t->used = 0;
    pthread_mutex_unlock(&lock);
    return NULL;
}

/* flags bit 0 is TIME_PERIODIC; 0 on failure. */
uint32_t timeSetEvent(uint32_t delay, uint32_t resolution, timecallback cb, uintptr_t user, uint32_t flags)
{
    pthread_t th;
    int i;
    if (!cb)
        return 0;
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_TIMERS && timers[i].used; i++)
        ;
    if (i == MAX_TIMERS) {
        pthread_mutex_unlock(&lock);
        return 0;
    }
    timers[i].used = 1;
    timers[i].killed = 0;
    timers[i].id = ++next_id;
    timers[i].delay = delay ? delay : 1;
    timers[i].periodic = flags & 1;
    timers[i].cb = cb;
    timers[i].user = user;
    pthread_mutex_unlock(&lock);
    if (pthread_create(&th, NULL, run, &timers[i]) != 0) {
        timers[i].used = 0;
        return 0;
    }
    pthread_detach(th);
    stub_log("timeSetEvent %u %s -> %u", delay, (flags & 1) ? "periodic" : "oneshot", timers[i].id);
    return timers[i].id;
}

/* 0 (TIMERR_NOERROR) when the timer existed, 97 (MMSYSERR_INVALPARAM) otherwise. */
uint32_t timeKillEvent(uint32_t id)
{
    int i, found = 0;
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_TIMERS; i++)
        if (timers[i].used && timers[i].id == id && !timers[i].killed) {
            timers[i].killed = 1;
            found = 1;
        }
    pthread_mutex_unlock(&lock);
    stub_log("timeKillEvent %u", id);
    return found ? 0 : 97;
}

uint32_t timeBeginPeriod(uint32_t period) { return 0; }
uint32_t timeEndPeriod(uint32_t period) { return 0; }
