/*
 * Stand-in for the Windows Installer session API (msi.dll), which cannot be had off Windows.
 * Built with gcc into libmsi.so (see msi.targets); Mono loads it for [DllImport("msi.dll")].
 * Only the functions that MsiHelper (Mimera.Common.Installation) and InstallationUtilities
 * (Mimera.Common.Installation.Forms) call, plus MsiOpenPackage for the host's part:
 *  - a "package" is a plain text file of session properties, one NAME=VALUE a line
 *    (UTF-8, '#' starts a comment line); MsiOpenPackage opens a session over it;
 *  - MsiGetProperty/MsiSetProperty read and change the session's properties in memory;
 *  - MsiProcessMessage formats a record and appends it as a line to the session's log file,
 *    the MsiLogFileLocation property at the time the package was opened;
 *  - it knows no installed products: MsiEnumRelatedProducts finds none and MsiGetProductInfo
 *    answers ERROR_UNKNOWN_PRODUCT.
 * Strings arrive as UTF-16 (CharSet.Unicode), so they are uint16_t here, not wchar_t.
 * MSIHANDLE is pointer sized here because the callers pass it as IntPtr.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef uint16_t WCHAR16;
typedef uintptr_t MSIHANDLE;

#define ERROR_SUCCESS 0u
#define ERROR_FILE_NOT_FOUND 2u
#define ERROR_INVALID_HANDLE 6u
#define ERROR_INVALID_PARAMETER 87u
#define ERROR_MORE_DATA 234u
#define ERROR_NO_MORE_ITEMS 259u
#define ERROR_UNKNOWN_PRODUCT 1605u
#define IDOK 1

#define MAX_HANDLES 256
#define MAX_FIELDS 65

typedef struct {
    char *name;
    char *value;
} Property;

typedef struct {
    int kind; /* 0 free, 1 session, 2 record */
    Property *properties;
    size_t count;
    char *logFile;
    char *fields[MAX_FIELDS];
    unsigned fieldCount;
} Handle;

static Handle handles[MAX_HANDLES];

/* ---- UTF-16 <-> UTF-8 ---- */

static size_t wlen(const WCHAR16 *s)
{
    size_t n = 0;
    while (s && s[n]) n++;
    return n;
}

static char *to_utf8(const WCHAR16 *s)
{
    size_t n = wlen(s), o = 0;
    char *out = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        }
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = 0xC0 | (c >> 6); out[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[o++] = 0xE0 | (c >> 12); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
        else { out[o++] = 0xF0 | (c >> 18); out[o++] = 0x80 | ((c >> 12) & 0x3F); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
    }
    out[o] = 0;
    return out;
}

/* Writes s as UTF-16 into buf of *pcch characters (with the terminator), as the Msi*W calls do. */
static unsigned copy_out(const char *s, WCHAR16 *buf, uint32_t *pcch)
{
    const unsigned char *p = (const unsigned char *)s;
    WCHAR16 *tmp = malloc((strlen(s) + 1) * sizeof(WCHAR16));
    size_t n = 0;
    while (*p) {
        uint32_t c = *p++;
        if (c >= 0xF0) { c = ((c & 0x07) << 18) | ((p[0] & 0x3F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F); p += 3; }
        else if (c >= 0xE0) { c = ((c & 0x0F) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F); p += 2; }
        else if (c >= 0xC0) { c = ((c & 0x1F) << 6) | (p[0] & 0x3F); p += 1; }
        if (c >= 0x10000) { c -= 0x10000; tmp[n++] = 0xD800 + (c >> 10); tmp[n++] = 0xDC00 + (c & 0x3FF); }
        else tmp[n++] = (WCHAR16)c;
    }
    unsigned rc = ERROR_SUCCESS;
    if (!pcch) rc = ERROR_INVALID_PARAMETER;
    else if (!buf || *pcch <= n) {
        if (buf && *pcch > 0) buf[0] = 0;
        *pcch = (uint32_t)n;
        rc = ERROR_MORE_DATA;
    } else {
        memcpy(buf, tmp, n * sizeof(WCHAR16));
        buf[n] = 0;
        *pcch = (uint32_t)n;
    }
    free(tmp);
    return rc;
}

/* ---- handles and properties ---- */

static Handle *get(MSIHANDLE h, int kind)
{
    if (h == 0 || h > MAX_HANDLES || handles[h - 1].kind != kind) return NULL;
    return &handles[h - 1];
}

static MSIHANDLE new_handle(int kind)
{
    for (int i = 0; i < MAX_HANDLES; i++) {
        if (handles[i].kind == 0) {
            memset(&handles[i], 0, sizeof handles[i]);
            handles[i].kind = kind;
            return (MSIHANDLE)(i + 1);
        }
    }
    return 0;
}

static Property *find(Handle *s, const char *name)
{
    for (size_t i = 0; i < s->count; i++)
        if (strcmp(s->properties[i].name, name) == 0) return &s->properties[i];
    return NULL;
}

static void set(Handle *s, const char *name, const char *value)
{
    Property *p = find(s, name);
    if (!p) {
        s->properties = realloc(s->properties, (s->count + 1) * sizeof(Property));
        p = &s->properties[s->count++];
        p->name = strdup(name);
        p->value = NULL;
    }
    free(p->value);
    p->value = strdup(value);
}

static void log_line(Handle *s, const char *text)
{
    if (!s->logFile || !*s->logFile) return;
    FILE *f = fopen(s->logFile, "a");
    if (!f) return;
    time_t now = time(NULL);
    char stamp[32];
    strftime(stamp, sizeof stamp, "%H:%M:%S", localtime(&now));
    fprintf(f, "MSI (s) [%s]: %s\n", stamp, text);
    fclose(f);
}

uint32_t MsiOpenPackageW(const WCHAR16 *szPackagePath, MSIHANDLE *hProduct)
{
    if (!szPackagePath || !hProduct) return ERROR_INVALID_PARAMETER;
    char *path = to_utf8(szPackagePath);
    FILE *f = fopen(path, "r");
    free(path);
    if (!f) return ERROR_FILE_NOT_FOUND;
    MSIHANDLE h = new_handle(1);
    if (!h) { fclose(f); return ERROR_INVALID_HANDLE; }
    Handle *s = &handles[h - 1];
    char line[8192];
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *eq = strchr(line, '=');
        if (line[0] == '#' || !eq) continue;
        *eq = 0;
        set(s, line, eq + 1);
    }
    fclose(f);
    Property *log = find(s, "MsiLogFileLocation");
    s->logFile = log ? strdup(log->value) : NULL;
    log_line(s, "=== Logging started (Windows Installer stand-in) ===");
    *hProduct = h;
    return ERROR_SUCCESS;
}

