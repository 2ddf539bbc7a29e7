/* Stand-in for the Windows HID stack under Mono on Linux: hid.dll (HidD_*, HidP_GetCaps),
 * setupapi.dll (SetupDi* listing of HID device paths), kernel32.dll CreateFile and user32.dll
 * PeekMessage, as the program's Hid, DeviceManagement, FileIO and Common classes call them.
 * Behind it sits a table of simulated devices, each with its flash in a file: an SK5211
 * keyboard-controller chip on USB (protocol USB_SK52XX_SHARED_BOOT), and an SK5210 adapter that
 * relays PS/2 commands in feature reports to one PS/2 keyboard chip (device id 0x0E01). Not
 * product code: GenericHid.exe.config maps those DLLs to this library (see build.sh).
 *   HIDSTUB_FLASH      flash file of the USB chip (default $TMPDIR/hidstub-sk5211.bin), made when absent
 *   HIDSTUB_NO_CHIP    set to anything but "" or "0": the USB chip is not attached
 *   HIDSTUB_SETTING_IN_APP  set likewise when the flash file is made: its setting area lies in the app area
 *   HIDSTUB_SK51       1: the USB chip is an SK51-family chip; 2: one that refuses every block commit
 *   HIDSTUB_PS2_FLASH  flash file of the PS/2 chip (default $TMPDIR/hidstub-ps2kbd.bin), made when absent
 *   HIDSTUB_NO_PS2     set to anything but "" or "0": the PS/2 adapter is not attached
 *   HIDSTUB_PS2_BAD_PAGE  number of a PS/2 flash page whose reads fail */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

/* A simulated device. Report buffers start with the report ID byte, as on Windows. */
typedef struct Dev Dev;
struct Dev {
    const char *path;
    unsigned short vid, pid, version, usage_page, usage, in_len, out_len, feature_len;
    int (*present)(void);
    int (*set_feature)(Dev *d, const unsigned char *r, int n, int master); /* master: input reports go there, or -1 */
    int (*get_feature)(Dev *d, unsigned char *r, int n);
    void (*output)(Dev *d, const unsigned char *r, int n); /* an output report (NULL: none) */
    long pending; /* output-report bytes the device still waits for; the next command waits for them */
};

/* ---- Mono: a handle that Mono's own FileStream accepts (File.Open through the embedding API) */
typedef void *P;
extern P mono_get_corlib(void), mono_method_desc_new(const char *, int), mono_domain_get(void),
    mono_method_desc_search_in_image(P, P), mono_string_new(P, const char *),
    mono_runtime_invoke(P, P, void **, P *), mono_object_unbox(P);
extern unsigned mono_gchandle_new(P, int);
extern void mono_gchandle_free(unsigned);

static P method(const char *desc) { return mono_method_desc_search_in_image(mono_method_desc_new(desc, 1), mono_get_corlib()); }

static intptr_t mono_open(const char *path)
{
    static P open, get_sh, get_h, suppress, invalidate;
    if (!open) {
        open = method("System.IO.File:Open(string,System.IO.FileMode,System.IO.FileAccess,System.IO.FileShare)");
        get_sh = method("System.IO.FileStream:get_SafeFileHandle()");
        get_h = method("System.Runtime.InteropServices.SafeHandle:DangerousGetHandle()");
        suppress = method("System.GC:SuppressFinalize(object)");
        invalidate = method("System.Runtime.InteropServices.SafeHandle:SetHandleAsInvalid()");
    }
    int mode = 3, access = 3, share = 3; /* Open, ReadWrite, ReadWrite */
    P exc = NULL, args[] = { mono_string_new(mono_domain_get(), path), &mode, &access, &share };
    P fs = mono_runtime_invoke(open, NULL, args, &exc);
    if (exc || !fs) return -1;
    unsigned pin = mono_gchandle_new(fs, 1);
    P sh = mono_runtime_invoke(get_sh, fs, NULL, NULL);
    intptr_t h = *(intptr_t *)mono_object_unbox(mono_runtime_invoke(get_h, sh, NULL, NULL));
    /* The program's SafeFileHandle owns the handle now: this FileStream must never close it. */
    P fs_arg[] = { fs };
    mono_runtime_invoke(suppress, NULL, fs_arg, NULL);
    mono_runtime_invoke(invalidate, sh, NULL, NULL);
    mono_gchandle_free(pin);
    return h;
}

