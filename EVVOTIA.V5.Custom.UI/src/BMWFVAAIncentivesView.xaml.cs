/*
 * Holds the code-behind for a WPF window together with several small data holders. ComboBoxItems
 * and Status each pair an internal name with a display text, and every setter raises
 * PropertyChanged so bound controls refresh. The window's only logic parses the Uid of a pressed
 * checkbox and stores it in CheckBoxId.checkBoxId. BMWFSVAAHeader and BMWFSVAAQuery are
 * COM-visible holders of header and query data. The query sets a bUpdated flag whenever its
 * category or status is changed to a different non-null value.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.BaseVM;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Pairs a key Name with a DisplayName shown to the user; reassigning either one notifies
    /// listeners by that property's name.
    /// </summary>
    public class ComboBoxItems : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info)
        {
            // With no subscribers the event is null, so raising it without this check would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                this.NotifyPropertyChanged("Name");
            }
        }
        private string _DisplayName;
        public string DisplayName
        {
            get { return _DisplayName; }
            set
            {
                _DisplayName = value;
                this.NotifyPropertyChanged("DisplayName");
            }
        }
        /// <summary>
        /// Assigns through the setters, so notifications are raised, but no handler can be attached
        /// yet, so nothing receives them.
        /// </summary>
        public ComboBoxItems(string _Name, string _DisplayName)
        {
            this.Name = _Name;
            this.DisplayName = _DisplayName;
        }
    }

    /// <summary>
    /// Same shape as ComboBoxItems, used for status values: StatusName is the key and
    /// StatusDisplayName is the shown text.
    /// </summary>
    public class Status : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private string _StatusName;
        public string StatusName
        {
            get { return this._StatusName; }
            set
            {
                this._StatusName = value;
                this.NotifyPropertyChanged("StatusName");
            }
        }

        private string _StatusDisplayName;
        public string StatusDisplayName
        {
            get { return _StatusDisplayName; }
            set
            {
                _StatusDisplayName = value;
                this.NotifyPropertyChanged("StatusDisplayName");
            }
        }

        public Status(string _StatusName, string _StatusDisplayName)
        {
            this.StatusName = _StatusName;
            this.StatusDisplayName = _StatusDisplayName;
        }
    }

    /// <summary>
    /// Interaction logic for BMWFVAAIncentivesView.xaml
    /// </summary>
    public partial class BMWFVAAIncentivesView : Window
    {
        public BMWFVAAIncentivesView()
        {
            InitializeComponent();
        }

        #region PreviewMouseLeftButtonDown
        /// <summary>
        /// The sender must be a CheckBox whose Uid parses as an integer, otherwise the cast or
        /// Int32.Parse throws; for example, Uid "3" stores 3. Each press overwrites the stored id,
        /// so it always holds the last checkbox pressed.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {            
            //Get the Clicked checkbox id
            CheckBox cb = (CheckBox)sender;           
            CheckBoxId.checkBoxId = Int32.Parse(cb.Uid);
        }
        #endregion PreviewMouseLeftButtonDown
    }
    #region SubClassesStructures
    /// <summary>
    /// This structure stores the header details of the incentive method definition dialog
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public class BMWFSVAAHeader
    {
        /// <summary>
        /// Raised by every property setter here, but the class does not declare
        /// INotifyPropertyChanged, so only code attaching to this event directly receives it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        private int _index;
        public int Index
        {
            get { return _index; }
            set
            {
                _index = value;
                NotifyPropertyChanged("Index");
            }
        }
        /// <summary>
        /// Customer text lines; null until SetCustomerText or AddCustomerText assigns an array.
        /// </summary>
        public string[] asCustomerText
        {
            set;
            get;
        }
        /// <summary>
        /// Stores the caller's array reference itself, so later changes to the array's elements by
        /// the caller are visible here too.
        /// </summary>
        public void SetCustomerText(ref string[] _asCustomerText)
        {
            asCustomerText = _asCustomerText;
        }
        /// <summary>
        /// Hands the stored reference back through the ref parameter; the caller gets the same
        /// array, not a copy.
        /// </summary>
        public void GetCustomerText(ref string[] _asCustomerText)
        {
            _asCustomerText = asCustomerText;
        }
        /// <summary>
        /// Grows the array to iCustomerTextCount + 1 elements and writes the text into the last
        /// slot. Starting from null with count 0 gives a one-element array; with three stored lines
        /// and count 3 the new text lands at index 3. A count smaller than the current length
        /// truncates the array and drops later lines. A negative count throws. Array.Resize
        /// allocates a new array, so the result must be stored back through SetCustomerText.
        /// </summary>
        public void AddCustomerText(int iCustomerTextCount, string sCustomerText)
        {
            // This local hides the property of the same name; the property is only reached through
            // the Get and Set calls below.
            string[] asCustomerText = null;

            GetCustomerText(ref asCustomerText);

            Array.Resize(ref asCustomerText, iCustomerTextCount + 1);
            asCustomerText[iCustomerTextCount] = sCustomerText;

            SetCustomerText(ref asCustomerText);
        }
        private string _psHeader;
        public string PsHeader
        {
            get { return _psHeader; }
            set
            {
                _psHeader = value;
                NotifyPropertyChanged("PsHeader");
            }
        }
        private string _psPageType;
        public string PsPageType
        {
            get { return _psPageType; }
            set
            {
                _psPageType = value;
                NotifyPropertyChanged("PsPageType");
            }
        }
    };
    /// <summary>
    /// Holds one query entry's schema, category, status and index values; AutoDual exposes all
    /// public members to COM clients.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public class BMWFSVAAQuery
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        private string _sSchemaValue;
        public string SSchemaValue
        {
            get { return _sSchemaValue; }
            set
            {
                _sSchemaValue = value;
                NotifyPropertyChanged("SSchemaValue");
            }
        }
        private string _sCategoryDisplay;
        public string SCategoryDisplay
        {
            get { return _sCategoryDisplay; }
            set
            {
                _sCategoryDisplay = value;
                NotifyPropertyChanged("SCategoryDisplay");
            }
        }
        private string _sStatusDisplay;
        public string SStatusDisplay
        {
            get { return _sStatusDisplay; }
            set
            {
                _sStatusDisplay = value;
                NotifyPropertyChanged("SStatusDisplay");
            }
        }
        private string _sCategory;
        public string SCategory
        {
            get { return _sCategory; }
            set
            {
                // A null value is ignored entirely: the old category stays and no notification is
                // raised. _bUpdated is written directly, so no "bUpdated" notification fires.
                // Going from "A" to "B" sets the flag; assigning "B" again leaves the flag as it
                // was but still notifies SCategory.
                if (value != null)
                {
                    if (this._sCategory != value)
                    {
                        _bUpdated = true;
                    }
                    this._sCategory = value;
                    NotifyPropertyChanged("SCategory");
                }
            }
        }
        private string _sStatus;
        public string SStatus
        {
            get { return _sStatus; }
            set
            {
                // Follows the same rules as SCategory: null is ignored, and only a differing value
                // marks the entry as updated.
                if (value != null)
                {
                    if (this._sStatus != value)
                    {
                        _bUpdated = true;
                    }
                    this._sStatus = value;
                    NotifyPropertyChanged("SStatus");
                }
            }
        }
        private bool _bIncentive;
        public bool BIncentive
        {
            get { return _bIncentive; }
            set
            {
                _bIncentive = value;
                NotifyPropertyChanged("BIncentive");
            }
        }
        private int _iDataType;
        public int IDataType
        {
            get { return _iDataType; }
            set
            {
                _iDataType = value;
                NotifyPropertyChanged("IDataType");
            }
        }
        private int _iIndexToItem;
        public int IIndexToItem
        {
            get { return _iIndexToItem; }
            set
            {
                _iIndexToItem = value;
                NotifyPropertyChanged("IIndexToItem");
            }
        }
        private int _iLevel;
        public int ILevel
        {
            get { return _iLevel; }
            set
            {
                _iLevel = value;
                NotifyPropertyChanged("ILevel");
            }
        }
        private int _lMainItemIndex;
        public int LMainItemIndex
        {
            get { return _lMainItemIndex; }
            set
            {
                _lMainItemIndex = value;
                NotifyPropertyChanged("LMainItemIndex");
            }
        }
        private int _lRCIItemIndex;
        public int LRCIItemIndex
        {
            get { return _lRCIItemIndex; }
            set
            {
                _lRCIItemIndex = value;
                NotifyPropertyChanged("LRCIItemIndex");
            }
        }
        private int _lSchemaID;
        public int LSchemaID
        {
            get { return _lSchemaID; }
            set
            {
                _lSchemaID = value;
                NotifyPropertyChanged("LSchemaID");
            }
        }
        private string _sSchemaName;
        public string SSchemaName
        {
            get { return _sSchemaName; }
            set
            {
                _sSchemaName = value;
                NotifyPropertyChanged("SSchemaName");
            }
        }
        private string _sSchemaText;
        public string SSchemaText
        {
            get { return _sSchemaText; }
            set
            {
                _sSchemaText = value;
                NotifyPropertyChanged("SSchemaText");
            }
        }
        private string _sSubjectName;
        public string SSubjectName
        {
            get { return _sSubjectName; }
            set
            {
                _sSubjectName = value;
                NotifyPropertyChanged("SSubjectName");
            }
        }

        /// <summary>
        /// Dirty flag, false initially, set by the SCategory and SStatus setters. Nothing in this
        /// class clears it; callers reset it by assigning false through this property.
        /// </summary>
        private bool _bUpdated;
        public bool bUpdated
        {
            get { return _bUpdated; }
            set
            {
                _bUpdated = value;
                NotifyPropertyChanged("bUpdated");
            }
        }
    }
    #endregion SubClassesStructures
}
