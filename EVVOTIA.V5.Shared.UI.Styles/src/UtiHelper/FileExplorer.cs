using System.Windows.Forms;

namespace EVVOTIA.V5.Shared.UI.Styles.UtiHelper
{
    /// <summary>
    /// Asks the user for files and folders.
    /// </summary>
    public interface IFileExplorer
    {
        /// <summary>One file with the extension (e.g. ".ENC"); null when cancelled.</summary>
        string SelectOneFile(string extension);
    }

    public class FileExplorer : IFileExplorer
    {
        public string SelectOneFile(string extension)
        {
            var files = ChooseFile(string.Empty, string.Format("*{0}|*{0}", extension));
            return files.Length > 0 ? files[0] : null;
        }

        /// <summary>
        /// The files chosen in the open dialog (filter as "text|*.ext"); none when cancelled.
        /// </summary>
        public static string[] ChooseFile(string title, string filter, string initialPath = "", bool multiselect = false)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Title = title, Filter = filter, Multiselect = multiselect, InitialDirectory = initialPath ?? string.Empty };
            return dialog.ShowDialog() == true ? dialog.FileNames : new string[0];
        }

        /// <summary>
        /// The folder chosen, starting at the current one; null when cancelled.
        /// </summary>
        public static string ChooseFolder(string title, string currentFolder)
        {
            using (var dialog = new FolderBrowserDialog { Description = title, SelectedPath = currentFolder ?? string.Empty })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
