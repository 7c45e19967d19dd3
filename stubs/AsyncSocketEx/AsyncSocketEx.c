/*
 * Stand-in for the maker's native AsyncSocketEx.dll (not available here): a small TCP client
 * library with only the entry points that ContactCenter.AsyncSocketEx reaches from the back end.
 * Built by gcc into libAsyncSocketEx.so, which Mono loads for DllImport("AsyncSocketEx.dll").
 *
 * Wire framing, shared with stubs/TalvavanServer:
 *   frame   = header payload
 *   header  = <payload length in bytes, decimal> TAB <command> { TAB <field> } LF   (UTF-8)
 *   payload = that many raw bytes (0 for a text command)
 * Fields hold no TAB or LF; text that may hold them goes through GetSafeString, which maps each
 * control character c (below 0x20) to U+0080 + c, one character for one.
 * Handlers get the fields after the command. Callbacks run on the thread that calls PumpMessages.
 * The greeting "STARTS <server time in seconds since 1970>" also sets the time offset.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <errno.h>
#include <unistd.h>
#include <time.h>
#include <poll.h>
#include <pthread.h>
#include <netdb.h>
#include <sys/socket.h>
#include <netinet/in.h>
#include <netinet/tcp.h>

typedef uint16_t wchar16;
typedef void (*event_wrapper)(void *actual, int32_t code);
typedef void (*text_wrapper)(void *actual, char **pars, uint32_t size);
typedef void (*data_wrapper)(void *actual, char **pars, uint32_t size, int32_t overhead, int32_t received, int32_t *follows);

enum { VERIFY_NONE = 0, VERIFY_MINIMUM = 1, VERIFY_COUNTS = 2 };

typedef struct handler {
    char *command;
    int is_data, verify, ncounts, *counts;
    void *wrapper, *actual;
    struct handler *next;
} handler;

typedef struct sock {
    int fd, connected, last_error, dead, removed;
    int time_offset;
    unsigned char *buf;
    size_t len, cap;
    pthread_mutex_t lock;       /* handlers and sending */
    handler *handlers;
    event_wrapper closed_wrapper;
    void *closed_actual;
    struct sock *next;
} sock;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_mutex_t g_pump = PTHREAD_MUTEX_INITIALIZER;   /* one pump at a time */
static sock *g_socks = NULL;

/* UTF-16 (as Mono passes LPWStr) to a new UTF-8 string. */
static char *to_utf8(const wchar16 *s)
{
    size_t n = 0, o = 0;
    while (s && s[n]) n++;
    char *out = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
            out[o++] = 0xF0 | (c >> 18); out[o++] = 0x80 | ((c >> 12) & 0x3F);
            out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F);
        } else if (c < 0x80) out[o++] = c;
        else if (c < 0x800) { out[o++] = 0xC0 | (c >> 6); out[o++] = 0x80 | (c & 0x3F); }
        else { out[o++] = 0xE0 | (c >> 12); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
    }
    out[o] = 0;
    return out;
}

/* Writes UTF-16 text as UTF-8 into out, never past size bytes, cutting only between characters. */
static void write_utf8(const wchar16 *s, size_t n, char *out, int32_t size)
{
    size_t o = 0;
    if (size <= 0) return;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        unsigned char tmp[4];
        int k = 0;
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
            tmp[k++] = 0xF0 | (c >> 18); tmp[k++] = 0x80 | ((c >> 12) & 0x3F);
            tmp[k++] = 0x80 | ((c >> 6) & 0x3F); tmp[k++] = 0x80 | (c & 0x3F);
        } else if (c < 0x80) tmp[k++] = c;
        else if (c < 0x800) { tmp[k++] = 0xC0 | (c >> 6); tmp[k++] = 0x80 | (c & 0x3F); }
        else { tmp[k++] = 0xE0 | (c >> 12); tmp[k++] = 0x80 | ((c >> 6) & 0x3F); tmp[k++] = 0x80 | (c & 0x3F); }
        if (o + k + 1 > (size_t)size) break;
        memcpy(out + o, tmp, k);
        o += k;
        if (k == 4) i++;
    }
    out[o] = 0;
}

static size_t wlen(const wchar16 *s)
{
    size_t n = 0;
    while (s && s[n]) n++;
    return n;
}

void *New(void)
{
    sock *s = calloc(1, sizeof(sock));
    s->fd = -1;
    s->time_offset = INT32_MIN;
    pthread_mutex_init(&s->lock, NULL);
    pthread_mutex_lock(&g_lock);
    s->next = g_socks;
    g_socks = s;
    pthread_mutex_unlock(&g_lock);
    return s;
}

int Create(sock *s, uint32_t port)
{
    (void)port;
    if (s->fd < 0) s->fd = socket(AF_INET, SOCK_STREAM, 0);
    if (s->fd < 0) { s->last_error = errno; return 0; }
    return 1;
}

