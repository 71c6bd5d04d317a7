/*
 * Stand-in for the maker's native QR library lib\TortabexDll.dll (built here as
 * libTortabexDll.so and mapped for Mono with <dllmap>). Written from the callers in
 * src/Service/QRDeteRegService.cs; it decodes QR codes for real with libzbar.
 *
 * Exports (Cdecl; C# bool is marshalled as a 4-byte int):
 *   int   TortabexInit(int isRegQr, int isEM);
 *   char *HanldeImgData(int isRegQr, unsigned char *imageData, int width, int height,
 *                       int stride, int *decodeLength, int *rotaionNum,
 *                       unsigned char *imageResult, int *destWidth, int *destHeight, int isDebug);
 * HanldeImgPath (model-file based, no caller) is not provided.
 * rotaionNum: -2 no usable page, 0 upright (or no symbol), 1/2/3 the page was turned (the first
 * symbol's zbar orientation); then imageResult holds the upright page as packed BGR rows of
 * destWidth x destHeight.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <zbar.h>

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static zbar_image_scanner_t *scanner;
static char *result;            /* owned here; valid until the next HanldeImgData call */
static size_t result_cap;

/* Creates the scanner: QR codes only, raw bytes (Shift_JIS) left unconverted. */
static int init_locked(void)
{
    if (scanner)
        return 1;
    scanner = zbar_image_scanner_create();
    if (!scanner)
        return 0;
    zbar_image_scanner_set_config(scanner, 0, ZBAR_CFG_ENABLE, 0);
    zbar_image_scanner_set_config(scanner, ZBAR_QRCODE, ZBAR_CFG_ENABLE, 1);
    zbar_image_scanner_set_config(scanner, ZBAR_QRCODE, ZBAR_CFG_BINARY, 1);
    return 1;
}

int TortabexInit(int isRegQr, int isEM)
{
    (void)isRegQr; (void)isEM;
    pthread_mutex_lock(&lock);
    int ok = init_locked();
    pthread_mutex_unlock(&lock);
    return ok;
}

/* Sets the returned text: the bytes plus a trailing NUL; *len counts the NUL. */
static char *set_result(const char *data, size_t n, int *len)
{
    if (n + 1 > result_cap) {
        char *p = realloc(result, n + 1);
        if (!p)
            n = 0;              /* keep the old buffer; report no text */
        else {
            result = p;
            result_cap = n + 1;
        }
    }
    if (!result) {
        static char empty[1];
        if (len) *len = 1;
        return empty;
    }
    if (n)
        memcpy(result, data, n);
    result[n] = '\0';
    if (len) *len = (int)n + 1;
    return result;
}

typedef struct { const zbar_symbol_t *sym; int top, bottom, left; } found_t;

/* Reading order: symbols whose vertical spans overlap are one row, read left to right;
 * otherwise the higher one comes first. */
static int before(const found_t *a, const found_t *b)
{
    int same_row = a->top < b->bottom && b->top < a->bottom;
    return same_row ? a->left < b->left : a->top < b->top;
}

/* A page with (almost) no pixels off its mean grey level carries nothing to read. */
static int is_blank(const unsigned char *g, size_t n)
{
    unsigned long long sum = 0;
    size_t i, ink = 0;
    for (i = 0; i < n; i++)
        sum += g[i];
    int mean = (int)(sum / n);
    for (i = 0; i < n; i++)
        if (abs((int)g[i] - mean) > 64)
            ink++;
    return ink < n / 10000 + 16;
}

/* Writes the page turned back upright into out as packed BGR rows. turns is the symbol's zbar
 * orientation: 1 read top to bottom (the page turned a quarter clockwise), 2 upside down, 3 read
 * bottom to top. out may be the input array itself, so the page is copied first. */
static int upright(const unsigned char *src, int pitch, int bpp, int w, int h, int turns,
                   unsigned char *out, int *dw, int *dh)
{
    unsigned char *copy = malloc((size_t)pitch * h);
    if (!copy)
        return 0;
    memcpy(copy, src, (size_t)pitch * h);
    int ow = turns == 2 ? w : h, oh = turns == 2 ? h : w;
    for (int y = 0; y < oh; y++)
        for (int x = 0; x < ow; x++) {
            int sx = turns == 1 ? w - 1 - y : turns == 2 ? w - 1 - x : y;
            int sy = turns == 1 ? x : turns == 2 ? h - 1 - y : h - 1 - x;
            memcpy(out + ((size_t)y * ow + x) * 3, copy + (size_t)sy * pitch + (size_t)sx * bpp, 3);
        }
    free(copy);
    if (dw) *dw = ow;
    if (dh) *dh = oh;
    return 1;
}

