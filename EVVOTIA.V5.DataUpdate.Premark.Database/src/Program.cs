/*
 * Passes a database name from the command line to a native premarking routine and returns that
 * routine's 16-bit status as the process exit code, with 1 for a missing name and 2 for any thrown
 * exception.
 */
using System;
using System.Runtime.InteropServices;

namespace EVVOTIA.V5.DataUpdate.Premark.Database
{
	class Program
	{
        const string EvvotiaDatabaseDll = "EVVOTIA.V5.DB.dll";

        /// <summary>
        /// Cdecl call; the name is marshalled as a null-terminated ANSI string.
        /// </summary>
        [DllImport(EvvotiaDatabaseDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt16 DB_PreMarkDatabase(
            [MarshalAs(UnmanagedType.LPStr)] string dbName);

        static int Main(string[] args)
        {
            string databaseName = null;
            
            try
            {
                if (args.Length < 1 || String.IsNullOrEmpty(args[0]))
                {
                    Console.WriteLine("Database name parameter is missing");                    
                    return 1;
                }
                
                databaseName = args[0];

                // The unsigned 16-bit result widens to int unchanged.
                return DB_PreMarkDatabase(databaseName);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Premarking failed for database {0}. {1}", databaseName, ex.ToString());                
            }

            // Reached only after an exception.
            return 2;
        }
    }
}