static void close_socket(sock *s)
{
    if (s->fd >= 0) close(s->fd);
    s->fd = -1;
    s->connected = 0;
    s->len = 0;
}

/* The object is freed by the next PumpMessages, so a callback may delete its own socket. */
void Delete(sock *s)
{
    pthread_mutex_lock(&s->lock);
    close_socket(s);
    s->dead = 1;
    pthread_mutex_unlock(&s->lock);
}

int Connect(sock *s, const wchar16 *host, uint32_t port)
{
    if (s->connected) return s->last_error = 10056;    /* already connected */
    if (s->fd < 0 && !Create(s, 0)) return s->last_error;
    char *h = to_utf8(host), p[16];
    struct addrinfo hints = { 0 }, *res = NULL;
    hints.ai_family = AF_INET;
    hints.ai_socktype = SOCK_STREAM;
    snprintf(p, sizeof p, "%u", port);
    int rc = getaddrinfo(h, p, &hints, &res);
    free(h);
    if (rc != 0) return s->last_error = 11001;          /* host not found */
    rc = connect(s->fd, res->ai_addr, res->ai_addrlen);
    freeaddrinfo(res);
    if (rc != 0) {
        s->last_error = errno == ECONNREFUSED ? 10061 : 10060;
        close_socket(s);
        return s->last_error;
    }
    int one = 1;
    setsockopt(s->fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
    s->connected = 1;
    s->last_error = 0;
    return 0;
}

void Disconnect(sock *s)
{
    pthread_mutex_lock(&s->lock);
    close_socket(s);
    pthread_mutex_unlock(&s->lock);
}

int IsConnected(sock *s) { return s->connected ? 1 : 0; }

int GetLastSocketError(sock *s) { return s->last_error; }

int GetTimeOffset(sock *s) { return s->time_offset; }

void SendText(sock *s, const wchar16 *text)
{
    char *t = to_utf8(text);
    size_t n = strlen(t), done = 0;
    pthread_mutex_lock(&s->lock);
    while (s->connected && done < n) {
        ssize_t w = send(s->fd, t + done, n - done, MSG_NOSIGNAL);
        if (w <= 0) { s->last_error = 10054; break; }
        done += w;
    }
    pthread_mutex_unlock(&s->lock);
    free(t);
}

void SetClosedHandler(sock *s, event_wrapper wrapper, void *actual)
{
    s->closed_wrapper = wrapper;
    s->closed_actual = actual;
}

static void add_handler(sock *s, const wchar16 *command, int verify, const int *counts, int ncounts, void *wrapper, void *actual, int is_data)
{
    char *cmd = to_utf8(command);
    pthread_mutex_lock(&s->lock);
    handler *h = s->handlers;
    while (h && strcmp(h->command, cmd) != 0) h = h->next;
    if (h) { free(cmd); free(h->counts); }
    else { h = calloc(1, sizeof(handler)); h->command = cmd; h->next = s->handlers; s->handlers = h; }
    h->is_data = is_data;
    h->verify = verify;
    h->ncounts = ncounts;
    h->counts = malloc(sizeof(int) * (ncounts > 0 ? ncounts : 1));
    if (ncounts > 0) memcpy(h->counts, counts, sizeof(int) * ncounts);
    h->wrapper = wrapper;
    h->actual = actual;
    pthread_mutex_unlock(&s->lock);
}

void AddReceiveTextHandler(sock *s, const wchar16 *command, int verify, const int *counts, int ncounts, void *wrapper, void *actual)
{
    add_handler(s, command, verify, counts, ncounts, wrapper, actual, 0);
}

void AddReceiveDataHandler(sock *s, const wchar16 *command, int verify, const int *counts, int ncounts, void *wrapper, void *actual)
{
    add_handler(s, command, verify, counts, ncounts, wrapper, actual, 1);
}

/* Only valid inside a data handler: removes bytes from the front of the receive buffer. */
void RemoveCommandFromBuffer(sock *s, uint32_t length)
{
    if (length > s->len) length = s->len;
    memmove(s->buf, s->buf + length, s->len - length);
    s->len -= length;
    s->removed = 1;
}

void *GetData(sock *s, uint32_t offset) { return s->buf + offset; }

static int verified(handler *h, int n)
{
    if (h->verify == VERIFY_MINIMUM) return h->ncounts == 0 || n >= h->counts[0];
    if (h->verify == VERIFY_COUNTS) {
        for (int i = 0; i < h->ncounts; i++)
            if (h->counts[i] == n) return 1;
        return 0;
    }
    return 1;
}

/* Dispatches one complete frame at the front of the buffer; returns 0 while it is incomplete. */
static int dispatch_frame(sock *s)
{
    unsigned char *lf = memchr(s->buf, '\n', s->len);
    if (!lf) return 0;
    size_t overhead = lf - s->buf + 1;
    long payload = strtol((char *)s->buf, NULL, 10);
    if (payload < 0 || s->len < overhead + payload) return 0;

    char *line = malloc(overhead);
    memcpy(line, s->buf, overhead - 1);
    line[overhead - 1] = 0;
    int nf = 1;
    for (char *c = line; *c; c++) if (*c == '\t') nf++;
    char **f = malloc(sizeof(char *) * nf);
    nf = 0;
    for (char *tok = line, *tab; tok; tok = tab ? tab + 1 : NULL) {
        tab = strchr(tok, '\t');
        if (tab) *tab = 0;
        f[nf++] = tok;
    }
    s->removed = 0;
    if (nf >= 2) {
        const char *cmd = f[1];
        if (strcmp(cmd, "STARTS") == 0 && nf >= 3)
            s->time_offset = (int)(strtoll(f[2], NULL, 10) - (long long)time(NULL));
        pthread_mutex_lock(&s->lock);
        handler *h = s->handlers;
        while (h && strcmp(h->command, cmd) != 0) h = h->next;
        handler copy = h ? *h : (handler){ 0 };
        int ok = h && verified(h, nf - 2);
        pthread_mutex_unlock(&s->lock);
        if (ok) {
            if (copy.is_data) {
                int32_t follows = 0;
                ((data_wrapper)copy.wrapper)(copy.actual, f + 2, nf - 2, (int32_t)overhead, (int32_t)payload, &follows);
                if (follows && !s->removed) { free(f); free(line); return 0; }
            } else
                ((text_wrapper)copy.wrapper)(copy.actual, f + 2, nf - 2);
        }
    }
    if (!s->removed && s->fd >= 0) RemoveCommandFromBuffer(s, overhead + payload);
    free(f);
    free(line);
    return s->fd >= 0;
}

static void pump(sock *s)
{
    struct pollfd p = { s->fd, POLLIN, 0 };
    while (s->connected && poll(&p, 1, 0) > 0) {
        if (s->cap - s->len < 65536) {
            s->cap = s->cap ? s->cap * 2 : 131072;
            s->buf = realloc(s->buf, s->cap);
        }
        ssize_t r = recv(s->fd, s->buf + s->len, s->cap - s->len, 0);
        if (r <= 0) {
            close_socket(s);
            if (s->closed_wrapper) s->closed_wrapper(s->closed_actual, r == 0 ? 0 : 10054);
            return;
        }
        s->len += r;
        while (s->connected && dispatch_frame(s)) ;
    }
}

/* Waits up to 10 ms for input, then runs the handlers of every complete frame received. */
void PumpMessages(void)
{
    pthread_mutex_lock(&g_pump);
    pthread_mutex_lock(&g_lock);
    int n = 0;
    for (sock *s = g_socks; s; s = s->next) n++;
    sock **list = malloc(sizeof(sock *) * (n + 1));
    struct pollfd *fds = malloc(sizeof(struct pollfd) * (n + 1));
    n = 0;
    for (sock *s = g_socks; s; s = s->next)
        if (!s->dead && s->connected) { list[n] = s; fds[n].fd = s->fd; fds[n].events = POLLIN; n++; }
    pthread_mutex_unlock(&g_lock);

    if (n == 0) usleep(10000);
    else if (poll(fds, n, 10) > 0)
        for (int i = 0; i < n; i++) if (!list[i]->dead) pump(list[i]);
    free(fds);
    free(list);

    pthread_mutex_lock(&g_lock);
    for (sock **pp = &g_socks; *pp;) {
        sock *s = *pp;
        if (!s->dead) { pp = &s->next; continue; }
        *pp = s->next;
        for (handler *h = s->handlers, *nx; h; h = nx) { nx = h->next; free(h->command); free(h->counts); free(h); }
        free(s->buf);
        pthread_mutex_destroy(&s->lock);
        free(s);
    }
    pthread_mutex_unlock(&g_lock);
    pthread_mutex_unlock(&g_pump);
}

/* Control characters c become U+0080 + c, so the text holds no TAB or LF; one character for one. */
void GetSafeString(const wchar16 *text, char *out, int32_t size)
{
    size_t n = wlen(text);
    wchar16 *safe = malloc(sizeof(wchar16) * (n + 1));
    for (size_t i = 0; i < n; i++) safe[i] = text[i] < 0x20 ? 0x80 + text[i] : text[i];
    write_utf8(safe, n, out, size);
    free(safe);
}

/* Each character is mixed with a running key and written as four hex digits. */
void EncryptString(const wchar16 *text, char *out, int32_t size)
{
    static const char hex[] = "0123456789ABCDEF";
    uint32_t key = 0x5EED;
    int32_t o = 0;
    for (size_t i = 0; text && text[i] && o + 5 <= size; i++) {
        key = (key * 31 + 0x3C6F) & 0xFFFF;
        uint32_t v = (text[i] ^ key) & 0xFFFF;
        for (int k = 3; k >= 0; k--) out[o++] = hex[(v >> (k * 4)) & 0xF];
        key ^= text[i];
    }
    if (size > 0) out[o] = 0;
}
