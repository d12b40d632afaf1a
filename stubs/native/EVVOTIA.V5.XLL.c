/* Stands in for the add-in's native XLL (EVVOTIA.V5.XLL), which Excel loads beside the add-in
 * (024): the entry points the add-in calls directly (NativeMethods). The XLL's macros, which the
 * add-in runs through Excel's Application.Run, reach the Excel stand-in instead, which records
 * them; so no macro creates a task here, and no workbook is one: g_fnCurrentTask answers
 * NOT_A_TASK. The database and subject group a new task takes (the default) are kept for the
 * process; a name is at most 8 characters, the size of the XLL's buffers. Notes belong beside a
 * task's vehicles in its sheet; with no task they are accepted and not kept. */
#include <string.h>

#define NOT_A_TASK 33013
#define NAME_LENGTH 8

static char default_database[NAME_LENGTH + 1];
static int default_subject_group;

unsigned short g_fnCurrentTask(short *task)
{
    *task = 0;
    return NOT_A_TASK;
}

unsigned short g_fnGetDatabaseInfo(short task, char *database, int *subject_group)
{
    return NOT_A_TASK;
}

unsigned short g_fnGetDefaultDatabaseInfo(char *database, int *subject_group)
{
    strcpy(database, default_database);
    *subject_group = default_subject_group;
    return 0;
}

unsigned short g_fnSetDefaultDatabaseInfo(const char *database, int subject_group)
{
    strncpy(default_database, database ? database : "", NAME_LENGTH);
    default_database[NAME_LENGTH] = 0;
    default_subject_group = subject_group;
    return 0;
}

unsigned short g_fnSetSubjectGroup(short task, int subject_group)
{
    return NOT_A_TASK;
}

int g_fnHasDataInSheet(short task)
{
    return 0;
}

unsigned short g_fnAddNote(int vehicle_index, const char *note)
{
    return 0;
}

unsigned short g_fnClearNote(int vehicle_index)
{
    return 0;
}
