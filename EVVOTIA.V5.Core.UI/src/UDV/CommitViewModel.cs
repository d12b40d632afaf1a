/*
 * A dialog view model that collects commit options and applies them to the vehicle held by its
 * helper. The options are overwrite, new UID, and an optional historical date. On OK it commits
 * the vehicle, runs the helper's refresh callback if one is set, and then lets the base class
 * close the window. Instances come from the static Get factory.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using System;

namespace EVVOTIA.V5.Core.UI.UDV
{
    public class CommitViewModel : ViewBaseModel<CommitViewModel>
    {
        #region Fields
        private readonly EVVOTIA.V5.Core.UI.ViewModel.BaseHelper _helper;

        private Boolean _isOverwrite;
        private Boolean _isNewUID;
        private Boolean _isHistorical;
        private DateTime _historicalDate;
        #endregion

        #region Constructors
        protected CommitViewModel(BaseParameters parameters)
        {
            _helper = new EVVOTIA.V5.Core.UI.ViewModel.BaseHelper(parameters);

            // Defaults: a new UID is requested and the historical date is today. Overwrite and
            // historical start as false.
            _isNewUID = true;
            _historicalDate = DateTime.Today;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Returns null instead of a view model when no parameters are given, so callers must check
        /// for null before showing the dialog.
        /// </summary>
        public static CommitViewModel Get(BaseParameters parameters)
        {
            if (parameters == null)
            {
                return null;
            }
            
            return new CommitViewModel(parameters);
        }
        #endregion Properties

        #region Properties
        public Boolean IsOverwrite
        {
            get { return _isOverwrite; }
            set { _isOverwrite = value; NotifyPropertyChanged("IsOverwrite"); }
        }

        public Boolean IsNewUID
        {
            get { return _isNewUID; }
            set { _isNewUID = value; NotifyPropertyChanged("IsNewUID"); }
        }

        public Boolean IsHistorical
        {
            get { return _isHistorical; }
            set { _isHistorical = value; NotifyPropertyChanged("IsHistorical"); }
        }

        public DateTime HistoricalDate
        {
            get { return _historicalDate; }
            set { _historicalDate = value; NotifyPropertyChanged("HistoricalDate"); }
        }
        #endregion Properties

        #region Public methods
        /// <summary>
        /// The historical date is passed only when IsHistorical is set; otherwise null goes through
        /// and HistoricalDate is ignored. The commit runs before the refresh so the refresh sees
        /// the committed state, and the window closes last.
        /// </summary>
        public override void ExecuteOKCommand(Object parameter)
        {
            // commit vehicle & save changes
            _helper._vehicle.Commit(_isOverwrite, _isNewUID, _isHistorical ? _historicalDate : default(DateTime?));
            RefreshData();

            // close window
            base.ExecuteOKCommand(parameter);
        }
        #endregion Public methods

        #region Properties
        /// <summary>
        /// Read live from the vehicle on every get. No change notification is raised for it.
        /// </summary>
        public Boolean IsUDV
        {
            get { return _helper._vehicle.IsUDV; }
        }
        #endregion Properties

        #region Private Methods
        /// <summary>
        /// The refresh callback is optional, so the call is skipped when none was supplied.
        /// </summary>
        private void RefreshData()
		{
            if (_helper._RefreshData != null)
            {
                _helper._RefreshData();
            }
		}
        #endregion Private Methods
    }
}
