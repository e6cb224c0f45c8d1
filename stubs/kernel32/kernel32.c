/* Stand-in for KERNEL32.DLL's GetPrivateProfileString, which Mono on Linux lacks: reads the value
 * of key in section [app] of an ini file. Mono passes the strings as UTF-8. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

/* Trims spaces and line ends on both sides, in place. */
static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

static int copy_out(const char *value, char *buffer, int size)
{
    int n;
    if (buffer == NULL || size < 1)
        return 0;
    n = (int)strlen(value);
    if (n > size - 1)
        n = size - 1;
    memcpy(buffer, value, n);
    buffer[n] = '\0';
    return n;
}

int GetPrivateProfileString(const char *app, const char *key, const char *def, char *buffer, int size, const char *file)
{
    char path[4096], line[4096];
    char *p, *name, *eq;
    int in_section = 0;
    FILE *f;

    if (def == NULL)
        def = "";
    if (app == NULL || key == NULL || file == NULL || strlen(file) >= sizeof path)
        return copy_out(def, buffer, size);
    strcpy(path, file);
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    f = fopen(path, "r");
    if (f == NULL)
        return copy_out(def, buffer, size);
    while (fgets(line, sizeof line, f) != NULL) {
        name = trim(line);
        if (*name == '[') {
            p = strchr(name, ']');
            if (p != NULL)
                *p = '\0';
            in_section = strcasecmp(trim(name + 1), app) == 0;
            continue;
        }
        eq = strchr(name, '=');
        if (!in_section || eq == NULL)
            continue;
        *eq = '\0';
        if (strcasecmp(trim(name), key) == 0) {
            fclose(f);
            return copy_out(trim(eq + 1), buffer, size);
        }
    }
    fclose(f);
    return copy_out(def, buffer, size);
}
