using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using System.IO;
using System.Reflection;
using EVVOTIA.V5.Shared.Settings;
using System;
using System.Collections.ObjectModel;
using EVVOTIA.V5.Shared.Settings.Model;

namespace EVVOTIA.V5.Core.UI
{
	public class AboutV5ViewModel : Notifier, ICloseAction
	{
		#region Declarations

		bool _close = false;
		string _versionDate;
		string _copyright;
		#endregion
		#region Constructor

		public AboutV5ViewModel()
		{
			// CodeBase is a URI, so it is turned into a local path before the file system creation
			// time is read; the date shown is when this file was created on disk.
			DateTime c_date = File.GetCreationTime(new System.Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
			_versionDate = LanguageManager.GetLanguageString("KeyVersionDate") + " " + c_date.ToShortDateString();
			_copyright = LanguageManager.GetLanguageString("KeyCopyright") + " " + c_date.ToString("yyyy") + " " + LanguageManager.GetLanguageString("KeyEVVOTIADynamicsLtdAllRightsReserved");
			// Close is set before OKAction runs, so a view bound to Close already sees the flag
			// when the action executes.
			OkCommand = new DelegateCommand(o => { Close = true; OKAction?.Invoke(); });
		} 
		#endregion

		#region Bindable Properties

		public bool Close
		{
			get { return _close; }
			set { _close = value; OnPropertyChanged("Close"); }
		}

		public string VersionNo
		{
			get
			{

				// A new provider is created on each read, so every binding evaluation fetches the
				// value again.
				EVVOTIASettingsProvider evvotiaSettingsProvider = new EVVOTIASettingsProvider();
			   return LanguageManager.GetLanguageString("KeyVersion") +" "+evvotiaSettingsProvider.V5ClientVersion;
			}

		}
		public ObservableCollection<PatchInfo> V5Patches
		{
			get
			{
				EVVOTIASettingsProvider evvotiaSettingsProvider = new EVVOTIASettingsProvider();
				// Each read builds a new collection, so changes made to a returned collection are
				// not kept.
				ObservableCollection<PatchInfo> PatchList= new ObservableCollection<PatchInfo>(evvotiaSettingsProvider.GetV5Patches);
				return PatchList;
			}
		}

		public string BuildInfo
		{
			get
			{
				IJATOSettingsProvider evvotiaSettingsProvider = new EVVOTIASettingsProvider();
				// Reads the Build entry under the Configuration section of the system settings
				// source.
				return evvotiaSettingsProvider.Query<String>(SourceSettings.System, "Configuration", "Build", null);

			}

		}

		public string VersionDate
		{
			get
			{
				return _versionDate;
			}

		}

		public string Copyright
		{
			get
			{
				return _copyright;
			}

		}

		#endregion

		#region Commands
		public DelegateCommand OkCommand { get; private set; }
		public Action CloseAction { get; set; }
		public Action OKAction { get; set; }
		#endregion
	}


}
