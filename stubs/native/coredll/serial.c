/* Stand-in for the serial port functions of Windows CE's coredll.dll. A port name "COMn:" reaches
 * the device stand-in named by the setting STUB_COMn=host:port (a TCP listener on this machine, see
 * stubs/Devices). Without that setting, or with nothing listening, CreateFile fails as it does for a
 * missing port. What the program writes goes to the device in frames of [type][length, 4 bytes LE]
 * [payload]: 'D' data, 'B' baud rate (SetCommState), 'E' EscapeCommFunction code; the device answers
 * with the plain bytes it sends back. Reads honour the COMMTIMEOUTS that were set. */
#include "../stub.h"
#include <arpa/inet.h>
#include <errno.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <poll.h>
#include <pthread.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

#define MAX_PORTS 32
#define HANDLE_BASE 0x7000
#define RX_SIZE 65536

typedef struct {
    int used, fd;
    char name[16];
    uint8_t dcb[28];
    uint32_t timeouts[5]; /* interval, read multiplier, read constant, write multiplier, write constant */
    uint8_t rx[RX_SIZE];
    uint32_t rxlen;
} port_t;

static port_t ports[MAX_PORTS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static port_t *port_of(void *h)
{
    intptr_t i = (intptr_t)h - HANDLE_BASE;
    if (i < 0 || i >= MAX_PORTS || !ports[i].used)
        return NULL;
    return &ports[i];
}

static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000LL + ts.tv_nsec / 1000000;
}

/* Moves what the device has sent into the receive buffer, waiting at most wait_ms (0: not at all). */
static void fill(port_t *p, int wait_ms)
{
    struct pollfd pfd = {p->fd, POLLIN, 0};
    while (p->rxlen < RX_SIZE && poll(&pfd, 1, wait_ms) > 0 && (pfd.revents & POLLIN)) {
        ssize_t n = recv(p->fd, p->rx + p->rxlen, RX_SIZE - p->rxlen, MSG_DONTWAIT);
        if (n <= 0)
            break;
        p->rxlen += (uint32_t)n;
        wait_ms = 0;
    }
}

static int send_frame(port_t *p, char type, const void *data, uint32_t len)
{
    uint8_t head[5] = {(uint8_t)type, len & 0xff, (len >> 8) & 0xff, (len >> 16) & 0xff, len >> 24};
    if (send(p->fd, head, 5, MSG_NOSIGNAL) != 5)
        return 0;
    return len == 0 || send(p->fd, data, len, MSG_NOSIGNAL) == (ssize_t)len;
}

void *CreateFile(const char *name, uint32_t access, uint32_t share, void *sec, uint32_t creation, uint32_t flags, void *tmpl)
{
    char key[32], host[64];
    int n, tcp, i, fd;
    const char *target;
    struct sockaddr_in addr;
    if (sscanf(name, "COM%d:", &n) != 1) {
        stub_log("CreateFile %s unsupported", name);
        return (void *)(intptr_t)-1;
    }
    snprintf(key, sizeof key, "STUB_COM%d", n);
    target = getenv(key);
    if (!target || sscanf(target, "%63[^:]:%d", host, &tcp) != 2) {
        stub_log("CreateFile %s: no device (%s unset)", name, key);
        return (void *)(intptr_t)-1;
    }
    memset(&addr, 0, sizeof addr);
    addr.sin_family = AF_INET;
    addr.sin_port = htons((uint16_t)tcp);
    inet_pton(AF_INET, host, &addr.sin_addr);
    fd = socket(AF_INET, SOCK_STREAM, 0);
    if (fd < 0 || connect(fd, (struct sockaddr *)&addr, sizeof addr) != 0) {
        if (fd >= 0)
            close(fd);
        stub_log("CreateFile %s: no device at %s", name, target);
        return (void *)(intptr_t)-1;
    }
    i = 1;
    setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &i, sizeof i);
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_PORTS && ports[i].used; i++)
        ;
    if (i == MAX_PORTS) {
        pthread_mutex_unlock(&lock);
        close(fd);
        return (void *)(intptr_t)-1;
    }
    memset(&ports[i], 0, sizeof ports[i]);
    ports[i].used = 1;
    ports[i].fd = fd;
    snprintf(ports[i].name, sizeof ports[i].name, "%s", name);
    pthread_mutex_unlock(&lock);
    stub_log("CreateFile %s", name);
    return (void *)(intptr_t)(HANDLE_BASE + i);
}

