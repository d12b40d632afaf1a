/*
 * Holds a workbook's identifying names as plain settable strings with no validation, usable
 * wherever IWorkBookSettings is expected.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes {
    public partial class WorkBookSettings : IWorkBookSettings 
    {
        public string WorkBookName { get; set; }
        public string DatabaseName { get; set; }
        public string SubjectGroup { get; set; }
        public string WorkBookTYpe { get; set; }
        public string QueryName { get; set; }
    }
}
