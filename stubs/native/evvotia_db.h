/* What the stand-ins of the vehicle database engine (EVVOTIA.V5.DB.c, EVVOTIA.V5.QU.core.c) share:
 * the engine's data folder and the plain files that hold a database's state there.
 *
 * The data folder is named by the environment variable EVVOTIA_DB_DIR. Each installed database
 * is a folder named by its code (looked up without regard to case) holding:
 *   CODE.DBS     "Timestamp=..." (the database package's date) and "CutOff=..." (updates older
 *                than this do not apply), written by DatabaseInstallManager.Install;
 *   UPDATES.TXT  the quick updates applied, one a line in the order applied, "FILE~TIMESTAMP",
 *                with "*" before the file of an automatic install;
 *   PREMARK.TXT  "Premarked=..." once the database has been premarked.
 * All times are UTC, written "yyyy-MM-dd-HH.mm.ss" as the engine returns them. */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>

#define DB_TIME_SIZE 20

/* Writes the database's folder into path; 0 when the data folder or the database is not there. */
static int db_folder(const char *name, char *path, size_t size)
{
    const char *root = getenv("EVVOTIA_DB_DIR");
    int found = 0;
    if (!root || !name || !*name || strchr(name, '/'))
        return 0;
    DIR *dir = opendir(root);
    if (!dir)
        return 0;
    for (struct dirent *e; !found && (e = readdir(dir));) {
        if (e->d_name[0] != '.' && !strcasecmp(e->d_name, name)) {
            snprintf(path, size, "%s/%s", root, e->d_name);
            found = 1;
        }
    }
    closedir(dir);
    return found;
}

/* Writes the path of the file of the database's folder into path. */
static void db_file(const char *folder, const char *file, char *path, size_t size)
{
    if (file)
        snprintf(path, size, "%s/%s", folder, file);
    else
        snprintf(path, size, "%s/%s.DBS", folder, strrchr(folder, '/') + 1);
}

/* Copies the value of "key=value" in the file into value; 0 when there is none. */
static int db_value(const char *path, const char *key, char *value, size_t size)
{
    char line[512];
    int found = 0;
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    while (!found && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *eq = strchr(line, '=');
        if (eq && (size_t)(eq - line) == strlen(key) && !strncasecmp(line, key, eq - line)) {
            snprintf(value, size, "%s", eq + 1);
            found = 1;
        }
    }
    fclose(f);
    return found;
}

/* Writes a time in the engine's format. */
static void db_time(time_t t, char *out)
{
    strftime(out, DB_TIME_SIZE, "%Y-%m-%d-%H.%M.%S", gmtime(&t));
}

/* Copies the timestamp of the last update applied into out; 0 when none is. */
static int db_last_update(const char *folder, char *out)
{
    char path[4096], line[512];
    int found = 0;
    db_file(folder, "UPDATES.TXT", path, sizeof path);
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    while (fgets(line, sizeof line, f)) {
        char *tilde = strrchr(line, '~');
        if (tilde) {
            snprintf(out, DB_TIME_SIZE, "%.19s", tilde + 1);
            found = 1;
        }
    }
    fclose(f);
    return found;
}