/* ---- The SK5211 chip. Flash addresses here are bytes; the commands carry word addresses. */
enum { FLASH = 0x4000, PAGE = 64, HDR = 80, HDR_LEN = 36, BOOT_END = 0x0FFF, APP = 0x1000, APP_END = 0x37FF,
       SET = 0x3800, SET_END = 0x3BFF, MFR = 0x3C00, MFR_END = 0x3C7F, SIG = 0x3F80, PART = 0x5211 };
static unsigned char *fl, reply[64];
static int boot_mode, unlocked;
static long wr, last_s, last_e;

static void put16(unsigned char *p, unsigned v) { p[0] = v & 0xFF; p[1] = v >> 8 & 0xFF; }

static unsigned sum16(long s, long e)
{
    unsigned v = 0;
    for (long a = s; a <= e; a++) v += fl[a];
    return v & 0xFFFF;
}

/* A valid layout: the header at byte 80 (fields are little-endian word addresses, then the page
 * size in words and the part, BCD version and revision at 28..32; its last two bytes are the
 * 16-bit sum of the bytes before them), an app image with the same info at 28..32, a signature.
 * With HIDSTUB_SETTING_IN_APP the header puts the setting area inside the app area, at 0x3000. */
static void format_flash(void)
{
    const char *in_app = getenv("HIDSTUB_SETTING_IN_APP");
    long set = in_app && *in_app && strcmp(in_app, "0") ? 0x3000 : SET;
    const unsigned short words[] = { 0, (HDR + HDR_LEN - 1) / 2, 0, BOOT_END / 2, set / 2, (set + SET_END - SET) / 2,
        APP / 2, APP_END / 2, MFR / 2, MFR_END / 2, 0, 0, SIG / 2, PAGE / 2 };
    memset(fl, 0xFF, FLASH);
    memset(fl + HDR, 0, HDR_LEN);
    for (int i = 0; i < 14; i++) put16(fl + HDR + 2 * i, words[i]);
    for (int i = 0; i < 2; i++) {
        unsigned char *info = fl + (i ? APP : HDR) + 28;
        put16(info, PART), put16(info + 2, 0x0100), info[4] = 1; /* version 1.00, revision 1 */
    }
    put16(fl + HDR + HDR_LEN - 2, sum16(HDR, HDR + HDR_LEN - 3));
    put16(fl + SIG, 0x5A);
}

/* A flash file, mapped anew whenever its path (env, else $TMPDIR/name) or the file changes.
 * map_flash gives -1 on failure, 0 for the same mapping, 1 for a new one, 2 for a new file. */
typedef struct { const char *env, *name; long size; unsigned char *p; char path[4096]; ino_t ino; } Flash;

