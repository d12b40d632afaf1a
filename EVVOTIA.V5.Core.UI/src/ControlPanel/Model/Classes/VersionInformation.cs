/*
 * Holds a set of attribute, schema and ordering values as a change-notifying object. Each public
 * property setter stores its value in a private field and then raises PropertyChanged with that
 * property's name, so any listener, such as a data binding, can read it again.
 */
using System.ComponentModel;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    public class VersionInformation : INotifyPropertyChanged
    {
        private string _AttributeName;
        private int schemaId;
        private int dummy;
        private bool sortAscending;
        private int indexToItem;
        private int orderIndex;
        private int sortIndex;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when no handler is attached.
        /// Each setter passes its own property name as a literal, which must match the property
        /// exactly for listeners to match it.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
        }

        #region Public Properties
        public string AttributeName
        {
            get { return _AttributeName; }
            // Notifies on every assignment, including one that leaves the value unchanged.
            set { _AttributeName = value; NotifyPropertyChanged("AttributeName"); }
        }
        public int SchemaId
        {
            get { return schemaId; }
            set { schemaId = value; NotifyPropertyChanged("SchemaId"); }
        }
        public int Dummy
        {
            get { return dummy; }
            set { dummy = value; NotifyPropertyChanged("Dummy"); }
        }
        public int IndexToItem
        {
            get { return indexToItem; }
            set { indexToItem = value; NotifyPropertyChanged("IndexToItem"); }
        }
        public bool SortAscending
        {
            get { return sortAscending; }
            set { sortAscending = value; NotifyPropertyChanged("SortAscending"); }
        }
        public int OrderIndex
        {
            get { return orderIndex; }
            set { orderIndex = value; NotifyPropertyChanged("OrderIndex"); }
        }
        public int SortIndex
        {
            get { return sortIndex; }
            set { sortIndex = value; NotifyPropertyChanged("SortIndex"); }
        }
       

        #endregion
    }
}
