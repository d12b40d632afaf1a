/*
 * Exposes a schema name, subject name and selection flag through getter-only properties over
 * private fields, so outside code can read them but not set them.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;

namespace EVVOTIA.V5.Custom.UI
{
    public class TreeViewItems
    {
        private string _schemaName;
        private string _subjectName;
        private bool _isSelected;

        public string SchemaName { get { return _schemaName; } }
        public string SubjectName { get { return _subjectName; } }
        public bool IsSelected { get { return _isSelected; } }

    }
}
