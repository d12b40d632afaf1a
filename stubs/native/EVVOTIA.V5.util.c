/* Stands in for the V5 client's native utility library (EVVOTIA.V5.util.dll): Util_licNewGetILC
 * gives the installed licence's number and its 38-character code, as the licence manager (025)
 * finds them: the profile folder %APPDATA%\EVVOTIA\V5 (under Mono $XDG_CONFIG_HOME, else
 * $HOME/.config), its user.ini [Licence Control] LicenceNo, and that licence's file
 * LC<LicenceNo>.enc in [Licence Control] LicencePath, else in the profile's LICENCE folder, whose
 * [Licence] LicenceCode is the code. With no licence installed it finds none and answers 0. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define CODE_LENGTH 38

static void trim(char *text)
{
    size_t n = strlen(text);
    while (n > 0 && isspace((unsigned char)text[n - 1]))
        text[--n] = 0;
    size_t start = strspn(text, " \t");
    memmove(text, text + start, n - start + 1);
}

/* The value of key in [section] of an INI file, names matched without regard to case; 0 when none. */
static int ini_value(const char *file, const char *section, const char *key, char *value, size_t size)
{
    FILE *f = fopen(file, "r");
    char line[1024];
    int in_section = 0, found = 0;
    if (!f)
        return 0;
    while (!found && fgets(line, sizeof line, f)) {
        trim(line);
        if (line[0] == '[') {
            char *end = strchr(line, ']');
            if (end)
                *end = 0;
            in_section = !strcasecmp(line + 1, section);
        } else if (in_section && line[0] != ';') {
            char *equals = strchr(line, '=');
            if (!equals)
                continue;
            *equals = 0;
            trim(line);
            if (!strcasecmp(line, key)) {
                snprintf(value, size, "%s", equals + 1);
                trim(value);
                found = 1;
            }
        }
    }
    fclose(f);
    return found;
}

/* A path of a settings file for this system: "\" becomes "/". */
static void local_path(char *path)
{
    for (; *path; path++)
        if (*path == '\\')
            *path = '/';
}

int Util_licNewGetILC(int *licence_number, char *code)
{
    char profile[1024], user_ini[1100], folder[1024], file[1200], number[32], value[128];
    const char *config = getenv("XDG_CONFIG_HOME");
    if (config && *config)
        snprintf(profile, sizeof profile, "%s/EVVOTIA/V5", config);
    else
        snprintf(profile, sizeof profile, "%s/.config/EVVOTIA/V5", getenv("HOME") ? getenv("HOME") : "");
    snprintf(user_ini, sizeof user_ini, "%s/user.ini", profile);

    if (!ini_value(user_ini, "Licence Control", "LicenceNo", number, sizeof number) || atoi(number) <= 0)
        return 0;
    if (ini_value(user_ini, "Licence Control", "LicencePath", folder, sizeof folder))
        local_path(folder);
    else
        snprintf(folder, sizeof folder, "%s/LICENCE", profile);
    snprintf(file, sizeof file, "%s/LC%s.enc", folder, number);

    if (!ini_value(file, "Licence", "LicenceCode", value, sizeof value) || strlen(value) != CODE_LENGTH)
        return 0;
    *licence_number = atoi(number);
    strcpy(code, value);
    return 1;
}