char *HanldeImgData(int isRegQr, unsigned char *imageData, int width, int height, int stride,
                    int *decodeLength, int *rotaionNum, unsigned char *imageResult,
                    int *destWidth, int *destHeight, int isDebug)
{
    (void)isRegQr;
    char *out;
    pthread_mutex_lock(&lock);

    /* Rotation 0 until a turned symbol is found: the caller then compresses its own bitmap and
     * never reads imageResult (which is the very same array as imageData). */
    if (rotaionNum) *rotaionNum = 0;
    if (destWidth) *destWidth = width;
    if (destHeight) *destHeight = height;

    int pitch = stride < 0 ? -stride : stride;
    if (pitch == 0)
        pitch = width * 3;
    int bpp = (width > 0 && pitch >= 4 * width) ? 4 : (width > 0 && pitch >= 3 * width) ? 3 : 1;
    if (!imageData || width <= 0 || height <= 0 || pitch < width) {
        if (rotaionNum) *rotaionNum = -2;   /* no page at all: nothing usable */
        out = set_result(NULL, 0, decodeLength);
        goto done;
    }
    if (!init_locked()) {
        out = set_result(NULL, 0, decodeLength);    /* page kept, no text */
        goto done;
    }

    /* BGR(A) 24/32bpp (or 8bpp grey) rows with padding -> packed 8-bit grey ("Y800"). */
    size_t n = (size_t)width * height;
    unsigned char *grey = malloc(n);
    if (!grey) {
        out = set_result(NULL, 0, decodeLength);
        goto done;
    }
    for (int y = 0; y < height; y++) {
        const unsigned char *s = imageData + (size_t)y * pitch;
        unsigned char *d = grey + (size_t)y * width;
        if (bpp == 1)
            memcpy(d, s, width);
        else
            for (int x = 0; x < width; x++, s += bpp)
                d[x] = (unsigned char)((29 * s[0] + 150 * s[1] + 77 * s[2]) >> 8);
    }

    zbar_image_t *img = zbar_image_create();
    zbar_image_set_format(img, zbar_fourcc('Y', '8', '0', '0'));
    zbar_image_set_size(img, width, height);
    zbar_image_set_data(img, grey, n, NULL);
    int count = zbar_scan_image(scanner, img);

    if (count > 0) {
        /* Collect the symbols and join their raw bytes in reading order (top to bottom). */
        found_t *f = calloc(count, sizeof *f);
        int k = 0;
        size_t total = 0;
        for (const zbar_symbol_t *s = zbar_image_first_symbol(img); s && f && k < count;
             s = zbar_symbol_next(s)) {
            found_t e = { s, height, 0, width };
            unsigned pts = zbar_symbol_get_loc_size(s);
            for (unsigned p = 0; p < pts; p++) {
                int px = zbar_symbol_get_loc_x(s, p), py = zbar_symbol_get_loc_y(s, p);
                if (py < e.top) e.top = py;
                if (py > e.bottom) e.bottom = py;
                if (px < e.left) e.left = px;
            }
            int j = k++;
            for (; j > 0 && before(&e, &f[j - 1]); j--)
                f[j] = f[j - 1];
            f[j] = e;
            total += zbar_symbol_get_data_length(s);
        }
        char *joined = malloc(total + 1);
        size_t off = 0;
        for (int i = 0; joined && i < k; i++) {
            unsigned len = zbar_symbol_get_data_length(f[i].sym);
            memcpy(joined + off, zbar_symbol_get_data(f[i].sym), len);
            off += len;
            if (isDebug)
                fprintf(stderr, "TortabexDll: symbol %d at y=%d x=%d, %u bytes\n",
                        i, f[i].top, f[i].left, len);
        }
        out = set_result(joined, joined ? off : 0, decodeLength);
        int turns = f && k > 0 ? (int)zbar_symbol_get_orientation(f[0].sym) : 0;
        if (turns > 0 && bpp >= 3 && imageResult && (size_t)pitch * height >= n * 3
            && upright(imageData, pitch, bpp, width, height, turns, imageResult, destWidth, destHeight)
            && rotaionNum)
            *rotaionNum = turns;
        free(joined);
        free(f);
    } else {
        if (is_blank(grey, n) && rotaionNum)
            *rotaionNum = -2;   /* empty page: the callers discard it / upload it as EmptyImg */
        out = set_result(NULL, 0, decodeLength);
    }
    zbar_image_destroy(img);
    free(grey);
done:
    if (isDebug)
        fprintf(stderr, "TortabexDll: %dx%d stride %d -> %d bytes, rotation %d\n",
                width, height, stride, decodeLength ? *decodeLength : -1, rotaionNum ? *rotaionNum : 0);
    pthread_mutex_unlock(&lock);
    return out;
}