int CloseHandle(void *h)
{
    port_t *p = port_of(h);
    if (p) {
        stub_log("CloseHandle %s", p->name);
        pthread_mutex_lock(&lock);
        close(p->fd);
        p->used = 0;
        pthread_mutex_unlock(&lock);
    }
    return 1;
}

int SetCommTimeouts(void *h, const uint32_t *t)
{
    port_t *p = port_of(h);
    if (!p)
        return 0;
    memcpy(p->timeouts, t, sizeof p->timeouts);
    return 1;
}

int GetCommTimeouts(void *h, uint32_t *t)
{
    port_t *p = port_of(h);
    if (!p)
        return 0;
    memcpy(t, p->timeouts, sizeof p->timeouts);
    return 1;
}

/* The DCB's BaudRate is the second DWORD. */
int SetCommState(void *h, const uint8_t *dcb)
{
    port_t *p = port_of(h);
    if (!p)
        return 0;
    memcpy(p->dcb, dcb, sizeof p->dcb);
    stub_log("SetCommState %s %u", p->name, *(const uint32_t *)(dcb + 4));
    return send_frame(p, 'B', dcb + 4, 4);
}

int GetCommState(void *h, uint8_t *dcb)
{
    port_t *p = port_of(h);
    if (!p)
        return 0;
    memcpy(dcb + 4, p->dcb + 4, sizeof p->dcb - 4);
    *(uint32_t *)dcb = sizeof p->dcb;
    return 1;
}

int EscapeCommFunction(void *h, uint32_t func)
{
    port_t *p = port_of(h);
    return p && send_frame(p, 'E', &func, 4);
}

/* PURGE_RXCLEAR (8) drops what has arrived; nothing is ever queued for sending. */
int PurgeComm(void *h, uint32_t flags)
{
    port_t *p = port_of(h);
    if (!p)
        return 0;
    if (flags & 8) {
        fill(p, 0);
        p->rxlen = 0;
    }
    return 1;
}

/* Writes the native COMSTAT: flags, cbInQue (bytes waiting), cbOutQue (0). */
int ClearCommError(void *h, uint32_t *errors, uint32_t *comstat)
{
    port_t *p = port_of(h);
    if (!p)
        return 0;
    fill(p, 0);
    if (errors)
        *errors = 0;
    if (comstat) {
        comstat[0] = 0;
        comstat[1] = p->rxlen;
        comstat[2] = 0;
    }
    return 1;
}

int WriteFile(void *h, const uint8_t *buf, uint32_t n, uint32_t *written, void *ovl)
{
    port_t *p = port_of(h);
    if (written)
        *written = 0;
    if (!p || !send_frame(p, 'D', buf, n))
        return 0;
    if (written)
        *written = n;
    return 1;
}

/* COMMTIMEOUTS as on Windows: interval MAXDWORD with no totals returns at once with what is there;
 * otherwise the read ends at n bytes, at multiplier*n+constant ms, or when the gap between bytes
 * passes the interval. No timeouts at all waits for n bytes. */
int ReadFile(void *h, uint8_t *buf, uint32_t n, uint32_t *nread, void *ovl)
{
    port_t *p = port_of(h);
    uint32_t interval, total, got;
    long long deadline, last;
    if (nread)
        *nread = 0;
    if (!p)
        return 0;
    interval = p->timeouts[0];
    total = p->timeouts[1] * n + p->timeouts[2];
    fill(p, 0);
    if (!(interval == 0xffffffffu && total == 0)) {
        deadline = total ? now_ms() + total : -1;
        last = now_ms();
        while (p->rxlen < n) {
            long long t = now_ms(), wait = 50;
            uint32_t before = p->rxlen;
            if (deadline >= 0 && t >= deadline)
                break;
            if (interval && interval != 0xffffffffu && p->rxlen > 0 && t - last >= interval)
                break;
            if (deadline >= 0 && deadline - t < wait)
                wait = deadline - t;
            fill(p, (int)wait);
            if (p->rxlen != before)
                last = now_ms();
        }
    }
    got = p->rxlen < n ? p->rxlen : n;
    memcpy(buf, p->rx, got);
    memmove(p->rx, p->rx + got, p->rxlen - got);
    p->rxlen -= got;
    if (nread)
        *nread = got;
    return 1;
}
