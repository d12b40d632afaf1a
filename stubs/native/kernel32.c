/* Stands in for the parts of Windows kernel32.dll that the diagnostic tool (018) imports: the INI
 * API (GetPrivateProfileStringW, GetPrivateProfileSectionA) and GetBinaryTypeA. INI files are read
 * for real. Paths come in Windows form, so backslashes are taken as separators and each part of
 * the path is matched without regard to case, as on Windows. */
#include <ctype.h>
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

/* Turns a Windows path into an existing Unix one where it can: "\" becomes "/", and a part that
 * is not found as written is looked up in its folder ignoring case. */
static void unix_path(const char *in, char *out, size_t size)
{
    size_t n = 0;
    for (; *in && n + 1 < size; in++)
        out[n++] = *in == '\\' ? '/' : *in;
    out[n] = 0;
    for (char *part = strchr(out + 1, '/'); ; part = strchr(part + 1, '/')) {
        char *end = part ? part : out + n, keep = *end;
        char *slash = end;
        while (slash > out && slash[-1] != '/')
            slash--;
        *end = 0;
        if (access(out, F_OK) != 0 && slash > out) {
            slash[-1] = 0;
            DIR *dir = opendir(slash - 1 == out ? "/" : out);
            slash[-1] = '/';
            for (struct dirent *e; dir && (e = readdir(dir));)
                if (strlen(e->d_name) == (size_t)(end - slash) && !strcasecmp(e->d_name, slash)) {
                    memcpy(slash, e->d_name, end - slash);
                    break;
                }
            if (dir)
                closedir(dir);
        }
        *end = keep;
        if (!part)
            break;
    }
}

static char *trim(char *s)
{
    while (isspace((unsigned char)*s))
        s++;
    char *e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1]))
        *--e = 0;
    return s;
}

/* Calls found(line) for each "key=value" line of the section, until found returns nonzero. */
static int each_line(const char *file, const char *section, int (*found)(char *, void *), void *state)
{
    char path[4096], buf[4096];
    unix_path(file, path, sizeof path);
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    int in_section = 0, stop = 0;
    while (!stop && fgets(buf, sizeof buf, f)) {
        char *line = trim(buf);
        if (*line == '[') {
            char *close = strchr(line, ']');
            if (close)
                *close = 0;
            in_section = !strcasecmp(trim(line + 1), section);
        } else if (in_section && *line && *line != ';')
            stop = found(line, state);
    }
    fclose(f);
    return stop;
}

struct lookup { const char *key; char value[4096]; };

static int match_key(char *line, void *state)
{
    struct lookup *l = state;
    char *eq = strchr(line, '=');
    if (!eq)
        return 0;
    *eq = 0;
    if (strcasecmp(trim(line), l->key))
        return 0;
    char *v = trim(eq + 1);
    size_t len = strlen(v);
    if (len >= 2 && (v[0] == '"' || v[0] == '\'') && v[len - 1] == v[0]) {
        v[len - 1] = 0;
        v++;
    }
    snprintf(l->value, sizeof l->value, "%s", v);
    return 1;
}

static void narrow(const uint16_t *w, char *out, size_t size)
{
    size_t n = 0;
    for (; w && *w && n + 1 < size; w++)
        out[n++] = *w < 0x100 ? (char)*w : '?';
    out[n] = 0;
}

int GetPrivateProfileString(const uint16_t *section, const uint16_t *key, const uint16_t *def,
                            uint16_t *ret, int size, const uint16_t *file)
{
    char s[256], f[4096];
    struct lookup l;
    char k[256];
    narrow(section, s, sizeof s);
    narrow(key, k, sizeof k);
    narrow(file, f, sizeof f);
    l.key = k;
    if (!each_line(f, s, match_key, &l))
        narrow(def, l.value, sizeof l.value);
    int n = 0;
    for (; l.value[n] && n + 1 < size; n++)
        ret[n] = (unsigned char)l.value[n];
    if (size > 0)
        ret[n] = 0;
    return n;
}

struct section { char *buf; uint32_t size, used; };

static int add_line(char *line, void *state)
{
    struct section *s = state;
    size_t len = strlen(line);
    if (s->used + len + 2 > s->size)
        return 1;
    memcpy(s->buf + s->used, line, len + 1);
    s->used += len + 1;
    return 0;
}

/* Fills buf with "key=value\0key=value\0\0" and returns the count without the last null. */
int GetPrivateProfileSection(const char *section, char *buf, uint32_t size, const char *file)
{
    struct section s = { buf, size, 0 };
    each_line(file, section, add_line, &s);
    if (size > s.used)
        buf[s.used] = 0;
    return s.used;
}

/* Reads the machine field of the PE header: 6 (SCS_64BIT_BINARY) for x64 and ARM64, else 0
 * (SCS_32BIT_BINARY). A file that is not a PE image gives FALSE. */
int GetBinaryTypeA(const char *file, int *type)
{
    char path[4096];
    unsigned char h[2048];
    unix_path(file, path, sizeof path);
    FILE *f = fopen(path, "rb");
    if (!f)
        return 0;
    size_t n = fread(h, 1, sizeof h, f);
    fclose(f);
    if (n < 64 || h[0] != 'M' || h[1] != 'Z')
        return 0;
    uint32_t pe = h[60] | h[61] << 8 | h[62] << 16 | (uint32_t)h[63] << 24;
    if (pe + 6 > n || memcmp(h + pe, "PE\0\0", 4))
        return 0;
    int machine = h[pe + 4] | h[pe + 5] << 8;
    *type = machine == 0x8664 || machine == 0xAA64 ? 6 : 0;
    return 1;
}
