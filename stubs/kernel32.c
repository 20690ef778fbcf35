/*
 * Stand-in for the two kernel32.dll ini readers FileDispatcher calls through DllImport
 * ("kernel32", CharSet.Unicode): GetPrivateProfileString and GetPrivateProfileStringW.
 * Windows' own DLL is not on this machine; FileDispatcher.exe.config maps "kernel32" to this
 * library. Strings are UTF-16; sections and keys match case-insensitively, names and values are
 * trimmed, lines starting with ';' or '#' are comments. The default is copied when the file,
 * section or key is missing. The result is cut to nSize - 1 characters and the number of
 * characters copied is returned. A '\' in the file name is read as '/'.
 */
#include <stdio.h>
#include <string.h>
#include <ctype.h>
#include <stdint.h>

typedef uint16_t wchar16;

static void to_utf8(const wchar16 *s, char *out, size_t size)
{
    size_t n = 0;
    for (; s && *s && n + 4 < size; s++) {
        unsigned c = *s == '\\' ? '/' : *s;
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = 0;
}

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = 0;
    return s;
}

static int copy_out(const char *value, wchar16 *ret, int size)
{
    int n = 0;
    const unsigned char *p = (const unsigned char *)value;
    if (ret == NULL || size <= 0)
        return 0;
    while (*p && n < size - 1) {
        unsigned c = *p++;
        if (c >= 0xE0 && p[0] && p[1]) {
            c = ((c & 0x0F) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F);
            p += 2;
        } else if (c >= 0xC0 && p[0]) {
            c = ((c & 0x1F) << 6) | (p[0] & 0x3F);
            p += 1;
        }
        ret[n++] = (wchar16)c;
    }
    ret[n] = 0;
    return n;
}

int GetPrivateProfileStringW(const wchar16 *app, const wchar16 *key, const wchar16 *def,
                             wchar16 *ret, int size, const wchar16 *file)
{
    char path[4096], want_app[1024], want_key[1024], fallback[4096], line[4096];
    FILE *f;
    int in_section = 0;

    to_utf8(file, path, sizeof path);
    to_utf8(app, want_app, sizeof want_app);
    to_utf8(key, want_key, sizeof want_key);
    to_utf8(def, fallback, sizeof fallback);
    f = fopen(path, "r");
    if (f != NULL) {
        while (fgets(line, sizeof line, f) != NULL) {
            char *s = trim(line), *eq;
            if (*s == ';' || *s == '#' || *s == 0)
                continue;
            if (*s == '[') {
                char *close = strchr(s, ']');
                if (close != NULL)
                    *close = 0;
                in_section = strcasecmp(trim(s + 1), want_app) == 0;
                continue;
            }
            eq = strchr(s, '=');
            if (!in_section || eq == NULL)
                continue;
            *eq = 0;
            if (strcasecmp(trim(s), want_key) == 0) {
                fclose(f);
                return copy_out(trim(eq + 1), ret, size);
            }
        }
        fclose(f);
    }
    return copy_out(trim(fallback), ret, size);
}

int GetPrivateProfileString(const wchar16 *app, const wchar16 *key, const wchar16 *def,
                            wchar16 *ret, int size, const wchar16 *file)
{
    return GetPrivateProfileStringW(app, key, def, ret, size, file);
}
