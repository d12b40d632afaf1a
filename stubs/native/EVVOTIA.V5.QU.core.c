/* Stands in for EVVOTIA.V5.QU.core.dll, the quick-update calls of the vehicle database engine (not
 * shipped) that the Data Update service (013) and the quick-update installer (014) import:
 * Update_ConnectDatabase, Update_ProcessFile, Update_CancelUpdate and Update_DisconnectDatabase.
 * Applying an update appends it to the database's UPDATES.TXT (see evvotia_db.h); an update is
 * known by its file name and its timestamp, the file's last write time. */
#include "evvotia_db.h"

#define QU_OK 0
#define QU_DATABASE_NOT_INSTALLED 10
#define QU_NOT_CONNECTED 20
#define QU_FILE_NOT_FOUND 21
#define QU_NOT_A_QUICK_UPDATE 22
#define QU_ALREADY_APPLIED 23
#define QU_OUT_OF_ORDER 24
#define QU_WRITE_FAILED 25

/* The folder of the database this process is connected to; empty when it is not connected. */
static char connected[4096];

unsigned Update_ConnectDatabase(const char *name)
{
    char folder[4096], dbs[4096];
    struct stat st;
    connected[0] = 0;
    if (!db_folder(name, folder, sizeof folder))
        return QU_DATABASE_NOT_INSTALLED;
    db_file(folder, NULL, dbs, sizeof dbs);
    if (stat(dbs, &st) != 0)
        return QU_DATABASE_NOT_INSTALLED;
    snprintf(connected, sizeof connected, "%s", folder);
    return QU_OK;
}

/* Applies the quick update (a file whose extension starts with V, M or T: volumes, model mix or
 * specifications). Updates apply in time order: one no newer than the database's cut-off or
 * than the last update applied is refused, and so is one applied already. */
unsigned Update_ProcessFile(const char *fileName, int autoInstall)
{
    char dbs[4096], path[4096], line[512], cutoff[64], last[DB_TIME_SIZE] = "", stamp[DB_TIME_SIZE];
    struct stat st;
    if (!connected[0])
        return QU_NOT_CONNECTED;
    if (!fileName || stat(fileName, &st) != 0 || !S_ISREG(st.st_mode))
        return QU_FILE_NOT_FOUND;
    const char *base = strrchr(fileName, '/') ? strrchr(fileName, '/') + 1 : fileName;
    const char *dot = strrchr(base, '.');
    if (!dot || !dot[1] || !strchr("VvMmTt", dot[1]))
        return QU_NOT_A_QUICK_UPDATE;
    db_time(st.st_mtime, stamp);

    db_file(connected, "UPDATES.TXT", path, sizeof path);
    FILE *f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *name = line[0] == '*' ? line + 1 : line, *tilde = strrchr(line, '~');
        if (tilde && (size_t)(tilde - name) == strlen(base) && !strncasecmp(name, base, strlen(base))
            && !strcmp(tilde + 1, stamp)) {
            fclose(f);
            return QU_ALREADY_APPLIED;
        }
    }
    if (f)
        fclose(f);
    db_file(connected, NULL, dbs, sizeof dbs);
    db_last_update(connected, last);
    if (!db_value(dbs, "CutOff", cutoff, sizeof cutoff) || strcmp(stamp, cutoff) <= 0 || strcmp(stamp, last) <= 0)
        return QU_OUT_OF_ORDER;

    f = fopen(path, "a");
    if (!f)
        return QU_WRITE_FAILED;
    fprintf(f, "%s%s~%s\n", autoInstall ? "*" : "", base, stamp);
    fclose(f);
    return QU_OK;
}

/* Processing runs to its end inside Update_ProcessFile, so there is never an update in progress
 * to cancel. */
void Update_CancelUpdate(void)
{
}

void Update_DisconnectDatabase(void)
{
    connected[0] = 0;
}