static int map_flash(Flash *f)
{
    char def[4096];
    const char *p = getenv(f->env), *t = getenv("TMPDIR");
    if (!p || !*p) snprintf(def, sizeof def, "%s/%s", t && *t ? t : "/tmp", f->name), p = def;
    struct stat st;
    if (f->p && !strcmp(p, f->path) && !stat(p, &st) && st.st_ino == f->ino) return 0;
    if (f->p) munmap(f->p, f->size), f->p = NULL;
    int fd = open(p, O_RDWR | O_CREAT, 0644);
    if (fd < 0 || fstat(fd, &st) || (st.st_size != f->size && ftruncate(fd, f->size))) {
        if (fd >= 0) close(fd);
        return -1;
    }
    P m = mmap(NULL, f->size, PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
    close(fd);
    if (m == MAP_FAILED) return -1;
    f->p = m;
    snprintf(f->path, sizeof f->path, "%s", p);
    f->ino = st.st_ino;
    return st.st_size != f->size ? 2 : 1;
}

static Flash usb_flash = { "HIDSTUB_FLASH", "hidstub-sk5211.bin", FLASH };

static unsigned char *flash(void)
{
    int k = map_flash(&usb_flash);
    if ((fl = usb_flash.p) && k == 2) format_flash();
    return fl;
}

static int attached(const char *var)
{
    const char *s = getenv(var);
    return !s || !*s || !strcmp(s, "0");
}

static int chip_present(void) { return attached("HIDSTUB_NO_CHIP"); }

static int writen(int fd, const unsigned char *b, int n)
{
    for (int k; n > 0; b += k, n -= k)
        if ((k = write(fd, b, n)) < 0) {
            if (errno != EINTR) return -1;
            k = 0;
        }
    return 0;
}

/* With HIDSTUB_SK51 (1, or 2: it refuses every block commit) the chip is an SK51-family chip: part
 * 0x5101, feature reports only, its setting area (the same bytes in the same flash file) in 128-byte
 * blocks that move through a temp buffer. Commands in c: 0x80 reset, 0x81 info, 0x82 'S' 'k' block
 * op (c[5]: 0 info, 1 temp buffer to block, 2 block to temp buffer; both set the pointer to 0),
 * 0x83 set the temp buffer write pointer, 0x84 length and data at the pointer, 0x85 length and
 * offset to read; 0x83 and 0x84 answer with the pointer. Status 4: the block was not written. */
enum { B51 = 128, PART51 = 0x5101 };
static unsigned char tb[B51];
static int tb_at;

static int sk51(void)
{
    const char *s = getenv("HIDSTUB_SK51");
    return s && *s ? atoi(s) : 0;
}

static void sk51_command(const unsigned char *c, int n)
{
    long at = c[3] * (long)B51;
    switch (c[0]) {
    case 0x80: break;
    case 0x81: put16(reply + 1, PART51), reply[3] = 100, reply[4] = 1; break;
    case 0x82:
        if (c[1] != 'S' || c[2] != 'k' || c[5] > 2 || at >= FLASH) reply[0] = 3;
        else if (c[5] == 0) reply[1] = B51 / 8, put16(reply + 2, SET / B51), reply[4] = (SET_END + 1 - SET) / B51;
        else if (tb_at = 0, c[5] == 2) memcpy(tb, fl + at, B51);
        else if (at < SET || at > SET_END || sk51() == 2) reply[0] = 4;
        else memcpy(fl + at, tb, B51);
        break;
    case 0x83:
        if (c[1] >= B51) reply[0] = 3;
        else reply[1] = tb_at = c[1];
        break;
    case 0x84:
        if (tb_at + c[1] > B51 || c[1] > n - 3) reply[0] = 3;
        else memcpy(tb + tb_at, c + 2, c[1]), reply[1] = tb_at += c[1];
        break;
    case 0x85:
        if (c[2] + c[1] > B51 || c[1] > n - 2) reply[0] = 3;
        else memcpy(reply + 1, tb + c[2], c[1]);
        break;
    default:
        reply[0] = 6;
    }
}

/* Command in r[1..]: opcode, start word (16 bits), end word (32 bits). The reply's byte 0 is the
 * status: 0 ok, 1 invalid address, 2 wrong password, 3 invalid parameter, 5 read error, 6 unknown. */
static int chip_set_feature(Dev *d, const unsigned char *r, int n, int master)
{
    const unsigned char *c = r + 1;
    long s = (c[1] | c[2] << 8) * 2L, e = (c[3] | c[4] << 8 | c[5] << 16 | (long)c[6] << 24) * 2L + 1;
    int in_range = s <= e && e < FLASH, writable = in_range && s > BOOT_END; /* boot area is locked */
    memset(reply, 0, sizeof reply);
    if (!flash()) { reply[0] = 5; return 1; }
    if (sk51()) { sk51_command(c, n); return 1; }
    switch (c[0]) {
    case 0x80: /* reset: 0 power-on (app code, if signed), 1 or 2 boot code */
        boot_mode = c[1] != 0 || fl[SIG] != 0x5A;
        unlocked = 0;
        break;
    case 0x81: /* device info: part, BCD version, revision of the running code; mode bit 0 = boot */
        put16(reply + 1, PART);
        memcpy(reply + 3, fl + (boot_mode ? HDR : APP) + 30, 3);
        reply[6] = boot_mode;
        break;
    case 0x82: /* status: no operation running, last operation's word range */
        reply[2] = 0x52;
        put16(reply + 3, last_s / 2);
        put16(reply + 5, last_e / 2);
        put16(reply + 7, last_e / 2 >> 16);
        break;
    case 0x83: /* password */
        unlocked = c[1] == 0x0D && c[2] == 0xC3;
        reply[0] = unlocked ? 0 : 2;
        break;
    case 0x84: /* erase */
    case 0x85: /* write address; the page data follows in output reports */
        reply[0] = !unlocked ? 2 : !writable ? 1 : 0;
        if (reply[0]) break;
        last_s = s, last_e = e;
        if (c[0] == 0x84) memset(fl + s, 0xFF, e - s + 1);
        else wr = s, d->pending = e - s + 1;
        break;
    case 0x86: /* read address; the data goes back in input reports */
        if (!in_range || master < 0) { reply[0] = master < 0 ? 5 : 1; break; }
        last_s = s, last_e = e;
        for (long a = s; a <= e; a += d->in_len - 1) {
            unsigned char in[256] = { 0 };
            long k = e - a + 1 < d->in_len - 1 ? e - a + 1 : d->in_len - 1;
            memcpy(in + 1, fl + a, k);
            if (writen(master, in, d->in_len)) { reply[0] = 5; break; }
        }
        break;
    case 0x88: { /* checksum of an area: 0 header, 1 boot, 2 setting (where the header puts it), 3 app, 4 mfr */
        const long area[5][2] = { { HDR, HDR + HDR_LEN - 3 }, { 0, BOOT_END },
            { (fl[HDR + 8] | fl[HDR + 9] << 8) * 2L, (fl[HDR + 10] | fl[HDR + 11] << 8) * 2L + 1 },
            { APP, APP_END }, { MFR, MFR_END } };
        if (c[1] > 4) { reply[0] = 3; break; }
        unsigned v = sum16(area[c[1]][0], area[c[1]][1]);
        if (c[1] == 3) /* the chip keeps the app checksum at the app's end - 2, outside the sum */
            put16(fl + APP_END - 2, v = (v - fl[APP_END - 2] - fl[APP_END - 1]) & 0xFFFF);
        reply[1] = 1; /* verified */
        put16(reply + 2, v);
        break;
    }
    default:
        reply[0] = 6;
    }
    return 1;
}

static int chip_get_feature(Dev *d, unsigned char *r, int n)
{
    memcpy(r + 1, reply, n - 1 < (int)sizeof reply ? n - 1 : (int)sizeof reply);
    return 1;
}

static void chip_output(Dev *d, const unsigned char *r, int n)
{
    long k = d->pending < n - 1 ? d->pending : n - 1;
    if (!fl || k <= 0) return;
    memcpy(fl + wr, r + 1, k);
    wr += k, d->pending -= k;
}

/* ---- The SK5210 adapter and its PS/2 keyboard chip. A feature report to the adapter holds
 * [1] relay opcode 0x8B, [2] command length, [3] reply length, [4] PS/2 wait, [5..] the command;
 * the report read back holds [1] status (0 ok, 3 bad request, 5 no flash, 6 unknown opcode,
 * 7 the keyboard refused the command), [2] reply length, [3..] the reply. The chip's flash has
 * 64-byte pages: boot pages 0..3 (info at 0x24: part, version, revision, page size, app page,
 * manufacturer page, manufacturer length), app pages 4..35 (info at 0x840: part, version,
 * revision), manufacturer data at page 36. Flash writes are taken only in boot mode, and not to
 * the boot pages. */
enum { KB_FLASH = 0x1000, KB_PAGE = 64, KB_APP = 4, KB_MFR = 36, KB_MFR_LEN = 128, KB_PART = 0x7106 };
static Flash kb_flash = { "HIDSTUB_PS2_FLASH", "hidstub-ps2kbd.bin", KB_FLASH };
static unsigned char ps2_reply[16], temp[KB_PAGE + 2];
static int kb_boot, kb_op, kb_temp_at;
static unsigned kb_read_at, kb_sum;

static int ps2_present(void) { return attached("HIDSTUB_NO_PS2"); }

static unsigned kb_sum16(unsigned char *f, long s, long e)
{
    unsigned v = 0;
    while (s <= e) v += f[s++];
    return v & 0xFFFF;
}

/* Runs one PS/2 command, the reply in out; 0 when the chip takes it. */
static int kb_command(unsigned char *f, const unsigned char *c, unsigned char *out)
{
    static const long area[3][2] = { { 0, KB_APP * KB_PAGE - 1 }, /* boot; manufacturer and app less their last two bytes */
        { KB_MFR * KB_PAGE, KB_MFR * KB_PAGE + KB_MFR_LEN - 3 }, { KB_APP * KB_PAGE, KB_MFR * KB_PAGE - 3 } };
    switch (c[0]) {
    case 0xF5: case 0xF4: return 0; /* disable, enable scanning */
    case 0xE1: out[0] = 0x01, out[1] = 0x0E; return 0; /* device id, low byte first */
    case 0xDF: out[0] = kb_boot << 4 | kb_op; put16(out + 1, kb_sum); return 0; /* upgrade status */
    case 0xDE: kb_boot = c[1] != 0, kb_op = 0; return 0; /* enter (1) or exit (0) boot mode */
    case 0xD8: kb_read_at = c[1] | c[2] << 8; return 0; /* read start address */
    case 0xD7: { /* read 3 bytes; the page HIDSTUB_PS2_BAD_PAGE names cannot be read */
        const char *bad = getenv("HIDSTUB_PS2_BAD_PAGE");
        if (bad && *bad && kb_read_at / KB_PAGE == strtoul(bad, NULL, 0)) return 1;
        for (int i = 0; i < 3; i++, kb_read_at++) out[i] = kb_read_at < KB_FLASH ? f[kb_read_at] : 0xFF;
        return 0;
    }
    case 0xDC: /* checksum of an area: 0 boot, 1 manufacturer, 2 app */
        if (c[1] > 2) return 1;
        kb_sum = kb_sum16(f, area[c[1]][0], area[c[1]][1]), kb_op = 0xC;
        return 0;
    }
    if (!kb_boot) return 1;
    switch (c[0]) {
    case 0xDB: kb_temp_at = c[1]; return 0; /* temp buffer index */
    case 0xDA: /* 3 bytes into the temp buffer */
        for (int i = 1; i <= 3; i++) if (kb_temp_at < (int)sizeof temp) temp[kb_temp_at++] = c[i];
        return 0;
    case 0xDD: /* temp buffer to a flash page; the status then carries the page's sum */
        if (c[1] < KB_APP || c[1] >= KB_FLASH / KB_PAGE) return 1;
        memcpy(f + c[1] * KB_PAGE, temp, KB_PAGE);
        kb_sum = kb_sum16(f, c[1] * KB_PAGE, c[1] * KB_PAGE + KB_PAGE - 1), kb_op = 0xD;
        return 0;
    }
    return 1;
}

static int ps2_set_feature(Dev *d, const unsigned char *r, int n, int master)
{
    static const unsigned char boot[] = { KB_PART & 0xFF, KB_PART >> 8, 0x10, 1, KB_PAGE, KB_APP, KB_MFR, KB_MFR_LEN };
    int k = map_flash(&kb_flash);
    unsigned char *f = kb_flash.p;
    memset(ps2_reply, 0, sizeof ps2_reply);
    if (k > 0) kb_boot = kb_op = kb_sum = 0; /* another flash file: another chip, just powered on */
    if (k == 2) {
        memset(f, 0xFF, KB_FLASH);
        memcpy(f + 0x24, boot, sizeof boot), memcpy(f + 0x840, boot, 4);
        put16(f + KB_MFR * KB_PAGE - 2, kb_sum16(f, KB_APP * KB_PAGE, KB_MFR * KB_PAGE - 3)); /* the app's checksum */
    }
    if (r[1] != 0x8B) ps2_reply[0] = 6;
    else if (n < 9 || r[2] < 1 || r[2] > 4 || r[3] > 3) ps2_reply[0] = 3;
    else if (!f) ps2_reply[0] = 5;
    else if (kb_command(f, r + 5, ps2_reply + 2)) ps2_reply[0] = 7, memset(ps2_reply + 2, 0, 3);
    else ps2_reply[1] = r[3];
    return 1;
}

static int ps2_get_feature(Dev *d, unsigned char *r, int n)
{
    memcpy(r + 1, ps2_reply, n - 1 < (int)sizeof ps2_reply ? n - 1 : (int)sizeof ps2_reply);
    return 1;
}

/* ---- The device table. Input reports are shorter than output reports: Mono's FileStream, whose
 * buffer is the input report length, holds back a write of exactly its buffer size. */
static Dev devs[] = {
    { "\\\\?\\hid#vid_3166&pid_5211#sk5211", 0x3166, 0x5211, 0x0100, 0xFF00, 1, 33, 65, 64,
      chip_present, chip_set_feature, chip_get_feature, chip_output, 0 },
    { "\\\\?\\hid#vid_3166&pid_5210#sk5210", 0x3166, 0x5210, 0x0100, 0xFF00, 1, 0, 0, 65, /* feature only */
      ps2_present, ps2_set_feature, ps2_get_feature, NULL, 0 },
};
#define NDEVS (int)(sizeof devs / sizeof devs[0])

/* ---- Handles: each CreateFile gives a Mono handle; read/write opens get a pty whose master side
 * is the device's end: a thread feeds it the output reports, commands write input reports to it. */
static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t cv = PTHREAD_COND_INITIALIZER;
static struct { intptr_t h; Dev *d; int master; } hs[64];
static int next_slot;

static Dev *dev_of(intptr_t h, int *master)
{
    for (int i = 0; i < 64; i++)
        if (hs[i].d && hs[i].h == h) {
            if (master) *master = hs[i].master;
            return hs[i].d->present() ? hs[i].d : NULL;
        }
    return NULL;
}

struct reader { Dev *d; int master; };

static void *read_outputs(void *arg)
{
    struct reader a = *(struct reader *)arg;
    unsigned char r[256];
    free(arg);
    for (;;) {
        int got = 0, k = 1;
        while (got < a.d->out_len && (k > 0 || (k < 0 && errno == EINTR)))
            if ((k = read(a.master, r + got, a.d->out_len - got)) > 0) got += k;
        if (got < a.d->out_len) break; /* the program closed its end (EIO) */
        pthread_mutex_lock(&mu);
        a.d->output(a.d, r, got);
        pthread_cond_broadcast(&cv);
        pthread_mutex_unlock(&mu);
    }
    close(a.master);
    return NULL;
}

intptr_t CreateFile(const char *path, unsigned access, int share, P security, int disposition, int flags, int tmpl)
{
    Dev *d = NULL;
    for (int i = 0; i < NDEVS; i++)
        if (!strcmp(path, devs[i].path) && devs[i].present()) d = &devs[i];
    if (!d) return -1;
    int master = -1;
    intptr_t h;
    if (!access || !d->output) {
        h = mono_open("/dev/null");
    } else {
        struct termios t;
        if ((master = posix_openpt(O_RDWR | O_NOCTTY)) < 0) return -1;
        grantpt(master), unlockpt(master), tcgetattr(master, &t), cfmakeraw(&t), tcsetattr(master, TCSANOW, &t);
        if ((h = mono_open(ptsname(master))) == -1) { close(master); return -1; }
        struct reader *a = malloc(sizeof *a);
        pthread_t th;
        *a = (struct reader){ d, master };
        pthread_create(&th, NULL, read_outputs, a);
        pthread_detach(th);
    }
    if (h == -1) return -1;
    pthread_mutex_lock(&mu);
    int i = 0;
    while (i < 64 && !(hs[i].d && hs[i].h == h)) i++;
    if (i == 64) i = next_slot++ % 64;
    hs[i].h = h, hs[i].d = d, hs[i].master = master;
    pthread_mutex_unlock(&mu);
    return h;
}

/* ---- setupapi: one interface per attached device; the detail is cbSize, then the path. */
typedef struct { int cb; unsigned char guid[16]; int flags; Dev *dev; } IfData;

P SetupDiGetClassDevs(P guid, P enumerator, P parent, int flags) { return (P)1; }
int SetupDiDestroyDeviceInfoList(P set) { return 1; }

int SetupDiEnumDeviceInterfaces(P set, P info, P guid, int index, IfData *data)
{
    for (int i = 0; i < NDEVS; i++)
        if (devs[i].present() && index-- == 0) { data->dev = &devs[i]; return 1; }
    return 0;
}

int SetupDiGetDeviceInterfaceDetail(P set, IfData *data, unsigned char *detail, int size, int *required, P info)
{
    int need = 4 + strlen(data->dev->path) + 1;
    if (required) *required = need;
    if (!detail || size < need) return 0;
    strcpy((char *)detail + 4, data->dev->path);
    return 1;
}

/* ---- hid.dll */
typedef struct { int size; unsigned short vid, pid, version; } Attributes;

void HidD_GetHidGuid(unsigned char *guid)
{
    static const unsigned char hid[16] = { 0xB2, 0x55, 0x1E, 0x4D, 0x6F, 0xF1, 0xCF, 0x11,
                                           0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 };
    memcpy(guid, hid, 16);
}

int HidD_GetAttributes(intptr_t h, Attributes *a)
{
    Dev *d = dev_of(h, NULL);
    if (d) a->vid = d->vid, a->pid = d->pid, a->version = d->version;
    return d != NULL;
}

int HidD_GetPreparsedData(intptr_t h, Dev **data) { return (*data = dev_of(h, NULL)) != NULL; }
int HidD_FreePreparsedData(P data) { return 1; }
int HidD_FlushQueue(intptr_t h) { return dev_of(h, NULL) != NULL; }

int HidP_GetCaps(Dev *d, unsigned short *caps)
{
    memset(caps, 0, 64);
    caps[0] = d->usage, caps[1] = d->usage_page, caps[2] = d->in_len, caps[3] = d->out_len, caps[4] = d->feature_len;
    return 0x110000; /* HIDP_STATUS_SUCCESS */
}

static int feature(intptr_t h, unsigned char *r, int n, int set)
{
    int master = -1, ok = 0;
    struct timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += 2;
    pthread_mutex_lock(&mu);
    Dev *d = dev_of(h, &master);
    while (set && d && d->pending > 0 && !pthread_cond_timedwait(&cv, &mu, &until)) {}
    if (d && n >= 2) ok = set ? d->set_feature(d, r, n, master) : d->get_feature(d, r, n);
    pthread_mutex_unlock(&mu);
    return ok;
}

int HidD_SetFeature(intptr_t h, unsigned char *r, int n) { return feature(h, r, n, 1); }
int HidD_GetFeature(intptr_t h, unsigned char *r, int n) { return feature(h, r, n, 0); }

/* ---- user32: no window messages are queued here. */
int PeekMessage(P msg, P wnd, unsigned first, unsigned last, unsigned remove) { return 0; }
