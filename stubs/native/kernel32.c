/*
 * Stand-in for the kernel32.dll INI-file calls that Mono lacks on Linux: reads and writes real INI
 * files (ANSI text, section names matched without regard to case, as Windows does); and for the
 * mailslot calls of 011's csMailSlot (local datagram sockets, see below). Built by build.sh
 * into bin/libkernel32.so, which the test project copies beside the test assemblies, where Mono
 * finds it for kernel32.dll.
 */
#include <stdio.h>
#include <stdlib.h>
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

/* Opens the file named, its \ taken as / (Windows takes either in a path). */
static FILE *openFile(const char *name, const char *mode)
{
    char path[4096], *c;
    snprintf(path, sizeof path, "%s", name);
    for (c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    return fopen(path, mode);
}

/* Appends s and its \0 to the list at *n; one that does not fit is cut, the list closed with
   two \0 at nSize - 2 (the count returned then) and 0 returned. */
static int add(char *list, int *n, int nSize, const char *s)
{
    int len = strlen(s);
    if (*n + len + 2 > nSize)
    {
        if (nSize - 2 > *n)
            memcpy(list + *n, s, nSize - 2 - *n);
        *n = nSize - 2;
        list[nSize - 2] = list[nSize - 1] = 0;
        return 0;
    }
    memcpy(list + *n, s, len + 1);
    *n += len + 1;
    return 1;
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
    f = openFile(lpFileName, "r");
    if (!f)
        return 0;
    while (fgets(line, sizeof line, f))
    {
        char *s = trim(line);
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
        if (!add(lpReturnedString, &n, nSize, s))
            break;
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
    f = openFile(lpFileName, "r");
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

/* Copies the section names as "name\0name\0\0" and returns the count of characters copied
   without the last \0; a name that does not fit is cut and nSize - 2 is returned. */
int GetPrivateProfileSectionNames(char *lpszReturnBuffer, int nSize, const char *lpFileName)
{
    FILE *f;
    char line[4096];
    int n = 0;
    if (nSize < 2)
        return 0;
    lpszReturnBuffer[0] = lpszReturnBuffer[1] = 0;
    f = openFile(lpFileName, "r");
    if (!f)
        return 0;
    while (fgets(line, sizeof line, f))
    {
        char *s = trim(line), *e;
        if (*s != '[')
            continue;
        if ((e = strchr(s, ']')))
            *e = 0;
        if (!add(lpszReturnBuffer, &n, nSize, trim(s + 1)))
            break;
    }
    lpszReturnBuffer[n] = 0;
    fclose(f);
    return n;
}

/* Sets lpKeyName=lpString in section lpAppName, adding the key at the end of the section and the
   section at the end of the file (made if missing) when they are not there. A null lpString
   deletes the key, a null lpKeyName the whole section. Returns nonzero on success. */
int WritePrivateProfileString(const char *lpAppName, const char *lpKeyName, const char *lpString,
                              const char *lpFileName)
{
    FILE *f = openFile(lpFileName, "r");
    char *text = NULL, line[4096];
    size_t size = 0, used = 0;
    int in = 0, found = 0, done = 0;
    if (!lpAppName)
        return 0;
#define PUT(str) do { size_t l_ = strlen(str); if (used + l_ + 1 > size) { size = (used + l_ + 1) * 2; text = realloc(text, size); } memcpy(text + used, str, l_ + 1); used += l_; } while (0)
#define PUTKEY() do { if (lpKeyName && lpString) { PUT(lpKeyName); PUT("="); PUT(lpString); PUT("\n"); } done = 1; } while (0)
    PUT("");
    while (f && fgets(line, sizeof line, f))
    {
        char copy[4096], *s, *eq;
        strcpy(copy, line);
        s = trim(copy);
        if (*s == '[')
        {
            char *e = strchr(s, ']');
            if (in && !done)
                PUTKEY();
            if (e)
                *e = 0;
            in = strcasecmp(trim(s + 1), lpAppName) == 0;
            found |= in;
            if (in && !lpKeyName)
                continue;
        }
        else if (in && !lpKeyName)
            continue;
        else if (in && !done && (eq = strchr(s, '=')))
        {
            *eq = 0;
            if (strcasecmp(trim(s), lpKeyName) == 0)
            {
                PUTKEY();
                continue;
            }
        }
        PUT(line);
        if (line[strlen(line) - 1] != '\n')
            PUT("\n");
    }
    if (f)
        fclose(f);
    if (in && !done)
        PUTKEY();
    if (!found && lpKeyName && lpString)
    {
        PUT("[");
        PUT(lpAppName);
        PUT("]\n");
        PUTKEY();
    }
    f = openFile(lpFileName, "w");
    if (f)
    {
        fputs(text, f);
        fclose(f);
    }
    free(text);
    return f != NULL;
}

/* Mailslots (csMailSlot): a mailslot "\\.\mailslot\Name" is a local datagram socket
   /tmp/mailslot_Name; each message written is one datagram, read whole. Handles are the
   socket descriptors. */
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

static void mailslotAddress(const char *name, struct sockaddr_un *addr)
{
    const char *slot = strrchr(name, '\\');
    memset(addr, 0, sizeof *addr);
    addr->sun_family = AF_UNIX;
    snprintf(addr->sun_path, sizeof addr->sun_path, "/tmp/mailslot_%s", slot ? slot + 1 : name);
}

static int isMailslotName(const char *name)
{
    return name && strncasecmp(name, "\\\\.\\mailslot\\", 13) == 0;
}

/* The reading end; returns -1 (INVALID_HANDLE_VALUE) when it cannot be made. */
long CreateMailslot(const char *lpName, int nMaxMessageSize, int lReadTimeout, void *lpSecurityAttributes)
{
    struct sockaddr_un addr;
    int fd;
    if (!isMailslotName(lpName))
        return -1;
    mailslotAddress(lpName, &addr);
    fd = socket(AF_UNIX, SOCK_DGRAM, 0);
    if (fd < 0)
        return -1;
    unlink(addr.sun_path);
    if (bind(fd, (struct sockaddr *)&addr, sizeof addr) != 0)
    {
        close(fd);
        return -1;
    }
    return fd;
}

/* Only mailslot names are opened (the writing end, to an existing mailslot). */
long CreateFile(const char *fileName, unsigned int desiredAccess, unsigned int shareMode, void *securityAttributes,
                unsigned int creationDisposition, int flagsAndAttributes, void *hTemplateFile)
{
    struct sockaddr_un addr;
    int fd;
    if (!isMailslotName(fileName))
        return -1;
    mailslotAddress(fileName, &addr);
    fd = socket(AF_UNIX, SOCK_DGRAM, 0);
    if (fd < 0)
        return -1;
    if (connect(fd, (struct sockaddr *)&addr, sizeof addr) != 0)
    {
        close(fd);
        return -1;
    }
    return fd;
}

/* Size of the next message and 1, or -1 (MAILSLOT_NO_MESSAGE) and 0 when none waits. */
int GetMailslotInfo(long hMailslot, int *lpMaxMessageSize, int *lpNextSize, int *lpMessageCount, int *lpReadTimeout)
{
    char byte;
    long n = recv((int)hMailslot, &byte, 1, MSG_PEEK | MSG_DONTWAIT | MSG_TRUNC);
    if (n < 0)
    {
        *lpNextSize = -1;
        *lpMessageCount = 0;
        return 1;
    }
    *lpNextSize = (int)n;
    *lpMessageCount = 1;
    return 1;
}

int ReadFile(long handle, char *bytes, int numBytesToRead, int *numBytesRead, void *overlapped)
{
    long n = recv((int)handle, bytes, numBytesToRead, 0);
    *numBytesRead = n < 0 ? 0 : (int)n;
    return n >= 0;
}

int WriteFile(long handle, const char *bytes, int numBytesToWrite, int *numBytesWritten, void *overlapped)
{
    long n = send((int)handle, bytes, numBytesToWrite, 0);
    *numBytesWritten = n < 0 ? 0 : (int)n;
    return n >= 0;
}

int CloseHandle(long handle)
{
    return close((int)handle) == 0;
}

/* the names csMailSlot's CharSet.Auto declarations are looked up by */
long CreateMailslotA(const char *lpName, int nMaxMessageSize, int lReadTimeout, void *lpSecurityAttributes)
{
    return CreateMailslot(lpName, nMaxMessageSize, lReadTimeout, lpSecurityAttributes);
}

long CreateFileA(const char *fileName, unsigned int desiredAccess, unsigned int shareMode, void *securityAttributes,
                 unsigned int creationDisposition, int flagsAndAttributes, void *hTemplateFile)
{
    return CreateFile(fileName, desiredAccess, shareMode, securityAttributes, creationDisposition, flagsAndAttributes, hTemplateFile);
}
