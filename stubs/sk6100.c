/* Stands in for an SK6100 USB-to-I2C adapter (a serial COM port on Windows) with two
 * keyboard-controller chips on its I2C bus, for SerialUpdater, SmbusCommander and
 * HidOverI2cCommander:
 *   - an SMBus chip, part 0x5295, at I2C address 0x2C;
 *   - a HID-over-I2C chip, part 0x5294, at I2C address 0x2A.
 * It opens a pseudo-terminal, links its slave to the path given as the first argument (when
 * given), prints the slave path, and answers the adapter frames sent to it: [op, length, ...]
 * with a reply [op, length, status, data...] and, for the chips' interrupts, events
 * [0xAF, length, address, data...]. Each chip's flash is a byte array mapped from a file in
 * $SK6100_FLASH_DIR (default $TMPDIR or /tmp), laid out anew when the file is missing. The flash
 * header at 0x50 gives the areas as word addresses, the page size in words and the part number;
 * it ends with a 16-bit byte sum, stored low byte first. */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <termios.h>
#include <unistd.h>

enum { AREA_HEADER, AREA_BOOT, AREA_SETTING, AREA_APP, AREA_MFR, AREA_UPGRADE, AREAS };
enum { ST_OK = 0, ST_INVALID_COMMAND = 1, ST_NO_ACK = 3 };
#define PASSWORD 0xC30D
#define PAGE 64

typedef struct {
    const char *file;
    uint8_t addr;
    uint16_t part;
    uint32_t size, sig, area[AREAS][2];  /* byte ranges, end inclusive */
    uint8_t *flash;
    int boot, writable, busy;            /* boot code running; password given; erase pending */
    uint32_t ptr, wend;                  /* read/write pointer and end of the write window */
    uint8_t feature[8];                  /* HID: reply to the last feature command */
} Chip;

static Chip smbus = { "sk6100-smbus-5295.flash", 0x2C, 0x5295, 0x5000, 0x0FFE,
    { {0x50, 0x8F}, {0x0000, 0x0FFF}, {0x1400, 0x1DFF}, {0x2000, 0x3FFF}, {0x1000, 0x101F}, {0x4000, 0x4FFF} } };
static Chip hid = { "sk6100-hid-5294.flash", 0x2A, 0x5294, 0x2800, 0x07FE,
    { {0x50, 0x8F}, {0x0000, 0x07FF}, {0x0C00, 0x0FFF}, {0x1000, 0x1FFF}, {0x0800, 0x083F}, {0x2000, 0x27FF} } };
/* SK6100_SMBUS_PART=5291: the boot-only part, with the fixed layout the program knows for it (no
 * header read, setting area inside the application, manufacturer area at the setting start, no
 * upgrade area); its application reports part 5220. */
static Chip smbus5291 = { "sk6100-smbus-5291.flash", 0x2C, 0x5291, 0x4000, 0x06FE,
    { {0x50, 0x8F}, {0x0000, 0x06FF}, {0x1000, 0x19FF}, {0x0700, 0x3FFE}, {0x1000, 0x101F}, {0, 0} } };

static int master = -1, busmode;
static int fail = -1, no_app;   /* SK6100_FAIL: the command the chips refuse; SK6100_NO_APP */
static uint8_t adapter_addr;
static const char *link_path;

static void put16(uint8_t *p, uint32_t v) { p[0] = v & 0xFF; p[1] = (v >> 8) & 0xFF; }

static uint16_t sum16(const uint8_t *p, uint32_t n)
{
    uint16_t s = 0;
    while (n--) s += *p++;
    return s;
}

/* An image header as GetFlashOpInfo reads it: part number at 28, BCD version at 30, revision 32. */
static void image_header(Chip *c, uint8_t *h, uint16_t version)
{
    put16(h + 28, c->part);
    put16(h + 30, version);
    h[32] = 1;
}

/* A new flash: the header with its checksum, signed boot code, an app and an upgrade image. */
static void lay_out(Chip *c)
{
    uint8_t *h = c->flash + c->area[AREA_HEADER][0];
    uint32_t hsize = c->area[AREA_HEADER][1] - c->area[AREA_HEADER][0] + 1;
    memset(c->flash, 0xFF, c->size);
    memset(h, 0, hsize);
    for (int a = AREA_HEADER; a < AREAS; a++) {
        put16(h + 4 * a, c->area[a][0] / 2);
        put16(h + 4 * a + 2, c->area[a][1] / 2);
    }
    put16(h + 24, c->sig / 2);
    h[26] = PAGE / 2;
    image_header(c, h, 0x0100);
    put16(h + hsize - 2, sum16(h, hsize - 2));
    put16(c->flash + c->sig, 0x005A);
    image_header(c, c->flash + c->area[AREA_APP][0], 0x0102);
    image_header(c, c->flash + c->area[AREA_UPGRADE][0], 0x0101);
    memcpy(c->flash + c->area[AREA_MFR][0], "SK52 MFR DATA", 13);
}

