/*
 * Window code-behind that lets its view model close it: when activated, a DataContext implementing
 * ICloseable has its RequestClose event wired to this window's Close.
 */
using System;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using System.Windows;

namespace EVVOTIA.V5.DataUpdate.UI.View
{
    /// <summary>
    /// Interaction logic for DatabasePropertyEditor.xaml
    /// </summary>
    public partial class DatabasePropertyEditor
    {
        public DatabasePropertyEditor()
        {
            InitializeComponent();
            Activated += DBEditableProperties_Activated;
        }
        ~DatabasePropertyEditor()
        {
            Activated -= DBEditableProperties_Activated;
        }

        private void DBEditableProperties_Activated(object sender, EventArgs e)
        {
            // A null DataContext or one without ICloseable fails this test, so nothing is wired.
            if (DataContext is ICloseable == true) {
                (DataContext as ICloseable).RequestClose += (_, __) => Close();
            }
        }
    }
}
