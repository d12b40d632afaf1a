/*
 * Builds the list of refresh procedures shown in a dialog from "file:function" setting strings and
 * a parallel array of selection flags. Each entry is kept only if its function part starts with
 * G_FN and has no file, or if its file exists under the PROCS folder of the configured path. Two
 * toolbar functions are always dropped. Names come from a translation lookup in the UI language,
 * or else from a match in the system "Procedures" list. Entries that throw while being parsed are
 * logged and skipped. The dialog also exposes a run-query flag and whether the selection can be
 * changed.
 */
using System;
using System.Linq;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.Configuration.System.Procedure;
using EVVOTIA.V5.Shared.Settings;
using System.ComponentModel;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Core.UI.ViewModel
{
    public class RefreshProceduresViewModel : ViewBaseModel<StoredQueriesViewModel>
    {
        #region Private Fields

        /// <summary>
        /// Static, so one provider is shared by every instance.
        /// </summary>
        private static readonly IJATOSettingsProvider _evvotiaSettings = new EVVOTIASettingsProvider();
        private ProcedureManager _procedureManager;
        BindingList<RefreshProcedureVM> _procedures;
        bool[] _selection;

        private bool _disableSelection;

        private bool _runQuery;

        #endregion //Private Fields

        public RefreshProceduresViewModel(bool disableSelection, bool runQuery, string[] procedures, bool[] selection)
        {
            _procedures = new BindingList<RefreshProcedureVM>();

            _procedureManager = new ProcedureManager();

            var namedProcedures = _evvotiaSettings.QueryList(SourceSettings.System, "Procedures");
            var procedureCount = _evvotiaSettings.QueryList(SourceSettings.Registry, "Procedures Count");
            _selection = selection;
            _disableSelection = disableSelection;
            _runQuery = runQuery;

            // Builds the procedures folder from the configured path, adding a backslash if needed.
            // For example, "Root" becomes "Root\PROCS\".
            EVVOTIASettingsProvider jsp = new EVVOTIASettingsProvider();
            string path = jsp.EvvotiaPath;
            if (!path.EndsWith("\\"))
            {
                path += "\\";
            }
            path += "PROCS\\";


            // selection is read with the same index, so it must be at least as long as procedures.
            for (int i = 0; i < procedures.Count(); i++)
            {
                RefreshProcedureVM procedure = new RefreshProcedureVM();
                procedure.Setting = procedures[i];
                try
                {
                    // The count of 2 splits only at the first colon. For example, "a:b:c" gives
                    // "a" and "b:c".
                    string[] arr = procedures[i].Split(new char[] { ':' },2);
                    string name = "";
                    string desc = "";
                    if (arr.Count() == 2)
                    {
                        if (arr[1] == "g_fnShowBuildToolbar" || arr[1] == "g_fnShowUDVToolbar")
                            continue;
                    }
                    // A successful translation supplies the name and description, but the entry is
                    // still dropped when its file check fails.
                    if (arr.Count() == 2 && _procedureManager.GetProcedureTranslation(arr[0], arr[1], UISettings.ISOLanguage, ref name, ref desc))
                    {
                        // Substring throws for function names shorter than four characters, and a
                        // setting without a colon throws at arr[1]. Both fall to the catch, which
                        // skips the entry.
                        if (((arr[0].Trim().Length == 0) && (arr[1].Trim().Substring(0, 4).ToUpper() == "G_FN")) || System.IO.File.Exists(path + arr[0].Trim()))
                        {
                            procedure.Name = name;
                            procedure.Description = desc;
                        }
                        else
                            continue;
                    }
                    else
                        if (((arr[0].Trim().Length == 0) && (arr[1].Trim().Substring(0, 4).ToUpper() == "G_FN")) || System.IO.File.Exists(path + arr[0].Trim()))
                    {
                        // The raw setting string is the default name. A system entry whose third
                        // and fourth comma fields equal the file and function supplies its key as
                        // the name and its second field as the description. An entry with fewer
                        // than four fields throws and is skipped.
                        procedure.Name = procedures[i];
                        foreach (String key in namedProcedures.Keys) 
                        {
                            string[] pp = namedProcedures[key].Split(new char[] { ',' });
                            if (arr[0] == pp[2] && arr[1] == pp[3])
                            {
                                procedure.Name = key;
                                procedure.Description = pp[1];
                                break;
                            }
                        }
                    }
                    else
                        continue;
                    // Only entries that passed the checks reach this point, so Procedures can be
                    // shorter than the input array.
                    procedure.Selected = selection[i];
                    Procedures.Add(procedure);
                }
                catch (Exception ex)
                {
                    // Logs the offending setting and moves on to the next entry.
                    Log.Error(String.Format("Invalid refresh procedure: {0}", procedures[i]), ex);
                }
            }
        }

        #region Public Properties

        public BindingList<RefreshProcedureVM> Procedures
        {
            get
            {
                return _procedures;
            }
        }

        public bool RunQuery
        {
            get
            {
                return _runQuery;
            }
            set
            {
                if (_runQuery != value)
                {
                    _runQuery = value;
                    NotifyPropertyChanged("RunQuery");
                }
            }
        }

        /// <summary>
        /// The inverse of the disableSelection constructor argument.
        /// </summary>
        public bool EnableSelection
        {
            get
            {
                return !_disableSelection;
            }
        }
        #endregion //Public Properties
    }

    /// <summary>
    /// One row of the list. Setting keeps the untranslated "file:function" string next to the
    /// display name and description.
    /// </summary>
    public class RefreshProcedureVM : Notifier
    {
        public string Setting { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        bool _selected;

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                // Raises the change event only when the value actually changes.
                if (_selected != value)
                {
                    _selected = value;
                    OnPropertyChanged("Selected");
                }
            }
        }
    }

}
