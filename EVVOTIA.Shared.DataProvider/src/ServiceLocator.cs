using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace EVVOTIA.Shared.DataProvider
{
    /// <summary>Finds the implementation of a contract in a plug-in assembly.</summary>
    public static class ServiceLocator
    {
        /// <summary>
        /// A new instance of the first public class of the assembly that implements T; null when
        /// the file is missing or holds none.
        /// </summary>
        public static T GetInstance<T>(string assemblyPath) where T : class
        {
            if (!File.Exists(assemblyPath))
                return null;

            var type = Assembly.LoadFrom(assemblyPath).GetExportedTypes()
                .FirstOrDefault(t => t.IsClass && !t.IsAbstract && typeof(T).IsAssignableFrom(t));
            return type == null ? null : (T)Activator.CreateInstance(type);
        }
    }
}
