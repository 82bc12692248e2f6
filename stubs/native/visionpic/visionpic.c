/* Stand-in for the device's visionpic.dll: the PIC's fast sample stream. VisionStreamStart takes the
 * PIC's 8-byte AW command ('A' 'W' channel mask, interval high and low byte: microseconds, milliseconds
 * | 0x1000 or seconds | 0x2000, checksum) and the block size in bytes. Each VisionStreamRead waits
 * until the samples of one block are due at that interval and fills the block, channels interleaved
 * in mask order, with a 12-bit reading from a formula: a 1 s triangle wave, each channel an eighth of
 * a period later than the one before. */
#include "../stub.h"
#include <pthread.h>
#include <time.h>
#include <unistd.h>

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int streaming, channels, block_samples;
static long long interval_us, next_sample, start_us;

static long long now_us(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000000LL + ts.tv_nsec / 1000;
}

/* Reading of channel ch at time t (microseconds from the start): 0..4095..0 over one second. */
static uint16_t reading(long long t, int ch)
{
    long long phase = (t + ch * 125000LL) % 1000000LL;
    return (uint16_t)(phase < 500000 ? phase * 4095 / 500000 : (1000000 - phase) * 4095 / 500000);
}

int VisionStreamStart(const uint8_t *cmd, int len, int block_size)
{
    uint8_t sum = 0;
    unsigned value;
    int i;
    if (!cmd || len < 8 || cmd[0] != 'A' || cmd[1] != 'W' || block_size < 2) {
        stub_log("VisionStreamStart refused");
        return 0;
    }
    for (i = 0; i < 7; i++)
        sum += cmd[i];
    value = cmd[3] * 256u + cmd[4];
    pthread_mutex_lock(&lock);
    channels = __builtin_popcount(cmd[2]);
    interval_us = (value & 0x0fff) * ((value >> 12) == 0 ? 1LL : (value >> 12) == 1 ? 1000LL : 1000000LL);
    if (sum != cmd[7] || channels == 0 || interval_us == 0 || (value >> 12) > 2) {
        pthread_mutex_unlock(&lock);
        stub_log("VisionStreamStart refused");
        return 0;
    }
    block_samples = block_size / 2;
    next_sample = 0;
    start_us = now_us();
    streaming = 1;
    pthread_mutex_unlock(&lock);
    stub_log("VisionStreamStart mask %02x interval %lldus block %d", cmd[2], interval_us, block_size);
    return 1;
}

int VisionStreamRead(uint16_t *buf)
{
    long long first, due, wait;
    int i;
    pthread_mutex_lock(&lock);
    if (!streaming || !buf) {
        pthread_mutex_unlock(&lock);
        return 0;
    }
    first = next_sample;
    next_sample += block_samples;
    due = start_us + (next_sample / channels) * interval_us;
    for (i = 0; i < block_samples; i++)
        buf[i] = reading(((first + i) / channels) * interval_us, (int)((first + i) % channels));
    pthread_mutex_unlock(&lock);
    wait = due - now_us();
    if (wait > 0)
        usleep((useconds_t)wait);
    return 1;
}

int VisionStreamStop(void)
{
    pthread_mutex_lock(&lock);
    streaming = 0;
    pthread_mutex_unlock(&lock);
    stub_log("VisionStreamStop");
    return 1;
}
