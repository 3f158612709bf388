/*
 * Stand-in for the kernel32.dll INI-file calls that Mono lacks on Linux: reads real INI files
 * (ANSI text, section names matched without regard to case, as Windows does). Built by build.sh
 * into bin/libkernel32.so, which the test project copies beside the test assemblies, where Mono
 * finds it for kernel32.dll.
 */
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s))
        s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1]))
        *--e = 0;
    return s;
}

/* Copies the lines of the first section named lpAppName as "line\0line\0\0" and returns the
   count of characters copied without the last \0. A section that does not fit is cut and
   nSize - 2 is returned; a missing file or section gives an empty list and 0. */
int GetPrivateProfileSection(const char *lpAppName, char *lpReturnedString, int nSize, const char *lpFileName)
{
    FILE *f;
    char line[4096];
    int n = 0, in = 0, found = 0;
    if (nSize < 2)
        return 0;
    lpReturnedString[0] = lpReturnedString[1] = 0;
    f = fopen(lpFileName, "r");
    if (!f)
        return 0;
    while (fgets(line, sizeof line, f))
    {
        char *s = trim(line);
        int len;
        if (*s == '[')
        {
            char *e = strchr(s, ']');
            if (found)
                break;
            if (e)
                *e = 0;
            in = found = strcasecmp(trim(s + 1), lpAppName) == 0;
            continue;
        }
        if (!in || !*s)
            continue;
        len = strlen(s);
        if (n + len + 2 > nSize)
        {
            if (nSize - 2 > n)
                memcpy(lpReturnedString + n, s, nSize - 2 - n);
            lpReturnedString[nSize - 2] = lpReturnedString[nSize - 1] = 0;
            fclose(f);
            return nSize - 2;
        }
        memcpy(lpReturnedString + n, s, len + 1);
        n += len + 1;
    }
    lpReturnedString[n] = 0;
    fclose(f);
    return n;
}

/* Copies the value of lpKeyName in section lpAppName (lpDefault when there is
   none), cut to nSize - 1 characters, and returns its length; keys matched without regard to
   case. Used by 003's ReadWriteINIfile.ReadString (012's settings file). */
int GetPrivateProfileString(const char *lpAppName, const char *lpKeyName, const char *lpDefault,
                            char *lpReturnedString, int nSize, const char *lpFileName)
{
    FILE *f;
    char line[4096];
    const char *value = lpDefault ? lpDefault : "";
    int in = 0, n;
    if (nSize < 1)
        return 0;
    f = fopen(lpFileName, "r");
    while (f && fgets(line, sizeof line, f))
    {
        char *s = trim(line), *eq;
        if (*s == '[')
        {
            char *e = strchr(s, ']');
            if (e)
                *e = 0;
            in = strcasecmp(trim(s + 1), lpAppName) == 0;
            continue;
        }
        if (!in || !(eq = strchr(s, '=')))
            continue;
        *eq = 0;
        if (strcasecmp(trim(s), lpKeyName) == 0)
        {
            value = trim(eq + 1);
            break;
        }
    }
    n = strlen(value);
    if (n > nSize - 1)
        n = nSize - 1;
    memcpy(lpReturnedString, value, n);
    lpReturnedString[n] = 0;
    if (f)
        fclose(f);
    return n;
}
