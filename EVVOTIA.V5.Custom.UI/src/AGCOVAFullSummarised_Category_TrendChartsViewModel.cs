using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;

namespace EVVOTIA.V5.Custom.UI
{ 
    /// <summary>
    /// Custom VM to hold the trend chart history file operations
    /// </summary>
    public class AGCOVAFullSummarised_Category_TrendChartsViewModel : VATabPageViewModel
    {

        #region Properties

        /// <summary>
        /// Report Settings
        /// </summary>
        public WELVEDEXValueAnalysisFullSummarisedSettings Settings { get; set; }

        /// <summary>
        /// gets or sets whether history file exists
        /// </summary>
        private bool _HistoryFilePathExists;

        /// <summary>
        /// Browse save folder command
        /// </summary>
        public DelegateCommand BrowseSaveFolderCommand { get; set; }

        /// <summary>
        /// History period
        /// </summary>
        private EnumPeriod _EnumPeriod;

        /// <summary>
        /// History rolling months
        /// </summary>
        private string _RollingMonths;

        /// <summary>
        /// History rolling months list
        /// </summary>
        public BindingList<string> RollingMonthsList { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Custom VM to hold the trend chart history file operations
        /// </summary>
        public AGCOVAFullSummarised_Category_TrendChartsViewModel(string headerKey, WELVEDEXValueAnalysisFullSummarisedSettings settings)
        {
            _header = headerKey;

            Settings = settings;

            // set the selected period
            switch (Settings.piHistoryPeriod)
            {
                case 1:
                    EnumPeriod = EnumPeriod.Monthly;
                    break;
                case 2:
                    EnumPeriod = EnumPeriod.Quarterly;
                    break;
                case 3:
                    EnumPeriod = EnumPeriod.HalfYearly;
                    break;
                case 4:
                    EnumPeriod = EnumPeriod.Annual;
                    break;
            }

            // load a list of rolling months
            RollingMonthsList = new BindingList<string>(Enumerable.Range(1, 120).Select(x => x.ToString()).ToList());

            // set the selected rolling months
            if (Settings.piHistoryRollingMonths >= 1 && Settings.piHistoryRollingMonths <= 120 )
            {
                RollingMonths = settings.piHistoryRollingMonths.ToString();
            }
            else
            {
                RollingMonths = "12";
            } 

            // browse save folder command
            this.BrowseSaveFolderCommand = new DelegateCommand(
                 (object folder) =>
                 {
                     FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
                     if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                     {
                         // Assigning through the property writes straight to Settings and notifies
                         // the view. A cancelled dialog keeps the old path.
                         psHistoryFilePath = folderBrowserDialog.SelectedPath;
                     }
                 },
                 (object folder) =>
                     true
             );
        }
        #endregion

        #region Methods

        #region IsValid
        /// <summary>
        /// IsValid - check that the user has selected a history file path
        /// </summary>
        /// <returns></returns>
        public override bool IsValid()
        {
            // Each call checks the disk, and may create a temporary file in the folder.
            return IsHistoryFilePathValid;
        }

        #endregion

        #region Path

        /// <summary>
        /// History file path property
        /// </summary>
        public string psHistoryFilePath
        {
            get
            {
                return Settings.psHistoryFilePath;
            }
            set
            {
                Settings.psHistoryFilePath = value;
                OnPropertyChanged("psHistoryFilePath");
            }
        }

        /// <summary>
        /// is valid history file path
        /// </summary>
        public bool IsHistoryFilePathValid
        {
            get
            {
                // After this runs, HistoryFilePathExists means the folder exists and is writable,
                // not only that it exists. Reading this property raises a change notification each
                // time.
                HistoryFilePathExists = Directory.Exists(Settings.psHistoryFilePath);
                if(HistoryFilePathExists)
                {
                    HistoryFilePathExists = IsDirectoryWritable(Settings.psHistoryFilePath);
                }
                return HistoryFilePathExists;
            }
        }

        /// <summary>
        /// checks if path is valid and accessible
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        public bool IsDirectoryWritable(string dirPath)
        {
            try
            {
                // This creates a randomly named file with a 1-byte buffer that is deleted on
                // close. Any exception, such as access denied, read-only media or a malformed
                // path, counts as not writable.
                using (var fs = File.Create(
                    Path.Combine(
                        dirPath,
                        Path.GetRandomFileName()),
                    1,
                    FileOptions.DeleteOnClose)
                )
                { }
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Rolling Months

        /// <summary>
        /// get or sets whether history file path exists
        /// </summary>
        public bool HistoryFilePathExists
        {
            get
            {
                return _HistoryFilePathExists;
            }
            set
            {
                _HistoryFilePathExists = value;
                OnPropertyChanged("HistoryFilePathExists");
            }
        }

        /// <summary>
        /// selected period
        /// </summary>
        public EnumPeriod EnumPeriod
        {
            get
            {
                return _EnumPeriod;
            }
            set
            {
                // Settings is updated before the backing field and the notification.
                UpdatePeriod(value);
                _EnumPeriod = value;
                OnPropertyChanged("EnumPeriod");
            }
        }

        /// <summary>
        /// update period from selected history period enum item
        /// </summary>
        /// <param name="value"></param>
        private void UpdatePeriod(EnumPeriod value)
        {
            // convert enum period to settings value
            switch (value)
            {
                case EnumPeriod.Monthly:
                    Settings.piHistoryPeriod = 1;
                    break;
                case EnumPeriod.Quarterly:
                    Settings.piHistoryPeriod = 2;
                    break;
                case EnumPeriod.HalfYearly:
                    Settings.piHistoryPeriod = 3;
                    break;
                case EnumPeriod.Annual:
                    Settings.piHistoryPeriod = 4;
                    break;
            }
        }

        /// <summary>
        /// selected rolling months value
        /// </summary>
        public string RollingMonths
        {
            get
            {
                return _RollingMonths;
            }
            set
            {
                if (value != null)
                {
                    try
                    {
                        // set setting value
                        Settings.piHistoryRollingMonths = Int32.Parse(value);

                        // set the period enabled settings for the number of rolling months
                        // i.e. < 3 = Monthly only, < 6 = up to Quarterly, < 12 = up to HalfYearly, otherwise all
                        if (Settings.piHistoryRollingMonths < 3)
                        {
                            QuarterlyEnabled = false;
                            HalfYearlyEnabled = false;
                            AnnualEnabled = false;
                            if (Settings.piHistoryPeriod != 1)
                            {
                                EnumPeriod = EnumPeriod.Monthly;
                                UpdatePeriod(EnumPeriod.Monthly);
                                OnPropertyChanged("EnumPeriod");
                            }

                        }
                        else if (Settings.piHistoryRollingMonths < 6)
                        {
                            QuarterlyEnabled = true;
                            HalfYearlyEnabled = false;
                            AnnualEnabled = false;
                            if (Settings.piHistoryPeriod != 1 && Settings.piHistoryPeriod != 2)
                            {
                                EnumPeriod = EnumPeriod.Quarterly;
                                UpdatePeriod(EnumPeriod.Quarterly);
                                OnPropertyChanged("EnumPeriod");
                            }

                        }
                        else if (Settings.piHistoryRollingMonths < 12)
                        {
                            QuarterlyEnabled = true;
                            HalfYearlyEnabled = true;
                            AnnualEnabled = false;
                            if (Settings.piHistoryPeriod == 4)
                            {
                                EnumPeriod = EnumPeriod.HalfYearly;
                                UpdatePeriod(EnumPeriod.HalfYearly);
                                OnPropertyChanged("EnumPeriod");
                            }
                        }
                        else
                        {
                            QuarterlyEnabled = true;
                            HalfYearlyEnabled = true;
                            AnnualEnabled = true;
                        }
                    }
                    catch (Exception) { }
                    
                }
                // The text is stored and notified even when parsing failed.
                _RollingMonths = value;
                OnPropertyChanged("RollingMonths");
                // HistoryRange depends on the rolling months, so the view must re-read it.
                OnPropertyChanged("HistoryRange");
            }
        }

        /// <summary>
        /// Display range between first and last history periods
        /// </summary>
        public string HistoryRange
        {
            get
            {
                DateTime now = DateTime.Now;
                // The range covers the rolling months including the current one. With 12, it
                // starts 11 months before the current month. The text uses the MMM-yy format in
                // the current culture.
                string range = now.AddMonths(-(Settings.piHistoryRollingMonths-1)).ToString("MMM-yy") + " - " + now.ToString("MMM-yy");
                return range;
            }
        }

        /// <summary>
        /// Indicates whether quarterly is enabled
        /// </summary>
        private bool _QuarterlyEnabled = true;
        public bool QuarterlyEnabled
        {
            get
            {
                return _QuarterlyEnabled;
            }
            set
            {
                _QuarterlyEnabled = value;
                OnPropertyChanged("QuarterlyEnabled");
            }
        }

        /// <summary>
        /// Indicates whether half yearly is enabled
        /// </summary>
        private bool _HalfYearlyEnabled = true;
        public bool HalfYearlyEnabled
        {
            get
            {
                return _HalfYearlyEnabled;
            }
            set
            {
                _HalfYearlyEnabled = value;
                OnPropertyChanged("HalfYearlyEnabled");
            }
        }

        /// <summary>
        /// Indicates whether yearly is enabled
        /// </summary>
        private bool _AnnualEnabled = true;
        public bool AnnualEnabled
        {
            get
            {
                return _AnnualEnabled;
            }
            set
            {
                _AnnualEnabled = value;
                OnPropertyChanged("AnnualEnabled");
            }
        }
        #endregion

        #endregion
    }
}
