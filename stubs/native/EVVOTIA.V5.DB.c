/* Stands in for EVVOTIA.V5.DB.dll, the database calls of the vehicle database engine (not shipped)
 * that the Data Update service (013) and the premark tool (005) import: DB_GetDatabaseList,
 * DB_GetDatabaseDates, DB_GetUpdatesList, DB_GetUpdatesLongList and DB_PreMarkDatabase. The
 * databases are folders of $EVVOTIA_DB_DIR, in the formats evvotia_db.h describes. */
#include "evvotia_db.h"

#define DB_OK 0
#define DB_NOT_INSTALLED 10
#define DB_WRITE_FAILED 11

/* The dates asked for, '~'-separated in the order last update, cut-off, database timestamp;
 * the last update is the database timestamp while no update has been applied.
 * "DB_DOES_NOT_EXIST" for a database that is not installed, "DB_FAILED_TO_CONNECT" when the
 * data folder is not there or the database's file cannot be read. */
static char *dates(const char *name, int last, int earliest, int file)
{
    char folder[4096], dbs[4096], stamp[64], cutoff[64], updated[DB_TIME_SIZE], out[128] = "";
    const char *root = getenv("EVVOTIA_DB_DIR");
    struct stat st;
    if (!root || stat(root, &st) != 0 || !S_ISDIR(st.st_mode))
        return strdup("DB_FAILED_TO_CONNECT");
    if (!db_folder(name, folder, sizeof folder))
        return strdup("DB_DOES_NOT_EXIST");
    db_file(folder, NULL, dbs, sizeof dbs);
    if (stat(dbs, &st) != 0)
        return strdup("DB_DOES_NOT_EXIST");
    if (!db_value(dbs, "Timestamp", stamp, sizeof stamp) || !db_value(dbs, "CutOff", cutoff, sizeof cutoff))
        return strdup("DB_FAILED_TO_CONNECT");
    if (!db_last_update(folder, updated))
        snprintf(updated, sizeof updated, "%.19s", stamp);
    const char *fields[] = { last ? updated : NULL, earliest ? cutoff : NULL, file ? stamp : NULL };
    for (int i = 0; i < 3; i++) {
        if (fields[i]) {
            if (*out)
                strcat(out, "~");
            strncat(out, fields[i], 19);
        }
    }
    return strdup(out);
}

char *DB_GetDatabaseDates(const char *name, int bLastUpdateTime, int bEarliestUpdateTime, int bDatabaseFileTime)
{
    return dates(name, bLastUpdateTime, bEarliestUpdateTime, bDatabaseFileTime);
}

/* "CODE=dates" for each installed database, ','-separated. */
char *DB_GetDatabaseList(int bLastUpdateTime, int bEarliestUpdateTime, int bDatabaseFileTime)
{
    const char *root = getenv("EVVOTIA_DB_DIR");
    DIR *dir = root ? opendir(root) : NULL;
    if (!dir)
        return strdup("DB_FAILED_TO_CONNECT");
    size_t size = 1, length = 0;
    char *list = calloc(1, size);
    for (struct dirent *e; (e = readdir(dir));) {
        char folder[4096], dbs[4096];
        struct stat st;
        if (e->d_name[0] == '.')
            continue;
        snprintf(folder, sizeof folder, "%s/%s", root, e->d_name);
        db_file(folder, NULL, dbs, sizeof dbs);
        if (stat(dbs, &st) != 0)
            continue;
        char *d = dates(e->d_name, bLastUpdateTime, bEarliestUpdateTime, bDatabaseFileTime);
        size += strlen(e->d_name) + strlen(d) + 2;
        list = realloc(list, size);
        length += sprintf(list + length, "%s%s=%s", length ? "," : "", e->d_name, d);
        free(d);
    }
    closedir(dir);
    return list;
}

/* The updates applied, ','-separated "FILE~TIMESTAMP" ("*FILE" for automatic installs), in the
 * order they were applied; empty when there are none. */
char *DB_GetUpdatesList(const char *name)
{
    char folder[4096], path[4096], line[512];
    size_t size = 1, length = 0;
    char *list = calloc(1, size);
    if (!db_folder(name, folder, sizeof folder))
        return list;
    db_file(folder, "UPDATES.TXT", path, sizeof path);
    FILE *f = fopen(path, "r");
    if (!f)
        return list;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (!*line)
            continue;
        size += strlen(line) + 1;
        list = realloc(list, size);
        length += sprintf(list + length, "%s%s", length ? "," : "", line);
    }
    fclose(f);
    return list;
}

/* The same list written into the caller's buffer (cut to fit); returns its whole length. */
int DB_GetUpdatesLongList(const char *name, char *result, int length)
{
    char *list = DB_GetUpdatesList(name);
    int whole = (int)strlen(list);
    if (result && length > 0)
        snprintf(result, (size_t)length, "%s", list);
    free(list);
    return whole;
}

/* Marks the database's data as premarked, now. */
unsigned short DB_PreMarkDatabase(const char *name)
{
    char folder[4096], dbs[4096], path[4096], now[DB_TIME_SIZE];
    struct stat st;
    if (!db_folder(name, folder, sizeof folder))
        return DB_NOT_INSTALLED;
    db_file(folder, NULL, dbs, sizeof dbs);
    if (stat(dbs, &st) != 0)
        return DB_NOT_INSTALLED;
    db_file(folder, "PREMARK.TXT", path, sizeof path);
    FILE *f = fopen(path, "w");
    if (!f)
        return DB_WRITE_FAILED;
    db_time(time(NULL), now);
    fprintf(f, "Premarked=%s\n", now);
    fclose(f);
    return DB_OK;
}
