using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace EVVOTIA.V5.Shared.UI.Styles.UtiHelper
{
    /// <summary>
    /// Turns a path on a mapped network drive into its UNC path (\\server\share\...).
    /// </summary>
    public static class UNCPath
    {
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        /// <summary>
        /// The UNC path of a path on a mapped drive; any other path as it is.
        /// </summary>
        public static string GetUNCPath(string path)
        {
            if (string.IsNullOrEmpty(path) || path.Length < 2 || path[1] != ':'
                || new DriveInfo(path.Substring(0, 1)).DriveType != DriveType.Network)
            {
                return path;
            }

            var remoteName = new StringBuilder(512);
            int length = remoteName.Capacity;
            return WNetGetConnection(path.Substring(0, 2), remoteName, ref length) == 0
                ? remoteName.ToString().TrimEnd('\\') + path.Substring(2)
                : path;
        }
    }
}
