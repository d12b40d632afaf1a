namespace EVVOTIA.V5.DataUpdate.UI.Control
{
    /// <summary>
    /// Export of a database's queries, segments and user-defined vehicles, and the download of the
    /// export files.
    /// </summary>
    public partial class ExportUserDataControl
    {
        public ExportUserDataControl()
        {
            InitializeComponent();
        }
    }
}
