/*
 * Resolves assemblies the runtime could not find by loading a DLL with the requested simple name
 * from the directory of this assembly's code base. It returns null when no such file exists, and
 * logs a warning unless that name contains ".resources.dll".
 */
using System;
using System.IO;
using System.Reflection;
using log4net;

namespace EVVOTIA.V5.Shared.Configuration
{
    public static class AssemblyResolver
    {
        private static readonly ILog _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static Assembly EventHandler(object sender, ResolveEventArgs args)
        {
            var requested = new AssemblyName(args.Name).Name;
            var baseDir = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            var asmFile = Path.Combine(baseDir, requested + ".dll");

            if (string.IsNullOrEmpty(asmFile) || !File.Exists(asmFile))
            {
                if (!requested.Contains(".resources.dll"))
                    _log.WarnFormat("Failed to find assembly {0}", asmFile);
                return null;
            }

            return Assembly.LoadFrom(asmFile);
        }
    }
}
