using System.Runtime.InteropServices;
using System.Text;

namespace EVVOTIA.V5.Core.Api
{
    /// <summary>
    /// The entry points of the add-in's native XLL (EVVOTIA.V5.XLL), which Excel has loaded: its
    /// tasks (the workbooks it keeps a query for), the default database and the notes shown beside
    /// the vehicles. The XLL's macros are run through Excel instead (Connect.Execute).
    /// </summary>
    internal static class NativeMethods
    {
        private const string Xll = "EVVOTIA.V5.XLL";

        /// <summary>The active workbook's task; answers WorkbookContext.NotATask and 0 when it has none.</summary>
        [DllImport(Xll)]
        internal static extern ushort g_fnCurrentTask(ref short taskID);

        /// <summary>The task's database name (at most 8 characters) and subject group.</summary>
        [DllImport(Xll)]
        internal static extern ushort g_fnGetDatabaseInfo(short taskID, StringBuilder databaseName, ref int subjectGroup);

        /// <summary>The database and subject group a new task takes.</summary>
        [DllImport(Xll)]
        internal static extern ushort g_fnGetDefaultDatabaseInfo(StringBuilder databaseName, ref int subjectGroup);

        [DllImport(Xll)]
        internal static extern ushort g_fnSetDefaultDatabaseInfo(string databaseName, int subjectGroup);

        [DllImport(Xll)]
        internal static extern ushort g_fnSetSubjectGroup(short taskID, int subjectGroup);

        /// <summary>True when the task's worksheet already holds query output.</summary>
        [DllImport(Xll)]
        internal static extern bool g_fnHasDataInSheet(short taskID);

        /// <summary>Sets the note of the vehicle with this index; index 0 is the note about the whole query.</summary>
        [DllImport(Xll)]
        internal static extern ushort g_fnAddNote(int vehicleIndex, string note);

        [DllImport(Xll)]
        internal static extern ushort g_fnClearNote(int vehicleIndex);
    }
}
