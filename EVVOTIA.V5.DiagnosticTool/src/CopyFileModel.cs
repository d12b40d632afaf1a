/*
 * Plain data holders: CopyFileInfo describes one copy request, and FileInfo holds a listed file's
 * name, last-write time, size and version as strings.
 */
namespace EVVOTIA.V5.DiagnosticTool
{

    public class CopyFileInfo
    {
        public string sourceFileName { get; set; }
        public string sestFileName { get; set; }
        public bool overwrite { get; set; }
    }

    /// <summary>
    /// Inside this namespace the bare name FileInfo means this class, not System.IO.FileInfo.
    /// </summary>
    public class FileInfo
    {
        public string name { get; set; }
        public string datelastmodified { get; set; }
        public string size { get; set; }
        public string version { get; set; }
    }
}
