/* Stand-in for the kernel32 and user32 functions that rbDeleteControl P/Invokes, for Mono on Linux
 * (mapped by RBDeleteControl.dll.config). GetPrivateProfileStringW reads the INI file for real:
 * Mono hands the caller's UTF-16 string buffer over as it is, as Windows does, and the value or
 * the default is written there. The hook functions are a plain stand-in: Mono's message boxes are
 * not Win32 dialogs, so a hook is accepted and never called. */
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <stdint.h>
#include <unistd.h>
#include <sys/syscall.h>

typedef uint16_t WCHAR;

/* UTF-16 to UTF-8 (BMP) */
static void to_utf8(const WCHAR *src, char *dst, size_t size)
{
    size_t n = 0;
    if (src == NULL) {
        dst[0] = 0;
        return;
    }
    for (; *src && n + 4 < size; src++) {
        WCHAR c = *src;
        if (c < 0x80) {
            dst[n++] = (char)c;
        } else if (c < 0x800) {
            dst[n++] = (char)(0xC0 | (c >> 6));
            dst[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            dst[n++] = (char)(0xE0 | (c >> 12));
            dst[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            dst[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    dst[n] = 0;
}

/* UTF-8 to UTF-16 into a buffer of size characters, NUL-terminated; returns the length */
static int to_utf16(const char *src, WCHAR *dst, int size)
{
    int n = 0;
    const unsigned char *s = (const unsigned char *)src;
    while (*s && n < size - 1) {
        if (*s < 0x80) {
            dst[n++] = *s++;
        } else if ((*s & 0xE0) == 0xC0 && s[1]) {
            dst[n++] = (WCHAR)(((s[0] & 0x1F) << 6) | (s[1] & 0x3F));
            s += 2;
        } else if ((*s & 0xF0) == 0xE0 && s[1] && s[2]) {
            dst[n++] = (WCHAR)(((s[0] & 0x0F) << 12) | ((s[1] & 0x3F) << 6) | (s[2] & 0x3F));
            s += 3;
        } else {
            dst[n++] = '?';
            s++;
        }
    }
    dst[n] = 0;
    return n;
}

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = 0;
    return s;
}

int GetPrivateProfileStringW(const WCHAR *lpAppName, const WCHAR *lpKeyName, const WCHAR *lpDefault,
                             WCHAR *lpReturnedString, int nSize, const WCHAR *lpFileName)
{
    char app[512], key[512], file[4096], line[4096], value[4096];
    int in_section = 0, found = 0;
    FILE *f;

    to_utf8(lpAppName, app, sizeof app);
    to_utf8(lpKeyName, key, sizeof key);
    to_utf8(lpFileName, file, sizeof file);
    to_utf8(lpDefault, value, sizeof value);

    f = lpFileName != NULL ? fopen(file, "r") : NULL;
    while (f != NULL && !found && fgets(line, sizeof line, f) != NULL) {
        char *p = trim(line), *eq;
        if (strncmp(p, "\xEF\xBB\xBF", 3) == 0) p += 3;
        if (*p == '[') {
            char *close = strchr(p, ']');
            if (close != NULL) *close = 0;
            in_section = strcasecmp(trim(p + 1), app) == 0;
        } else if (in_section && (eq = strchr(p, '=')) != NULL) {
            *eq = 0;
            if (strcasecmp(trim(p), key) == 0) {
                strncpy(value, trim(eq + 1), sizeof value - 1);
                value[sizeof value - 1] = 0;
                found = 1;
            }
        }
    }
    if (f != NULL) fclose(f);
    if (nSize <= 0) return 0;
    return to_utf16(value, lpReturnedString, nSize);
}

unsigned int GetCurrentThreadId(void)
{
    return (unsigned int)syscall(SYS_gettid);
}

int SetWindowsHookEx(int idHook, void *lpfn, void *hInstance, int threadId)
{
    return 1;
}

int CallNextHookEx(int idHook, int nCode, void *wParam, void *lParam)
{
    return 0;
}

int UnhookWindowsHookEx(int idHook)
{
    return 1;
}

int SetDlgItemText(void *hWnd, int nIDDlgItem, const char *lpString)
{
    return 1;
}
