/* Stand-in for the CX adapter's ControlCANFD library (ZCAN API), built as libControlCANFD.so.
 * Serves only the calls CXCANFDAnalyzer and its discovery make. It reports one device (type
 * CXSIM_TYPE, default 41 = 2 channels, USB index 0..CXSIM_COUNT-1, serial CXSIM_SERIAL) and carries
 * the frames of channel CXSIM_CHANNEL (default 0) to the simulated drive over loopback TCP
 * (DRIVESIM_CX_ADDR, default 127.0.0.1:29536; record layout in stubs/DriveSim/Bus.cs). Other
 * channels are a quiet bus. Return 1 = success, handles NULL = failure. */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

typedef struct { uint32_t can_id; uint8_t len, flags; uint8_t data[64]; } ZCANFD_FRAME;
typedef struct { ZCANFD_FRAME frame; uint32_t transmit_type; } ZCAN_TransmitFD_Data;
typedef struct { ZCANFD_FRAME frame; uint64_t timestamp; } ZCAN_ReceiveFD_Data;
typedef struct { uint16_t hw_Version, fw_Version; uint8_t can_Num; char str_Serial_Num[20]; char str_hw_Type[40]; uint16_t reserved[4]; } ZCAN_DEVICE_INFO;
typedef struct { uint32_t can_type; uint8_t filter, mode; } ZCAN_CHANNEL_INIT_CONFIG;
typedef struct { int (*SetValue)(const char *path, const char *value); const char *(*GetValue)(const char *path); } IProperty;

_Static_assert(sizeof(ZCANFD_FRAME) == 72, "frame");
_Static_assert(sizeof(ZCAN_TransmitFD_Data) == 76, "tx");
_Static_assert(sizeof(ZCAN_ReceiveFD_Data) == 80, "rx");
_Static_assert(sizeof(ZCAN_DEVICE_INFO) == 74, "info");
_Static_assert(sizeof(ZCAN_CHANNEL_INIT_CONFIG) == 8, "init");

#define REC 76
#define QCAP 4096

typedef struct Dev Dev;
typedef struct {
    Dev *dev;
    int idx, fd, started;
    uint32_t abit, dbit;
    pthread_t th;
    pthread_mutex_t mu;
    pthread_cond_t cv;
    int head, count;
    ZCAN_ReceiveFD_Data q[QCAP];
} Chan;
struct Dev { uint32_t type, index; int nch; IProperty prop; struct timespec t0; Chan ch[2]; };

static Dev *prop_dev; /* SetValue carries no device: it acts on the device of the last GetIProperty */

static int envi(const char *n, int d) { const char *s = getenv(n); return s && *s ? atoi(s) : d; }

static uint64_t micros(Dev *d)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (uint64_t)(t.tv_sec - d->t0.tv_sec) * 1000000u + (t.tv_nsec - d->t0.tv_nsec) / 1000;
}

