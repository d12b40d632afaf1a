using System.Runtime.InteropServices;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// The value analysis options, plus the database and the trend charts' history: its folder,
    /// period (1 monthly, 2 quarterly, 3 half-yearly, 4 annual) and rolling months.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class WELVEDEXValueAnalysisFullSummarisedSettings : TalvedexValueAnalysisSettings
    {
        /// <summary>
        /// Inherits NotifyPropertyChanged, so these raise the same PropertyChanged event as the
        /// base options.
        /// </summary>
        private string _PsDatabase;
        public string PsDatabase { get { return _PsDatabase; } set { _PsDatabase = value; NotifyPropertyChanged("PsDatabase"); } }

        private string _psHistoryFilePath;
        public string psHistoryFilePath { get { return _psHistoryFilePath; } set { _psHistoryFilePath = value; NotifyPropertyChanged("psHistoryFilePath"); } }

        /// <summary>
        /// Expected to be 1 to 4 per the class summary. Nothing here checks the range, and it is 0
        /// until set.
        /// </summary>
        private int _piHistoryPeriod;
        public int piHistoryPeriod { get { return _piHistoryPeriod; } set { _piHistoryPeriod = value; NotifyPropertyChanged("piHistoryPeriod"); } }

        private int _piHistoryRollingMonths;
        public int piHistoryRollingMonths { get { return _piHistoryRollingMonths; } set { _piHistoryRollingMonths = value; NotifyPropertyChanged("piHistoryRollingMonths"); } }
    }

    /// <summary>
    /// The same vehicle as BMWFSVAA's.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class WELVEDEXValueAnalysisFullSummarisedVehicleDetails : BMWFSVAAVehicleDetails
    {
    }

    /// <summary>
    /// Adds nothing to BMWFSVAAQuery; it is a separate COM type for this report.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class WELVEDEXValueAnalysisFullSummarisedQuery : BMWFSVAAQuery
    {
    }

    /// <summary>
    /// Adds nothing to BMWFSVAAHeader; it is a separate COM type for this report.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class WELVEDEXValueAnalysisFullSummarisedHeader : BMWFSVAAHeader
    {
    }

    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class WELVEDEXValueAnalysisFullSummarisedTranslation : BMWFSVAATranslation
    {
    }
}