static void open_flash(Chip *c, const char *dir)
{
    char path[4096];
    snprintf(path, sizeof path, "%s/%s", dir, c->file);
    int fd = open(path, O_RDWR | O_CREAT, 0644);
    off_t len = fd < 0 ? -1 : lseek(fd, 0, SEEK_END);
    if (fd < 0 || (len != c->size && ftruncate(fd, c->size) < 0)) { perror(path); exit(1); }
    c->flash = mmap(NULL, c->size, PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
    if (c->flash == MAP_FAILED) { perror(path); exit(1); }
    if (len != c->size) lay_out(c);
    c->boot = no_app || c->flash[c->sig] != 0x5A;   /* unsigned application: the boot code stays */
}

static void reset_chip(Chip *c, int to_boot)
{
    if (to_boot) c->flash[c->sig] = 0xFF;  /* an update starts: the app counts as unsigned */
    c->boot = no_app || to_boot || c->flash[c->sig] != 0x5A;
    c->writable = 0;
}

/* The running application may change only the setting and manufacturer pages. */
static int may_write(Chip *c, uint32_t from, uint32_t to)
{
    if (to >= c->size || from > to) return 0;
    if (c->boot) return 1;
    for (int a = AREA_BOOT; a < AREAS; a++)
        if (a != AREA_SETTING && a != AREA_MFR && from <= c->area[a][1] && to >= c->area[a][0]) return 0;
    return 1;
}

static uint16_t area_sum(Chip *c, int a)
{
    return sum16(c->flash + c->area[a][0], c->area[a][1] - c->area[a][0] + 1);
}

static void read_flash(Chip *c, uint8_t *out, uint32_t n)
{
    for (uint32_t i = 0; i < n; i++, c->ptr++) out[i] = c->ptr < c->size ? c->flash[c->ptr] : 0xFF;
}

static void info(Chip *c, uint8_t *p)
{
    put16(p, c->part == 0x5291 && !c->boot ? 0x5220 : c->part);
    put16(p + 2, c->boot ? 0x0100 : 0x0102);
    p[4] = 1;
    p[5] = c->boot ? 0x01 : 0x00;
}

/* ---- output to the program ---- */

static uint8_t out[4096];
static size_t outlen;

static void emit(uint8_t op, uint8_t status, const uint8_t *data, int n)
{
    out[outlen++] = op;
    out[outlen++] = (uint8_t)(3 + n);
    out[outlen++] = status;
    memcpy(out + outlen, data, n);
    outlen += n;
}

static void event(Chip *c, const uint8_t *data, int n) { emit(0xAF, c->addr, data, n); }

/* SMBus events: a count, the event code, then its data. */
static void smbus_event(int code, int status, const uint8_t *more, int n)
{
    uint8_t e[8] = { (uint8_t)(2 + n), (uint8_t)code, (uint8_t)status };
    memcpy(e + 3, more, n);
    event(&smbus, e, 3 + n);
}

/* ---- the SMBus chip (SmbusCommander) ---- */

static void smbus_write_word(uint8_t cmd, uint16_t word)
{
    Chip *c = &smbus;
    uint8_t d[3];
    switch (cmd) {
    case 0x90: /* FWU init: into boot code; the 5291 has no write enable and takes writes from here */
        if (word == PASSWORD) reset_chip(c, 1), c->writable = c->part == 0x5291;
        smbus_event(6, word == PASSWORD ? 1 : 4, NULL, 0);
        break;
    case 0xC7: c->writable = word == PASSWORD; break;       /* set password */
    case 0xC3: c->ptr = (uint32_t)word * 2; break;           /* set address */
    case 0xC0: reset_chip(c, 0); smbus_event(4, 0, NULL, 0); break;
    case 0xC2: /* app checksum: status 1 (ok), checksum low byte first */
        d[0] = 1;
        put16(d + 1, area_sum(c, AREA_APP));
        smbus_event(6, 7, d, 3);
        break;
    case 0x92: /* FWU done: the application is signed */
        put16(c->flash + c->sig, 0x005A);
        smbus_event(6, 6, NULL, 0);
        break;
    }
}

static void smbus_frame(uint8_t op, const uint8_t *f, int len)
{
    Chip *c = &smbus;
    uint8_t r[80];
    if (f[3] == fail) { /* refused: a write is answered with event 6, 4, a read is not acknowledged */
        emit(op, op == 0x9C || op == 0xA2 ? ST_OK : ST_NO_ACK, NULL, 0);
        if (op == 0x9C || op == 0xA2) smbus_event(6, 4, NULL, 0);
        return;
    }
    switch (op) {
    case 0x9C: /* write word: command, low, high */
        emit(op, ST_OK, NULL, 0);
        smbus_write_word(f[3], f[4] | f[5] << 8);
        break;
    case 0x98: /* read word */
        if (f[3] == 0xC1) put16(r, c->part); else read_flash(c, r, 2);
        emit(op, ST_OK, r, 2);
        break;
    case 0xA2: { /* block write: command 0x91, count, data */
        uint32_t n = len > 4 ? f[4] : 0;
        emit(op, ST_OK, NULL, 0);
        if (f[3] != 0x91) break;
        if (!c->writable || (int)n > len - 5 || !may_write(c, c->ptr, c->ptr + n - 1)) {
            smbus_event(6, 3, NULL, 0);  /* program error */
            break;
        }
        memcpy(c->flash + c->ptr, f + 5, n);
        c->ptr += n;
        smbus_event(6, 5, NULL, 0);      /* program done */
        break;
    }
    case 0xA0: /* block read: device info or 32 bytes of flash */
        if (f[3] == 0xC1) { r[0] = 6; info(c, r + 1); }
        else if (f[3] == 0xC4) { r[0] = 32; read_flash(c, r + 1, 32); }
        else { emit(op, ST_INVALID_COMMAND, NULL, 0); break; }
        emit(op, ST_OK, r, r[0] + 1);
        break;
    }
}

/* ---- the HID-over-I2C chip (HidOverI2cCommander), feature report 8 ---- */

static void hid_feature(const uint8_t *m)
{
    Chip *c = &hid;
    uint8_t *r = c->feature;
    uint32_t from = (uint32_t)(m[1] | m[2] << 8) * 2, to = (uint32_t)(m[3] | m[4] << 8) * 2 + 1;
    memset(r, 0, 8);
    switch (m[0]) {
    case 128: { /* reset; the input report after it has length 0 */
        static const uint8_t zero[2];
        reset_chip(c, m[1] == 1);
        event(c, zero, 2);
        break;
    }
    case 129: info(c, r + 1); break;
    case 130: r[1] = c->busy ? 132 : 0; c->busy = 0; break;   /* status: operation in progress */
    case 131: c->writable = (m[1] | m[2] << 8) == PASSWORD; r[0] = c->writable ? 0 : 2; break;
    case 132: /* erase pages */
        if (!c->writable || !may_write(c, from, to)) { r[0] = c->writable ? 1 : 2; break; }
        memset(c->flash + from, 0xFF, to - from + 1);
        c->busy = 1;
        break;
    case 133: c->ptr = from; c->wend = to; break;               /* set write address */
    case 134: /* set read address: the data follows as input reports of up to a page */
        c->ptr = from;
        while (c->ptr <= to && outlen < sizeof out - 3 * PAGE) {
            uint32_t n = to - c->ptr + 1 > PAGE ? PAGE : to - c->ptr + 1;
            uint8_t e[3 + PAGE] = { (uint8_t)(3 + n), 0, 8 };
            read_flash(c, e + 3, n);
            event(c, e, 3 + n);
        }
        break;
    case 135: put16(c->flash + c->sig, 0x005A); break;         /* done */
    case 136: /* checksum of an area: status 1 (ok), checksum low byte first */
        if (m[1] > AREA_MFR) { r[0] = 3; break; }   /* the area ids of SkAreaID */
        r[1] = 1;
        put16(r + 2, area_sum(c, m[1]));
        break;
    default: r[0] = 6;
    }
}

/* Output report 8: flash data at the write pointer, programmed into erased bytes. */
static void hid_output(const uint8_t *d, int n)
{
    Chip *c = &hid;
    if (!c->writable) return;
    for (int i = 0; i < n && c->ptr <= c->wend && c->ptr < c->size; i++) c->flash[c->ptr++] &= d[i];
}

static void hid_frame(uint8_t op, const uint8_t *f, int len)
{
    const uint8_t *d = f + 3;
    int n = len - 3;
    if (op == 170) { /* I2C write: register, then its data */
        int reg = n >= 2 ? d[0] | d[1] << 8 : -1;
        int cmd = reg == 5 && n >= 17 ? d[9] : reg == 4 ? 8 : -1;   /* 8: output report 8 */
        static const uint8_t none[2];
        /* A refused command is not acknowledged, but a refused read (134) gets an empty input
         * report, the only answer the chip has for it. */
        emit(op, cmd == fail && cmd != 134 ? ST_NO_ACK : ST_OK, NULL, 0);
        if (cmd == fail) {
            if (cmd == 134) event(&hid, none, 2);
        } else if (reg == 5 && n >= 17 && d[2] == 0x38 && d[3] == 0x03) hid_feature(d + 9);
        else if (reg == 4 && n >= 5) hid_output(d + 5, (d[2] | d[3] << 8) - 3 < n - 5 ? (d[2] | d[3] << 8) - 3 : n - 5);
    } else { /* 172 write-read: GET_REPORT of feature 8: length 11, report id, 8 bytes */
        uint8_t r[255] = { 11, 0, 8 };
        int want = len > 3 ? f[3] : 0;
        memcpy(r + 3, hid.feature, 8);
        emit(op, ST_OK, r, want > 11 ? 11 : want);
    }
}

/* ---- the adapter ---- */

static void frame(const uint8_t *f, int len)
{
    uint8_t op = f[0];
    if (op == 134 && len >= 4) { /* control parameter: 0 = I2C address, 255 = bus mode */
        if (f[2] == 0) adapter_addr = f[3];
        if (f[2] == 255) busmode = f[3];
        emit(op, ST_OK, NULL, 0);
        return;
    }
    int smbus_op = op == 0x9C || op == 0x98 || op == 0xA2 || op == 0xA0;
    if ((!smbus_op && op != 170 && op != 172) || len < 4) { emit(op, ST_INVALID_COMMAND, NULL, 0); return; }
    if (busmode != 0) { emit(op, ST_INVALID_COMMAND, NULL, 0); return; }   /* SPI selected */
    if (f[2] == smbus.addr && smbus_op) smbus_frame(op, f, len);
    else if (f[2] == hid.addr && !smbus_op) hid_frame(op, f, len);
    else emit(op, ST_NO_ACK, NULL, 0);
}

static int read_full(uint8_t *p, int n, int timeout_ms)
{
    for (int got = 0; got < n;) {
        struct pollfd pfd = { master, POLLIN, 0 };
        if (poll(&pfd, 1, timeout_ms) <= 0) return 0;
        ssize_t r = read(master, p + got, n - got);
        if (r <= 0) { if (r < 0 && errno == EINTR) continue; usleep(100000); return 0; }
        got += r;
    }
    return 1;
}

static void quit(int sig)
{
    (void)sig;
    if (link_path) unlink(link_path);
    _exit(0);
}

int main(int argc, char **argv)
{
    const char *dir = getenv("SK6100_FLASH_DIR");
    if (!dir || !*dir) dir = getenv("TMPDIR");
    if (!dir || !*dir) dir = "/tmp";
    const char *part = getenv("SK6100_SMBUS_PART"), *failing = getenv("SK6100_FAIL");
    if (part && !strcmp(part, "5291")) smbus = smbus5291;
    if (getenv("SK6100_MFR_IN_SETTING")) {   /* the manufacturer area inside the setting page */
        smbus.file = "sk6100-smbus-5295-mfr-in-setting.flash";
        smbus.area[AREA_MFR][0] = 0x1420;
        smbus.area[AREA_MFR][1] = 0x143F;
    }
    if (failing && *failing) fail = (int)strtol(failing, NULL, 16);
    no_app = getenv("SK6100_NO_APP") != NULL;
    open_flash(&smbus, dir);
    open_flash(&hid, dir);

    master = posix_openpt(O_RDWR | O_NOCTTY);
    if (master < 0 || grantpt(master) < 0 || unlockpt(master) < 0) { perror("pty"); return 1; }
    const char *slave = ptsname(master);
    int keep = open(slave, O_RDWR | O_NOCTTY);   /* held open so the pty lives between users */
    struct termios t;
    tcgetattr(keep, &t);
    cfmakeraw(&t);
    tcsetattr(keep, TCSANOW, &t);
    if (argc > 1) {
        link_path = argv[1];
        unlink(link_path);
        if (symlink(slave, link_path) < 0) { perror(link_path); return 1; }
    }
    signal(SIGTERM, quit);
    signal(SIGINT, quit);
    signal(SIGHUP, quit);
    printf("%s\n", slave);
    fflush(stdout);

    for (;;) {
        uint8_t f[256];
        if (!read_full(f, 2, -1)) continue;
        if (f[1] < 2 || !read_full(f + 2, f[1] - 2, 200)) continue;   /* drop a broken frame */
        outlen = 0;
        frame(f, f[1]);
        for (size_t done = 0; done < outlen;) {
            ssize_t w = write(master, out + done, outlen - done);
            if (w < 0 && errno != EINTR) break;
            if (w > 0) done += w;
        }
    }
}