static void put32(uint8_t *p, uint32_t v) { p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24; }
static uint32_t get32(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

static int send_all(int fd, const uint8_t *b, int n)
{
    while (n > 0) {
        ssize_t k = send(fd, b, n, MSG_NOSIGNAL);
        if (k <= 0) return 0;
        b += k; n -= k;
    }
    return 1;
}

static void *rx_thread(void *arg)
{
    Chan *c = arg;
    uint8_t r[REC];
    for (;;) {
        int got = 0;
        while (got < REC) {
            ssize_t k = recv(c->fd, r + got, REC - got, 0);
            if (k <= 0) return NULL;
            got += k;
        }
        if (r[0] != 'F') continue;
        pthread_mutex_lock(&c->mu);
        if (c->count == QCAP) { c->head = (c->head + 1) % QCAP; c->count--; }
        ZCAN_ReceiveFD_Data *e = &c->q[(c->head + c->count) % QCAP];
        memset(e, 0, sizeof *e);
        e->frame.can_id = get32(r + 4);
        e->frame.flags = r[1];
        e->frame.len = r[2] > 64 ? 64 : r[2];
        memcpy(e->frame.data, r + 12, 64);
        e->timestamp = micros(c->dev);
        c->count++;
        pthread_cond_signal(&c->cv);
        pthread_mutex_unlock(&c->mu);
    }
}

static int connect_sim(void)
{
    const char *a = getenv("DRIVESIM_CX_ADDR");
    char host[64] = "127.0.0.1";
    int port = 29536;
    if (a && *a) {
        const char *colon = strrchr(a, ':');
        if (colon && colon - a < (int)sizeof host) { memcpy(host, a, colon - a); host[colon - a] = 0; port = atoi(colon + 1); }
    }
    struct sockaddr_in sa = { .sin_family = AF_INET, .sin_port = htons(port) };
    if (inet_pton(AF_INET, host, &sa.sin_addr) != 1) return -1;
    int fd = socket(AF_INET, SOCK_STREAM, 0);
    if (fd < 0) return -1;
    if (connect(fd, (struct sockaddr *)&sa, sizeof sa) != 0) { close(fd); return -1; }
    int one = 1;
    setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
    return fd;
}

void *ZCAN_OpenDevice(uint32_t device_type, uint32_t device_index, uint32_t reserved)
{
    (void)reserved;
    if (device_type != (uint32_t)envi("CXSIM_TYPE", 41) || device_index >= (uint32_t)envi("CXSIM_COUNT", 1))
        return NULL;
    Dev *d = calloc(1, sizeof *d);
    d->type = device_type;
    d->index = device_index;
    d->nch = device_type == 41 ? 2 : 1;
    clock_gettime(CLOCK_MONOTONIC, &d->t0);
    for (int i = 0; i < 2; i++) {
        Chan *c = &d->ch[i];
        c->dev = d; c->idx = i; c->fd = -1;
        c->abit = 1000000; c->dbit = 5000000;
        pthread_mutex_init(&c->mu, NULL);
        pthread_cond_init(&c->cv, NULL);
    }
    return d;
}

uint32_t ZCAN_ResetCAN(void *channel)
{
    Chan *c = channel;
    if (!c) return 0;
    if (c->started && c->fd >= 0) {
        shutdown(c->fd, SHUT_RDWR);
        pthread_join(c->th, NULL);
        close(c->fd);
    }
    c->fd = -1;
    c->started = 0;
    pthread_mutex_lock(&c->mu);
    c->head = c->count = 0;
    pthread_mutex_unlock(&c->mu);
    return 1;
}

uint32_t ZCAN_CloseDevice(void *device)
{
    Dev *d = device;
    if (!d) return 0;
    for (int i = 0; i < 2; i++) ZCAN_ResetCAN(&d->ch[i]);
    if (prop_dev == d) prop_dev = NULL;
    free(d);
    return 1;
}

uint32_t ZCAN_GetDeviceInf(void *device, ZCAN_DEVICE_INFO *info)
{
    Dev *d = device;
    if (!d || !info) return 0;
    memset(info, 0, sizeof *info);
    info->hw_Version = 0x0101;
    info->fw_Version = 0x0102;
    info->can_Num = (uint8_t)d->nch;
    const char *sn = getenv("CXSIM_SERIAL");
    snprintf(info->str_Serial_Num, sizeof info->str_Serial_Num, "%s%u", sn && *sn ? sn : "CXSIM000", d->index + 1);
    snprintf(info->str_hw_Type, sizeof info->str_hw_Type, "%s",
             d->type == 41 ? "USBCANFD-200U" : d->type == 42 ? "USBCANFD-100U" : d->type == 43 ? "USBCANFD-MINI" : "USBCANFD");
    return 1;
}

static int set_value(const char *path, const char *value)
{
    Dev *d = prop_dev;
    if (!d || !path || !value) return 0;
    char *end;
    long ch = strtol(path, &end, 10);
    if (end == path || *end != '/' || ch < 0 || ch >= d->nch) return 0;
    const char *key = end + 1;
    long v = atol(value);
    if (!strcmp(key, "canfd_abit_baud_rate")) { if (v <= 0) return 0; d->ch[ch].abit = v; }
    else if (!strcmp(key, "canfd_dbit_baud_rate")) { if (v <= 0) return 0; d->ch[ch].dbit = v; }
    else if (!strcmp(key, "canfd_standard")) { if (v != 0 && v != 1) return 0; }
    return 1; /* filter_* and other settings: accepted */
}

static const char *get_value(const char *path) { (void)path; return ""; }

void *GetIProperty(void *device)
{
    Dev *d = device;
    if (!d) return NULL;
    d->prop.SetValue = set_value;
    d->prop.GetValue = get_value;
    prop_dev = d;
    return &d->prop;
}

void *ZCAN_InitCAN(void *device, uint32_t can_index, ZCAN_CHANNEL_INIT_CONFIG *cfg)
{
    Dev *d = device;
    if (!d || !cfg || can_index >= (uint32_t)d->nch || cfg->can_type != 1) return NULL;
    return &d->ch[can_index];
}

uint32_t ZCAN_StartCAN(void *channel)
{
    Chan *c = channel;
    if (!c) return 0;
    if (c->started) return 1;
    c->fd = c->idx == envi("CXSIM_CHANNEL", 0) ? connect_sim() : -1;
    if (c->fd >= 0) {
        uint8_t r[REC] = { 'C' };
        put32(r + 4, c->abit);
        put32(r + 8, c->dbit);
        if (!send_all(c->fd, r, REC)) { close(c->fd); c->fd = -1; }
        else pthread_create(&c->th, NULL, rx_thread, c);
    }
    c->started = 1;
    return 1;
}

uint32_t ZCAN_TransmitFD(void *channel, ZCAN_TransmitFD_Data *data, uint32_t len)
{
    Chan *c = channel;
    if (!c || !c->started || !data) return 0;
    for (uint32_t i = 0; i < len; i++) {
        if (c->fd < 0) continue; /* nothing on this bus */
        uint8_t r[REC] = { 'F' };
        r[1] = data[i].frame.flags;
        r[2] = data[i].frame.len > 64 ? 64 : data[i].frame.len;
        put32(r + 4, data[i].frame.can_id);
        memcpy(r + 12, data[i].frame.data, r[2]);
        if (!send_all(c->fd, r, REC)) return i;
    }
    return len;
}

uint32_t ZCAN_GetReceiveNum(void *channel, uint8_t type)
{
    Chan *c = channel;
    if (!c || type != 1) return 0;
    pthread_mutex_lock(&c->mu);
    uint32_t n = c->count;
    pthread_mutex_unlock(&c->mu);
    return n;
}

uint32_t ZCAN_ReceiveFD(void *channel, ZCAN_ReceiveFD_Data *out, uint32_t len, int wait_time)
{
    Chan *c = channel;
    if (!c || !out) return 0;
    pthread_mutex_lock(&c->mu);
    if (c->count == 0 && wait_time != 0) {
        struct timespec t;
        clock_gettime(CLOCK_REALTIME, &t);
        long ms = wait_time < 0 ? 3600000L : wait_time;
        t.tv_sec += ms / 1000;
        t.tv_nsec += (ms % 1000) * 1000000L;
        if (t.tv_nsec >= 1000000000L) { t.tv_sec++; t.tv_nsec -= 1000000000L; }
        while (c->count == 0 && pthread_cond_timedwait(&c->cv, &c->mu, &t) == 0) {}
    }
    uint32_t n = 0;
    while (n < len && c->count > 0) {
        out[n++] = c->q[c->head];
        c->head = (c->head + 1) % QCAP;
        c->count--;
    }
    pthread_mutex_unlock(&c->mu);
    return n;
}
