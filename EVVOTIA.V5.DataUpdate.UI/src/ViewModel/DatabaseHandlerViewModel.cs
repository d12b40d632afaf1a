/*
 * Keeps an observable list of database rows for the UI grid, built from the available-database
 * list carried by database-change messages and from the user configuration read through the data
 * service. Initialize registers the message handlers and resolves the services, and must run
 * before LoadInitialData. The first database-change message only stores the list and sets a static
 * event that the initial load waits on; later ones are compared with the previous list. Refresh
 * then fills the rows on a background task in a fixed order. Status messages that arrive before
 * loading ends are kept per database code and replayed at the end.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Threading.Tasks;

using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.VMMessenger;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.DataUpdate.UI.Enums;
using EVVOTIA.V5.DataUpdate.UI.Helper;
using EVVOTIA.V5.DataUpdate.UI.Interface;
using EVVOTIA.V5.DataUpdate.UI;

namespace EVVOTIA.V5.DataUpdate.UI.ViewModel
{
    /// <summary>
    /// Rows in DBUpdateList are matched to databases by DBCode throughout, and most paths avoid
    /// adding a second row with the same code.
    /// </summary>
    public class DatabaseHandlerViewModel : ObservableObject
    {
        #region private members

        private IDataLayerService _dataService;        
        private MainViewModel _parent;
        /// <summary>
        /// Lock object taken through TimedLock by the populate steps, so they do not interleave
        /// while filling the grid.
        /// </summary>
        private object _refreshGrid = new object();
        IDataUpdateController _controller;
        private ProducerConsumer _dbStatusUnprocessedMsgs = new ProducerConsumer();

        private readonly ObservableCollection<DatabaseViewModel> _dbUpdateList = new ObservableCollection<DatabaseViewModel>();
        /// <summary>
        /// Starts empty rather than null. Refresh treats empty the same as null and asks the data
        /// service for the list. HandleDBChange replaces it with the message payload.
        /// </summary>
        private List<Database> _dbInitialList = new List<Database>();  // auto-create for the empty list

        private UserConfiguration _uc;

        private System.Timers.Timer refreshTimer = new System.Timers.Timer(2000);
        /// <summary>
        /// Holds the latest pending status message per database code until
        /// PopulateConfiguredDBStatus replays them. It is created in Initialize, so it is null
        /// before that call.
        /// </summary>
        private ConcurrentDictionary<string, Message> _dbStatusUnprocessedMessages;

        /// <summary>
        /// Counts rows added during one PopulateAvailableDB pass for the progress text, and is
        /// reset to 0 at the end of that pass.
        /// </summary>
        private int _dbLoadedCount;
        /// <summary>
        /// Becomes true once PopulateAvailableDB has run over a non-empty list. It decides whether
        /// reconnect, resume and the delayed initial task rebuild the grid.
        /// </summary>
        private bool _refreshed = false;

        /// <summary>
        /// These events are static, so every instance of this class shares them. This one is set by
        /// the first database-change message, and the loaded event is set at the end of LoadDBs.
        /// Nothing in this class resets either of them.
        /// </summary>
        static ManualResetEvent _InitialSnapshotDataAvailableEvent = new ManualResetEvent(false);
        static ManualResetEvent _GridCompletelyLoadedEvent = new ManualResetEvent(false);
        static ManualResetEvent _GridRefreshedEvent = new ManualResetEvent(false);

        #endregion

        #region constructor

        public DatabaseHandlerViewModel(MainViewModel parent)
        {
            _parent = parent;
        }
        #endregion 

        public void Initialize()
        {
            App.Logger.Info("Entering DatabaseHandlerViewModel.Initialize()...");
           
            // With 8 logical processors this gives a concurrency level of 16. The capacity of 101
            // is only the dictionary's initial size, not a limit.
            int concurrencyLevel = Environment.ProcessorCount * 2;
            int _maxConcurrentUploads = 101;

            _dbStatusUnprocessedMessages = new ConcurrentDictionary<string, Message>(concurrencyLevel, _maxConcurrentUploads);

            _controller = DependencyFactory.Resolve<IDataUpdateController>();
            _controller.Messenger.Register(MessageTypes.MSG_DATABASECHANGE, HandleDBChange);
            _controller.Messenger.Register(MessageTypes.MSG_DBSTATUSCHANGE, HandleDBStatusChange);
            _controller.Messenger.Register(MessageTypes.MSG_CONFIGSTATUSCHANGE, ReloadConfiguredDB);
            _controller.Messenger.Register(MessageTypes.MSG_RECONNECTED, HandleReconnect);
            _controller.Messenger.Register(MessageTypes.MSG_DISCONNECTED, HandleDisconnect);
            // Stop, pause, play and paused all go to one handler. It forwards the message to each
            // row and rebuilds the grid on Start, or on Resume if the grid was never populated.
            _controller.Messenger.Register(MessageTypes.MSG_STOP, HandleStopAndPause);
            _controller.Messenger.Register(MessageTypes.MSG_PAUSE, HandleStopAndPause);
            _controller.Messenger.Register(MessageTypes.MSG_PLAY, HandleStopAndPause);
            _controller.Messenger.Register(MessageTypes.MSG_PAUSED, HandleStopAndPause);
            _controller.Messenger.Register(MessageTypes.MSG_SYSTEMSTATUSCHANGE, HandleSystemStatusChange);

            // Refresh, ReloadConfiguredDB and AdjustDBStatus all use this service, so they depend
            // on Initialize having finished.
            _dataService = DependencyFactory.Resolve<IDataLayerService>();
            App.Logger.Info("Exiting DatabaseHandlerViewModel.Initialize()...");
        }

        public void LoadInitialData()
        {
            App.Logger.Info("Entering LoadInitialData(). Main thread will wait here to get the user configs from the worker thread.");

            try
            {
                // Waits up to 3 seconds for the first database-change message. On a timeout, a
                // task is started that waits without limit and then refreshes, while this method
                // carries on to its own Refresh below either way.
                if (!_InitialSnapshotDataAvailableEvent.WaitOne(3000))
                {
                    var InitializationTask = new Task(CheckInitialSnapshotData);
                    InitializationTask.Start();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Failed to get initial snapshot. Exception: " + ex.Message);
            }

            // The list is null only when HandleDBChange stored a payload that was not a
            // List<Database>.
            if (_dbInitialList == null)
            {
                return;
            }
            

            App.Logger.Info("LoadInitialData(): Loading available DBs...");
            try
            {
                Refresh();
               
            }
            catch (AggregateException x)
            {
                Console.WriteLine(x.Message);
                App.Logger.Info("PopulateAvailableDBTask has thrown exception. " + x.Message);
            }
            
            App.Logger.Info("Exiting LoadInitialData()...");
        }

        /// <summary>
        /// Runs on a background task. It blocks until the first database-change message sets the
        /// event, and returns early if PopulateAvailableDB has completed by then. Otherwise it
        /// pauses 2 seconds, announces the initializing status, and refreshes. If the grid was
        /// already populated on entry, it goes straight to Refresh.
        /// </summary>
        void CheckInitialSnapshotData()
        {
            App.Logger.Info("Entering CheckInitialSnapshotData()...");
            if (!_refreshed)
            {
                _InitialSnapshotDataAvailableEvent.WaitOne();

                if (_refreshed)
                {
                    return; //Already Refreshed
                }

                if (_dbInitialList == null)
                {
                    return;
                }

                System.Threading.Thread.Sleep(2000);
                NotificationResult result = NotificationResult.RecipientNotRegistered;

                try
                {
                    result = _controller.Messenger.NotifyColleagues(MessageTypes.MSG_SYSTEMSTATUSCHANGE, LanguageManager.GetLanguageString("KeyInitializing"));
                }
                catch (Exception e)
                {
                    App.Logger.Warn("CheckConnection: Failed to notify MSG_SYSTEMSTATUSCHANGE", e);
                }

                // RecipientNotRegistered is also the result left in place when NotifyColleagues
                // threw, so that failure is logged here as well.
                if (result == NotificationResult.RecipientNotRegistered || result == NotificationResult.ActionNotSupported)
                {
                    App.Logger.Error("MessageTypes.MSG_SYSTEMSTATUSCHANGE not registered");
                }

                App.Logger.Info("CheckInitialSnapshotData(): Loading initial snapshot data...");
            }
            Refresh();
            App.Logger.Info("Exiting CheckInitialSnapshotData()...");
        }

        /// <summary>
        /// Reads the user configuration and fetches the available databases only if none are held
        /// yet. It then sets the parent's grid or error visibility and starts LoadDBs on the thread
        /// pool, so it returns before the rows are filled.
        /// </summary>
        private void Refresh()
        {
            App.Logger.Debug("Entering Refresh()...");

            _uc = _dataService.GetUserConfiguration();

            if (_dbInitialList != null && _dbInitialList.Count > 0)
            {
                _parent.MainGridErrorMsgVisibility = System.Windows.Visibility.Collapsed;
                _parent.MainGridVisibility = System.Windows.Visibility.Visible;
            }

            if (_dbInitialList == null || (_dbInitialList != null && _dbInitialList.Count == 0))
            {
                _dbInitialList = _dataService.GetAvailableDatabases();
            }

            // If the service returns an empty, non-null list, neither branch runs and the
            // visibility flags keep their previous values.
            if (_dbInitialList != null && _dbInitialList.Count > 0)
            {
                _parent.MainGridErrorMsgVisibility = System.Windows.Visibility.Collapsed;
                _parent.MainGridVisibility = System.Windows.Visibility.Visible;
            }

            else if (_dbInitialList == null)
            {
                // Only a null list ends the initializing state and shows the error message instead
                // of the grid.
                _parent.IsInitialising = false;
                _parent.MainGridErrorMsgVisibility = System.Windows.Visibility.Visible;
                _parent.MainGridVisibility = System.Windows.Visibility.Collapsed;
            }

			Task.Run(() =>
			{
				LoadDBs();
			});
		}

		private void LoadDBs()
		{			
			//Populates the available databases in VMDBUpdateList
			PopulateAvailableDB();

			// Should be done after available DBs
			PopulateConfiguredDB();

			//Adjust the status based on cutoff
			AdjustDBStatus();

			// Should be done last
			PopulateConfiguredDBStatus();

			// Once this event is set, HandleDBStatusChange stops keeping statuses for replay and
			// drops any pending entry for the code it receives.
			_GridCompletelyLoadedEvent.Set();

			_parent.UpdateStatus(null);
		}

        /// <summary>
        /// Adds one row per available database whose code is not yet listed, each with Manual
        /// priority and its install status. It skips entirely when a previous pass has already
        /// populated a non-empty grid.
        /// </summary>
        void PopulateAvailableDB()
        {

            if ((_refreshed && _dbUpdateList.Count > 0) || _dbInitialList == null)
            {
                return;
            }

            App.Logger.Info("Entering PopulateAvailableDB()...");

            string status = LanguageManager.GetLanguageString("KeyAvailableDBLoadingXOnY");

			using (TimedLock.Lock(_refreshGrid))
			{
				foreach (var item in _dbInitialList)
				{
					// The code check prevents duplicate rows when this runs again after a
					// reconnect or resume.
					if (_dbUpdateList.FirstOrDefault(i => i.DBCode.Equals(item.DatabaseInfo.Code)) == null)
					{
						_dbLoadedCount++;

						DatabaseViewModel dbViewModel = new DatabaseViewModel(
							new DatabaseConfiguration
							{
								Priority = DatabaseConfiguration.InstallPriority.Manual,
								DatabaseInfo = item.DatabaseInfo
							},
							this);

						dbViewModel.UpdateDatabaseInstallStatus(item);

						AddDatabaseToUIList(dbViewModel);

						// The status text gets the total count, the running count, and the total
						// again. With 5 databases, the third new row passes "5", "3", "5".
						_parent.UpdateStatus(string.Format(status, (_dbInitialList.Count().ToString()), _dbLoadedCount.ToString(), _dbInitialList.Count().ToString()));
					}
				}
			}

            _dbLoadedCount = 0;

            // The flag is set only for a non-empty list, so an empty result still lets a later
            // reconnect refresh the grid.
            if (_dbInitialList != null && _dbInitialList.Count > 0)
            {
                _refreshed = true;
            }
            App.Logger.Info("Exiting PopulateAvailableDB()...");
        }

        /// <summary>
        /// Runs after the available rows exist. Each configured database then replaces the Manual
        /// placeholder's data through a full CopyFrom, or is added if its code has no row yet.
        /// </summary>
        void PopulateConfiguredDB()
        {
            if (_uc == null)
            {
                return;
            }

            App.Logger.Info("Entering populateConfiguredDB()...");

			using (TimedLock.Lock(_refreshGrid))
			{
				foreach (var userDB in _uc.Databases)
				{
					DatabaseViewModel vmdb = new DatabaseViewModel(userDB, this);
					AddDatabaseToUIList(vmdb, true);
				}
			}
            App.Logger.Info("Exiting populateConfiguredDB()...");
        }

        /// <summary>
        /// Adjust the DB status based on cutoff
        /// </summary>
        private void AdjustDBStatus()
        {
            // Only installed rows without the DBOnly flag are checked, each on its own task.
            // LoadDBs does not wait for these tasks, so a row can change to
            // INSTALLEDBUTNOTUPTODATE after the grid is marked loaded. A false result leaves the
            // status as it was.
            if (DBUpdateList == null || DBUpdateList.Count == 0)
            {
                return;
            }

            var dbList = DBUpdateList.Where(db => db.IsInstalled && db.DBOnly == false).ToList();

            dbList.ForEach(db =>
            {
                Task.Factory.StartNew(() => _dataService.DatabaseHasUninstalledQuickUpdates(db.Info)).ContinueWith((result) =>
                {
                    if (result.Result == true)
                        db.DBStatus = DBStatusEnum.INSTALLEDBUTNOTUPTODATE;
                });
            });
        }

        /// <summary>
        /// Replays each pending status to the first row with the same code. Pending entries whose
        /// code has no row are discarded by the Clear, since they are not applied anywhere.
        /// </summary>
        void PopulateConfiguredDBStatus()
        {
            App.Logger.Info("Entering populateConfiguredDBStatus()...");
			using (TimedLock.Lock(_refreshGrid))
			{
				foreach (KeyValuePair<string, Message> message in _dbStatusUnprocessedMessages)
				{
					_dbLoadedCount++;

					var dbcode = message.Key;
					var statusmessage = message.Value;
					foreach (var db in _dbUpdateList)
					{

						if (db.DBCode == dbcode)
						{
							App.Logger.Info("populateConfiguredDBStatus(): Processing " + dbcode);
							db.HandleDBStatusChange(statusmessage);
							break;
						}
					}
				}
				_dbStatusUnprocessedMessages.Clear();
			}

			App.Logger.Info("Exiting populateConfiguredDBStatus()...");
        }

        /// <summary>
        /// Refreshes only if the grid has never been populated. After that, a reconnect does not
        /// reload rows.
        /// </summary>
        void ReConnectRefresh()
        {
            if (_refreshed) return;

            Refresh();
        }

        /// <summary>
        /// Clearing the rows empties the list, so PopulateAvailableDB rebuilds every row even
        /// though the refreshed flag is already true.
        /// </summary>
        void ResumeOnReConnect()
        {
            _dbUpdateList.Clear();
            Refresh();
        }

        /// <summary>
        /// Waits one second, announces the initializing status, then refreshes if needed. Only an
        /// AggregateException is caught here.
        /// </summary>
        private void HandleReconnect(Message message)
        {
            try
            {
                System.Threading.Thread.Sleep(1000);
                NotificationResult result = NotificationResult.RecipientNotRegistered;

                try
                {
                    result = _controller.Messenger.NotifyColleagues(MessageTypes.MSG_SYSTEMSTATUSCHANGE, LanguageManager.GetLanguageString("KeyInitializing"));
                }
                catch (Exception e)
                {
                    App.Logger.Warn("CheckConnection: Failed to notify MSG_SYSTEMSTATUSCHANGE", e);
                }

                if (result == NotificationResult.RecipientNotRegistered || result == NotificationResult.ActionNotSupported)
                {
                    App.Logger.Error("MessageTypes.MSG_SYSTEMSTATUSCHANGE not registered");
                }

                ReConnectRefresh();
            }
            catch (AggregateException x)
            {
                App.Logger.Error("HandleReconnect has thrown exception", x);
            }

            App.Logger.Info("Exiting VMDBUpdateSchedules.HandleReconnect()...");
        }

        /// <summary>
        /// Marks the message as HandledCannotProcess and then forwards the disconnect to every row.
        /// </summary>
        private void HandleDisconnect(Message message)
        {
            message.HandledStatus =  MessageHandledStatus.HandledCannotProcess;

            foreach (var db in _dbUpdateList)
            {
                db.HandleDBStatusChange(message);
            }
        }

        /// <summary>
        /// Iterates over a copy of the rows, so rows added or removed meanwhile do not break the
        /// loop. Each row gets the connection state from the parent's offline mode.
        /// </summary>
        private void HandleSystemStatusChange(Message message)
        {
            message.HandledStatus = MessageHandledStatus.HandledCannotProcess;

            foreach (var db in _dbUpdateList.ToList())
            {
                db.IsServiceConnected = IsServiceConnected();
            }
        }

        public void LoadQuickUpdates(DatabaseViewModel db)
        {
            if (db == null)
            {
                return;
            }

            db.LoadQuickUpdates();
        }

        /// <summary>
        /// Blocks on the asynchronous configuration call. Each configured database's row is removed
        /// and re-added at the end of the list with fresh configuration data. Rows without a
        /// configuration entry are left alone.
        /// </summary>
        private void ReloadConfiguredDB(Message message)
        {
            App.Logger.Debug("Entering ReloadConfiguredDB()...");

            message.HandledStatus =  MessageHandledStatus.HandledCannotProcess;

            var task = _dataService.GetUserConfigurationAsync();
            UserConfiguration configDBList = task.Result;

            if (configDBList == null)
            {
                return;
            }

            foreach (var userDb in configDBList.Databases)
            {
                // A configured code with no row yet gets one, as PopulateConfiguredDB gives it.
                _dbUpdateList.Remove(_dbUpdateList.FirstOrDefault(x => x.DBCode == userDb.DatabaseInfo.Code));
                DatabaseViewModel vmdb = new DatabaseViewModel(userDb, this);
                _dbUpdateList.Add(vmdb);
            }
        }

        /// <summary>
        /// Before initial loading, it only stores the new list and sets the snapshot event. After
        /// that, it compares codes with the previous list. For example, going from A,B to B,C adds
        /// a row for C, removes A's row, and updates B's row only if HasChanged reports a
        /// difference.
        /// </summary>
        private void HandleDBChange(Message message)
        {
            App.Logger.Info("DatabaseHandlerViewModel.HandleDBChange entering...");

            message.HandledStatus =  MessageHandledStatus.HandledCannotProcess;

            var listBeforeChange = new List<Database>();
            if (_dbInitialList != null)
            {
                listBeforeChange = _dbInitialList.ToList();
            }

            _dbInitialList = message.Payload as List<Database>;
            App.Logger.Info("DatabaseHandlerViewModel.HandleDBChange: No of databases available is " + _dbInitialList.Count);

            // WaitOne(0) tests the event without blocking. Only the first message after startup
            // takes this branch.
            if (!_InitialSnapshotDataAvailableEvent.WaitOne(0))
            {
                _InitialSnapshotDataAvailableEvent.Set();
            }
            else
            {
                //Adding items if they weren't there in the list before
                List<Database> newAvailableDBsList = _dbInitialList.Where(dbIni => listBeforeChange.Exists(db => db.DatabaseInfo.Code.Equals(dbIni.DatabaseInfo.Code)) == false).ToList();
                newAvailableDBsList.ForEach(newDB => { AddToDBUpdateList(newDB); });

                //Deleting items which are removed in the new list
                List<Database> toBeRemovedDBsList = listBeforeChange.Where(db => _dbInitialList.Exists(dbIni => dbIni.DatabaseInfo.Code.Equals(db.DatabaseInfo.Code)) == false).ToList();
                toBeRemovedDBsList.ForEach(dbToRemove => {
                    DatabaseViewModel dbVModel = _dbUpdateList.FirstOrDefault(dbU => dbU.DBCode.Equals(dbToRemove.DatabaseInfo.Code));
                    if (dbVModel != null)
                    {
                        DBUpdateList.Remove(dbVModel);
                    }
                });

                //Refresh the Items by calling respective update() methods if the databases
                //commonto both old list and new list are modified.
                List<Database> commonDatabases = _dbInitialList.Where(dbIni =>
                {
                    Database db = listBeforeChange.Find(dbtemp => dbtemp.DatabaseInfo.Code.Equals(dbIni.DatabaseInfo.Code));

                    return (db == null) ? false : db.HasChanged(dbIni);
                }).ToList();

                commonDatabases.ForEach(dbToUpdate =>
                {
                    var db = _dbUpdateList.FirstOrDefault(dbU => dbU.DBCode.Equals(dbToUpdate.DatabaseInfo.Code));

                    if (db != null)
                    {
                        // A changed cutoff date clears the row's updates before Update applies the
                        // new database data.
                        if (dbToUpdate.DatabaseCutOffDate.Equals(db.CutOffDate) == false)
                        {
                            db.ResetDBUpdates();
                        }

                        db.Update(dbToUpdate);
                    }
                });
            }

            _parent.UpdateStatus(null);
            _parent.SetStartStopButtonStatus();
            
            App.Logger.Info("DatabaseHandlerViewModel.HandleDBChange: No of databases updated in UI is " + _dbUpdateList.Count);
            App.Logger.Info("DatabaseHandlerViewModel.HandleDBChange exiting...");
        }

        /// <summary>
        /// Adds without checking for an existing row with the same code. HandleDBChange calls it
        /// only for codes absent from the previous list.
        /// </summary>
        private void AddToDBUpdateList(Database newDB)
        {
            DatabaseViewModel vmDB = new DatabaseViewModel(
                  new DatabaseConfiguration
                  {
                      Priority = DatabaseConfiguration.InstallPriority.Manual,
                      DatabaseInfo = newDB.DatabaseInfo
                  },
                  this);

            vmDB.UpdateDatabaseInstallStatus(newDB);
            _dbUpdateList.Add(vmDB);
        }
				
        /// <summary>
        /// Applies a status message to the row with the matching code and ignores payloads that are
        /// not a DatabaseStatus.
        /// </summary>
        public void HandleDBStatusChange(Message message)
        {
            message.HandledStatus =  MessageHandledStatus.HandledCannotProcess;

            DatabaseStatus dbStatus = message.Payload as DatabaseStatus;
            if (dbStatus == null)
                return;

            DatabaseViewModel db = _dbUpdateList.Where(db1 => db1.DBCode.Equals(dbStatus.Database.DatabaseInfo.Code)).FirstOrDefault();

            if (db != null)
            {
                db.HandleDBStatusChange(message);
                _parent.UpdateStatus(null);
            }

            // A status that arrives before the grid has finished loading may find no row to apply
            // to yet. It is kept per database code and replayed by PopulateConfiguredDBStatus.
            // A later message for a code replaces the pending one, and one that is not kept drops
            // it, so that no older status is replayed over a newer one.
            if (_GridCompletelyLoadedEvent.WaitOne(0) == false && dbStatus.State != DatabaseUpdateState.Complete)
            {
                // A Complete state is never kept for replay. It instead removes any pending entry
                // for its code through the else branch.
                _dbStatusUnprocessedMessages[dbStatus.Database.DatabaseInfo.Code] = message;

            }
            else
            {
                _dbStatusUnprocessedMessages.TryRemove(dbStatus.Database.DatabaseInfo.Code, out _);
            }
        }

        private void HandleStopAndPause(Message message)
        {
            message.HandledStatus =  MessageHandledStatus.HandledCannotProcess;

            foreach (var db in _dbUpdateList)
            {
                db.HandleStopAndPause(message);
            }

			
            //Clear UnProcessed Messages after Resume on RECONNECT.
            string strMessageType = message.Payload as string;

			// Start always clears and rebuilds the grid. Resume does so only if the grid has never
			// been populated. Other payloads only reach the rows.
			if ((!_refreshed && strMessageType.CompareTo("Resume") == 0) || (strMessageType.CompareTo("Start") == 0))
			{
				ResumeOnReConnect();
			}

        }

        #region Public Properties


        public ObservableCollection<DatabaseViewModel> DBUpdateList
        {
            get { return _dbUpdateList; }
        }

        /// <summary>
        /// Read from the parent on each access, so changes there show through without copying.
        /// </summary>
        public int DatabaseOutOfDateDays {
            get { return _parent.DatabaseOutOfDateDays; }
        }

        public IDataLayerService DataService
        {
            get { return _dataService; }
        }

        /// <summary>
        /// Adds the row if its code is new. Otherwise, with update set, it copies the whole record,
        /// and without it, it copies only the installed and updates-available flags. Exceptions are
        /// logged and not rethrown.
        /// </summary>
        private void AddDatabaseToUIList(DatabaseViewModel record, bool update = false)
        {
            try
            {
                DatabaseViewModel vm1 = _dbUpdateList.FirstOrDefault(i => i.DBCode == record.DBCode);
                if (vm1 == null)
                {
                    _dbUpdateList.Add(record);
                }
                else if (update)
                {
                    vm1.CopyFrom(record);
                }
                else
                {
                    vm1.CopyFrom(record.IsInstalled, record.UpdatesAvailable);
                }
            }
            catch (Exception ex)
            {
                App.Logger.Error("AddDatabaseToUIList has thrown an exception.", ex);
            }
        }

        public bool CheckServiceStatus()
        {
            return _parent.CheckServiceStatus();
        }

		/// <summary>
		/// Connected means the parent is not in offline mode, and this class makes no separate
		/// check of the service.
		/// </summary>
		public bool IsServiceConnected()
		{		
			return !_parent.IsOfflineMode();
		}

        internal void SetStartStopButtonStatus()
        {
            _parent.SetStartStopButtonStatus();
        }
		
        internal void SetStartStopButtonOnPlay()
        {
            _parent.SetStartStopButtonOnPlay();
        }

        internal void SetManualActionButtonState()
        {
            _parent.SetManualActionButtonState();
        }

		
        #endregion
    }
}