uint32_t MsiCloseHandle(MSIHANDLE h)
{
    if (h == 0 || h > MAX_HANDLES || handles[h - 1].kind == 0) return ERROR_INVALID_HANDLE;
    Handle *x = &handles[h - 1];
    for (size_t i = 0; i < x->count; i++) { free(x->properties[i].name); free(x->properties[i].value); }
    free(x->properties);
    free(x->logFile);
    for (unsigned i = 0; i < MAX_FIELDS; i++) free(x->fields[i]);
    memset(x, 0, sizeof *x);
    return ERROR_SUCCESS;
}

uint32_t MsiGetPropertyW(MSIHANDLE hInstall, const WCHAR16 *szName, WCHAR16 *szValueBuf, uint32_t *pcchValueBuf)
{
    Handle *s = get(hInstall, 1);
    if (!s) return ERROR_INVALID_HANDLE;
    if (!szName) return ERROR_INVALID_PARAMETER;
    char *name = to_utf8(szName);
    Property *p = find(s, name);
    free(name);
    /* An unknown property reads as an empty string, as in Windows Installer. */
    return copy_out(p ? p->value : "", szValueBuf, pcchValueBuf);
}

uint32_t MsiSetPropertyW(MSIHANDLE hInstall, const WCHAR16 *szName, const WCHAR16 *szValue)
{
    Handle *s = get(hInstall, 1);
    if (!s) return ERROR_INVALID_HANDLE;
    if (!szName) return ERROR_INVALID_PARAMETER;
    char *name = to_utf8(szName), *value = to_utf8(szValue);
    set(s, name, value);
    free(name);
    free(value);
    return ERROR_SUCCESS;
}

MSIHANDLE MsiCreateRecord(uint32_t cParams)
{
    if (cParams >= MAX_FIELDS) return 0;
    MSIHANDLE h = new_handle(2);
    if (h) handles[h - 1].fieldCount = cParams;
    return h;
}

uint32_t MsiRecordSetStringW(MSIHANDLE hRecord, uint32_t iField, const WCHAR16 *szValue)
{
    Handle *r = get(hRecord, 2);
    if (!r) return ERROR_INVALID_HANDLE;
    if (iField > r->fieldCount) return ERROR_INVALID_PARAMETER;
    free(r->fields[iField]);
    r->fields[iField] = to_utf8(szValue);
    return ERROR_SUCCESS;
}

/* Field 0 is the template: each [n] is replaced by field n; the rest is copied as it is. */
int MsiProcessMessage(MSIHANDLE hInstall, int eMessageType, MSIHANDLE hRecord)
{
    (void)eMessageType;
    Handle *s = get(hInstall, 1), *r = get(hRecord, 2);
    if (!s || !r) return -1;
    const char *t = r->fields[0] ? r->fields[0] : "[1]";
    size_t fields = 0, len = 0;
    for (unsigned i = 1; i <= r->fieldCount; i++) fields += r->fields[i] ? strlen(r->fields[i]) : 0;
    /* each placeholder takes at least three characters of the template */
    char *out = malloc(strlen(t) + 1 + fields * (strlen(t) / 3 + 1));
    while (*t) {
        char *end;
        if (*t == '[' && t[1] >= '0' && t[1] <= '9') {
            unsigned long n = strtoul(t + 1, &end, 10);
            if (*end == ']') {
                const char *v = n <= r->fieldCount && r->fields[n] ? r->fields[n] : "";
                size_t vl = strlen(v);
                memcpy(out + len, v, vl);
                len += vl;
                t = end + 1;
                continue;
            }
        }
        out[len++] = *t++;
    }
    out[len] = 0;
    log_line(s, out);
    free(out);
    return IDOK;
}

uint32_t MsiEnumRelatedProductsW(const WCHAR16 *lpUpgradeCode, uint32_t dwReserved, uint32_t iProductIndex, WCHAR16 *lpProductBuf)
{
    (void)lpUpgradeCode; (void)dwReserved; (void)iProductIndex; (void)lpProductBuf;
    return ERROR_NO_MORE_ITEMS;
}

uint32_t MsiGetProductInfoW(const WCHAR16 *szProduct, const WCHAR16 *szAttribute, WCHAR16 *lpValueBuf, uint32_t *pcchValueBuf)
{
    (void)szProduct; (void)szAttribute; (void)lpValueBuf; (void)pcchValueBuf;
    return ERROR_UNKNOWN_PRODUCT;
}
