using System;
using System.Windows.Forms;

namespace TalriVo
{
    /// <summary>
    /// Embed a blocking wait cursor in a using statement calling WaitCursor.Dispose()
    /// when the operation is complete.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        public WaitCursor()
        {
            Cursor.Current = Cursors.WaitCursor;
        }
        /// <summary>
        /// Restores the default cursor whatever it was before, so nested wait cursors end at the
        /// first Dispose.
        /// </summary>
        public void Dispose()
        {
            Cursor.Current = Cursors.Default;
        }
    }
}
