/*
 * Runs a quick data update from the command line. It checks three arguments, then passes the
 * database name and update file to a native library, connecting first and processing second. The
 * first nonzero native code becomes the exit code, and 1 or 2 mark bad arguments or a missing
 * file. The finally block disconnects on each return or exception.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace EVVOTIA.V5.DataUpdate.QuickUpdate.Installer
{
    internal class Program
    {
        private const string EvvotiaQuickUpdateDll = "EVVOTIA.V5.QU.core.dll";

        [DllImport(EvvotiaQuickUpdateDll, CallingConvention = CallingConvention.Cdecl)]
        static extern uint Update_ConnectDatabase(string dbName);

        [DllImport(EvvotiaQuickUpdateDll, CallingConvention = CallingConvention.Cdecl)]
        static extern uint Update_ProcessFile(string fileName, bool autoInstall);

        [DllImport(EvvotiaQuickUpdateDll, CallingConvention = CallingConvention.Cdecl)]
        static extern void Update_CancelUpdate();

        [DllImport(EvvotiaQuickUpdateDll, CallingConvention = CallingConvention.Cdecl)]
        static extern void Update_DisconnectDatabase();  //Disconnect from the database

        static int Main(string[] args)
        {
            try
            {
                if (args.Length != 3)
                {
                    Console.WriteLine("Invalid parameters. Check database name, Quick Update filename and auto install flag parameters have been specified");
                    return 1;
                }

                var databaseName = args[0];
                // Passed on as given: upper-casing it breaks the path on a case-sensitive file
                // system.
                var fileName = args[1];
                // Only "true" or "false" are accepted, in any case; anything else throws
                // FormatException, which leaves Main once the finally block has run.
                var autoInstall = Convert.ToBoolean(args[2]);

                if (!File.Exists(fileName))
                {
                    Console.WriteLine("Filename {0} does not exist", fileName);
                    return 2;
                }

                var result = Update_ConnectDatabase(databaseName);
                // Native calls return 0 for success; any other code ends the run, so the file is
                // not processed when connecting fails.
                if (result > 0)
                    return (int) result;
                result = Update_ProcessFile(fileName, autoInstall);
                if (result > 0)
                    return (int)result;
            }
            finally
            {
                Update_DisconnectDatabase();
            }

            return 0;
        }
    }
}
