using System.Drawing;

namespace EVVOTIA.V5.V5Monitor.UI.Properties
{
    /// <summary>
    /// The tray's status icons: Resources\v5green16.ico, v5yellow16.ico and v5red16.ico, embedded in
    /// the assembly (the windows name the same files by their pack URIs).
    /// </summary>
    internal static class Resources
    {
        internal static readonly Icon v5green16 = Load("v5green16");

        internal static readonly Icon v5yellow16 = Load("v5yellow16");

        internal static readonly Icon v5red16 = Load("v5red16");

        private static Icon Load(string name)
        {
            return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("EVVOTIA.V5.V5Monitor.UI.Resources." + name + ".ico"));
        }
    }
}
