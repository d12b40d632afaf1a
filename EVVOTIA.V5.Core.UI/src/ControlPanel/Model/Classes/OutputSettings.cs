/*
 * Holds the output preferences shown in a control panel and converts them between the string codes
 * kept by the settings provider, typed properties and localized display strings. LoadSettings
 * reads the codes through the base class and then fills the typed and display properties from
 * them. SaveSettings turns the typed properties back into codes and writes them. Orientation picks
 * which of two stored pairs, vertical or horizontal, backs the shared VerticalDataOutput and
 * VerticalItemDesc properties, so the description setters write into whichever pair matches the
 * current Orientation. Call LoadSettings first: until then the code fields are null and the
 * orientation setter has no stored choices to restore.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Languages;
using log4net;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    /// <summary>
    /// Reading and writing of user settings goes through LoadUserSetting and SaveUserSetting from
    /// the base class; this class only chooses sections, keys, defaults and codes.
    /// </summary>
    public class OutputSettings : SettingsBase, IOutputSettings
    {
        #region Private Variables

        /// <summary>
        /// Stored orientation code, "PREF_VERTICAL" or "PREF_HORIZONTAL"; SaveSettings uses it to
        /// decide which pair of description codes to write.
        /// </summary>
        private string _orientation;
        /// <summary>
        /// Description codes kept separately per orientation, each "PREF_ABBRTEXT" or
        /// "PREF_FULLTEXT", so switching orientation can restore the choice last made for it.
        /// </summary>
        private string _vertDataOutput;
        private string _vertItemDesc;
        private string _horDataOutput;
        private string _horItemDesc;
        /// <summary>
        /// Comparison mode code built from the two vehicle comparison flags; SaveSettings and
        /// LoadSettings hold the four combinations.
        /// </summary>
        private string _mode;
        /// <summary>
        /// Refresh code "MIN" or "MAX"; together with _procedureRefreshEn it encodes RefreshChoice.
        /// </summary>
        private string _procRefreshReq;
        private bool _procedureRefreshEn;
        /// <summary>
        /// Database name; an empty name passed to the constructor is replaced from the "User"
        /// section on load.
        /// </summary>
        private string _dbName;

        /// <summary>
        /// Read only by SetControls.
        /// </summary>
        private DatabaseType _databaseType;

        #endregion

        #region Constructor
        /// <summary>
        /// Only stores the name and database type; no settings are read until LoadSettings is
        /// called.
        /// </summary>
        public OutputSettings(IJATOSettingsProvider provider, bool excelRunning, string DBName, DatabaseType databaseType)
            : base(provider, excelRunning)
        {
            _dbName = DBName;
            this._databaseType = databaseType;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Setting this directly does not swap in the stored descriptions for the new orientation;
        /// only the OrientationDesc setter and LoadSettings do that.
        /// </summary>
        public Orientation Orientation { get; set; }

        /// <summary>
        /// Localized orientation text; any value other than Horizontal reads as the vertical text.
        /// </summary>
        public string OrientationDesc
        {
            get
            {
                return (Orientation == Orientation.Horizontal) ? LanguageManager.GetLanguageString("KeyHorizontal") : LanguageManager.GetLanguageString("KeyVertical");
            }

            // Matching is against the current language's strings, so a value equal to neither
            // leaves every property unchanged. On a match the chosen orientation's stored codes
            // are copied into the shared description properties, e.g. choosing horizontal with
            // _horDataOutput = "PREF_ABBRTEXT" sets VerticalDataOutput to AbbreviatedDescription.
            set
            {
                if (value == LanguageManager.GetLanguageString("KeyVertical"))
                {
                    // Orientation is set before the description setters run, so they record their
                    // codes in the vertical pair rather than the horizontal one.
                    Orientation = Orientation.Vertical;
                    _orientation = "PREF_VERTICAL";

                    // A code that is neither abbreviated nor full, such as null before
                    // LoadSettings, leaves the previous selection in place.
                    if (_vertDataOutput == "PREF_ABBRTEXT")
                    {
                        VerticalDataOutput = ItemDescription.AbbreviatedDescription;
                        DataOutputDesc = LanguageManager.GetLanguageString("KeyAbbreviatedDescriptions");
                    }
                    else if (_vertDataOutput == "PREF_FULLTEXT")
                    {
                        VerticalDataOutput = ItemDescription.FullDescription;
                        DataOutputDesc = LanguageManager.GetLanguageString("KeyFullDescriptions");
                    }

                    // Item descriptions are restored independently of data output, so the two
                    // codes can differ.
                    if (_vertItemDesc == "PREF_ABBRTEXT")
                    {
                        VerticalItemDesc = ItemDescription.AbbreviatedDescription;
                        ItemDescnsDesc = LanguageManager.GetLanguageString("KeyAbbreviatedDescriptions");
                    }
                    else if (_vertItemDesc == "PREF_FULLTEXT")
                    {
                        VerticalItemDesc = ItemDescription.FullDescription;
                        ItemDescnsDesc = LanguageManager.GetLanguageString("KeyFullDescriptions");
                    }
                }
                else if (value == LanguageManager.GetLanguageString("KeyHorizontal"))
                {
                    Orientation = Orientation.Horizontal;
                    _orientation = "PREF_HORIZONTAL";

                    // The horizontal choices also go into the Vertical* properties, which serve
                    // whichever orientation is active.
                    if (_horDataOutput == "PREF_ABBRTEXT")
                    {
                        VerticalDataOutput = ItemDescription.AbbreviatedDescription;
                        DataOutputDesc = LanguageManager.GetLanguageString("KeyAbbreviatedDescriptions");
                    }
                    else if (_horDataOutput == "PREF_FULLTEXT")
                    {
                        VerticalDataOutput = ItemDescription.FullDescription;
                        DataOutputDesc = LanguageManager.GetLanguageString("KeyFullDescriptions");
                    }

                    if (_horItemDesc == "PREF_ABBRTEXT")
                    {
                        VerticalItemDesc = ItemDescription.AbbreviatedDescription;
                        ItemDescnsDesc = LanguageManager.GetLanguageString("KeyAbbreviatedDescriptions");
                    }
                    else if (_horItemDesc == "PREF_FULLTEXT")
                    {
                        VerticalItemDesc = ItemDescription.FullDescription;
                        ItemDescnsDesc = LanguageManager.GetLanguageString("KeyFullDescriptions");
                    }
                }
            }
        }

        /// <summary>
        /// Data output choice for the active orientation, whichever it is.
        /// </summary>
        public ItemDescription VerticalDataOutput { get; set; }

        /// <summary>
        /// Reads as the full text for any value other than AbbreviatedDescription.
        /// </summary>
        public string DataOutputDesc {
            get
            {
                return VerticalDataOutput == ItemDescription.AbbreviatedDescription ? LanguageManager.GetLanguageString("KeyAbbreviatedDescriptions") : LanguageManager.GetLanguageString("KeyFullDescriptions");
            }

            // An unrecognized string leaves VerticalDataOutput as it was, but its current value is
            // still written to the active orientation's code. Example: with Orientation
            // Horizontal, setting the full text stores "PREF_FULLTEXT" in _horDataOutput and
            // leaves _vertDataOutput untouched.
            set
            {
                if (value == LanguageManager.GetLanguageString("KeyAbbreviatedDescriptions"))
                {
                    VerticalDataOutput = ItemDescription.AbbreviatedDescription;
                }
                else if(value == LanguageManager.GetLanguageString("KeyFullDescriptions"))
                {
                    VerticalDataOutput = ItemDescription.FullDescription;
                }

                if(Orientation == Orientation.Vertical)
                {
                    _vertDataOutput = (VerticalDataOutput == ItemDescription.AbbreviatedDescription)? "PREF_ABBRTEXT" : "PREF_FULLTEXT";
                }
                else if(Orientation == Orientation.Horizontal)
                {
                    _horDataOutput = (VerticalDataOutput == ItemDescription.AbbreviatedDescription) ? "PREF_ABBRTEXT" : "PREF_FULLTEXT";
                }
            }
        }

        /// <summary>
        /// Item description choice for the active orientation, kept in step with its codes by
        /// ItemDescnsDesc.
        /// </summary>
        public ItemDescription VerticalItemDesc { get; set; }

        public string ItemDescnsDesc {
            get
            {
                return VerticalItemDesc == ItemDescription.AbbreviatedDescription ? LanguageManager.GetLanguageString("KeyAbbreviatedDescriptions") : LanguageManager.GetLanguageString("KeyFullDescriptions");
            }

            // Same pattern as DataOutputDesc: map the localized text, then record the code in the
            // vertical or horizontal field picked by the current Orientation.
            set
            {
                if(value == LanguageManager.GetLanguageString("KeyAbbreviatedDescriptions"))
                {
                    VerticalItemDesc = ItemDescription.AbbreviatedDescription;
                }
                else if(value ==   LanguageManager.GetLanguageString("KeyFullDescriptions"))
                {
                    VerticalItemDesc = ItemDescription.FullDescription;
                }

                if (Orientation == Orientation.Vertical)
                {
                    _vertItemDesc = (VerticalItemDesc == ItemDescription.AbbreviatedDescription) ? "PREF_ABBRTEXT" : "PREF_FULLTEXT";
                }
                else if (Orientation == Orientation.Horizontal)
                {
                    _horItemDesc = (VerticalItemDesc == ItemDescription.AbbreviatedDescription) ? "PREF_ABBRTEXT" : "PREF_FULLTEXT";
                }
            }
        }

        public bool MergeAttributes { get; set; }

        public RefreshChoice RefreshChoice { get; set; }

        public bool RetainBuiltOptionAfterRefreshInReplaceMode { get; set; }

        public bool CreateARefreshHistory { get; set; }

        public bool UpdateStylesInOldWorkbook { get; set; }

        public bool ShowMeWhereVehiclesAreSimilar { get; set; }

        public char CompareCharacter { get; set; }

        public bool HighlightDiffInVehicles { get; set; }

        /// <summary>
        /// The separator and compare characters are saved as one-character strings and rebuilt from
        /// the first character on load.
        /// </summary>
        public char SeparatorCharacter { get; set; }

        public char KeyAttributeSeparatorCharacter { get; set; }

        /// <summary>
        /// Builds one localized entry per Orientation enum value, in the order Enum.GetValues
        /// returns them; a value that is neither Vertical nor Horizontal gets an empty string
        /// entry.
        /// </summary>
        public List<string> GetOrientations
        {
            get
            {
                var orientationList = new List<string>();
                string desc;

                // The foreach converts each boxed enum value to int, which requires Orientation to
                // have int as its underlying type.
                foreach (int val in Enum.GetValues(typeof(Orientation)))
                {
                    desc = string.Empty;

                    if (val == (int)Orientation.Vertical)
                    {
                        desc = LanguageManager.GetLanguageString("KeyVertical");
                    }
                    else if (val == (int)Orientation.Horizontal)
                    {
                        desc = LanguageManager.GetLanguageString("KeyHorizontal");
                    }

                    orientationList.Add(desc);
                }

                return orientationList;
            }
        }

        /// <summary>
        /// Both entries are exactly the strings the description setters recognize, so any selection
        /// from this list maps to a value.
        /// </summary>
        public List<string> GetListOfDataOutput
        {
            get
            {
                return (new List<string> { LanguageManager.GetLanguageString("KeyAbbreviatedDescriptions"), LanguageManager.GetLanguageString("KeyFullDescriptions") });
            }
        }

        /// <summary>
        /// Label follows the current Orientation and is empty if it is neither value.
        /// </summary>
        public string DataOutputLabelDesc
        {
            get
            {
                var data = string.Empty;

                if (Orientation == Orientation.Vertical)
                {
                    data = LanguageManager.GetLanguageString("KeyVerticalDataOutput");
                }
                else if (Orientation == Orientation.Horizontal)
                {
                    data = LanguageManager.GetLanguageString("KeyHorizontalDataOutput");
                }

                return data;
            }
        }

        public string ItemDataOutputLabelDesc
        {
            get
            {
                var data = string.Empty;

                if (Orientation == Orientation.Vertical)
                {
                    data = LanguageManager.GetLanguageString("KeyVerticalItemsDescriptions");
                }
                else if (Orientation == Orientation.Horizontal)
                {
                    data = LanguageManager.GetLanguageString("KeyHorizontalItemsDescriptions");
                }

                return data;
            }
        }

        /// <summary>
        /// Evaluated on every read by asking ControlPanelViewModel about the stored database type.
        /// </summary>
        public bool SetControls
        {
            get
            {
                return ControlPanelViewModel.AreYouASpecsDatabase(this._databaseType);
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Converts typed properties back to codes and writes them; if any write throws, it logs
        /// and returns false, and the writes made before the failure have already run.
        /// </summary>
        public bool SaveSettings()
        {
            try
            {
                // Maps RefreshChoice to (enabled, code): Never gives (false, "MIN"), out-of-date
                // gives (true, "MIN"), query re-run gives (true, "MAX"). Any other value keeps the
                // pair as last loaded.
                if (RefreshChoice == RefreshChoice.NeverAutomaticallyRefresh)
                {
                    _procedureRefreshEn = false;
                    _procRefreshReq = "MIN";
                }
                else if (RefreshChoice == RefreshChoice.RefreshWhenWorkBookIsOutOfDate)
                {
                    _procedureRefreshEn = true;
                    _procRefreshReq = "MIN";
                }
                else if (RefreshChoice == RefreshChoice.RefreshWhenQueryIsReRun)
                {
                    _procedureRefreshEn = true;
                    _procRefreshReq = "MAX";
                }

                // Two flags give four modes: similar only is PREF_COMPARE, differences only is
                // PREF_EXCEPTION, both is PREF_COMPAREPLUS, neither is PREF_NORMAL.
                if (ShowMeWhereVehiclesAreSimilar)
                {
                    if (HighlightDiffInVehicles)
                    {
                        _mode = "PREF_COMPAREPLUS";
                    }
                    else
                    {
                        _mode = "PREF_COMPARE";
                    }
                }
                else
                {
                    if (HighlightDiffInVehicles)
                    {
                        _mode = "PREF_EXCEPTION";
                    }
                    else
                    {
                        _mode = "PREF_NORMAL";
                    }
                }
                SaveUserSetting("Output", "Mode", _mode);

                //Save Orientation setting
                SaveUserSetting("Output", "Vertical", _orientation);

                //Save DataOutput setting

                if (_orientation == "PREF_VERTICAL")
                {
                    // Only the active orientation's pair is written; the other pair keeps whatever
                    // was stored before.
                    SaveUserSetting("Output", "VerticalData", _vertDataOutput);
                    SaveUserSetting("Output", "VerticalItemsDescriptions", _vertItemDesc);
                }
                else if (_orientation == "PREF_HORIZONTAL")
                {
                    SaveUserSetting("Output", "HorizontalData", _horDataOutput);
                    SaveUserSetting("Output", "HorizontalItemsDescriptions", _horItemDesc);
                }

                // Only the first character matters, because LoadSettings takes index 0 of each
                // stored string.
                SaveUserSetting("Output", "MergeDataChar", SeparatorCharacter.ToString());
                SaveUserSetting("Output", "Separator", KeyAttributeSeparatorCharacter.ToString());
                SaveUserSetting("Output", "CompareSymbol", CompareCharacter.ToString());
                SaveUserSetting("Output", "MergeAttributes", MergeAttributes);

                SaveUserSetting("Output", "UpdateStyles", UpdateStylesInOldWorkbook);
                // These two settings and the one after live outside the "Output" section;
                // LoadSettings reads them from the same sections.
                SaveUserSetting("Query", "RetainBuiltAfterReplace", RetainBuiltOptionAfterRefreshInReplaceMode);
                SaveUserSetting("User", "CreateRefreshHistory", CreateARefreshHistory);
                SaveUserSetting("Output", "ProcRefreshEnabled", _procedureRefreshEn);
                SaveUserSetting("Output", "ProcRefreshRequired", _procRefreshReq);

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error Saving Header Settings Data", ex);

                return false;
            }
        }

        /// <summary>
        /// Reads every code with its default, then rebuilds the typed and display properties from
        /// them; on any exception it logs and returns false, keeping whatever was assigned before
        /// the failure.
        /// </summary>
        public bool LoadSettings()
        {
            try
            {

                // _dbName must not be null here: a null name throws, which the catch turns into a
                // false return with nothing loaded.
                if (_dbName.Length == 0)
                {
                    _dbName = LoadUserSetting<string>("User", "Database", null, refreshWorkbook: true);
                }

                // Defaults used when a key is absent: normal mode, vertical orientation, full text
                // for vertical and abbreviated text for horizontal descriptions, refresh enabled
                // with "MAX".
                _mode = LoadUserSetting("Output", "Mode", "PREF_NORMAL");
                _orientation = LoadUserSetting("Output", "Vertical", "PREF_VERTICAL");
                _vertDataOutput = LoadUserSetting("Output", "VerticalData", "PREF_FULLTEXT");
                _vertItemDesc = LoadUserSetting("Output", "VerticalItemsDescriptions", "PREF_FULLTEXT");
                _horDataOutput = LoadUserSetting("Output", "HorizontalData", "PREF_ABBRTEXT");
                _horItemDesc = LoadUserSetting("Output", "HorizontalItemsDescriptions", "PREF_ABBRTEXT");

                _procedureRefreshEn = LoadUserSetting<bool>("Output", "ProcRefreshEnabled", true);
                _procRefreshReq = LoadUserSetting<string>("Output", "ProcRefreshRequired", "MAX");

                // Takes the first character of each stored string; an empty stored string throws,
                // so the load returns false with later settings unread.
                SeparatorCharacter = LoadUserSetting<string>("Output", "MergeDataChar", ":")[0];
                KeyAttributeSeparatorCharacter = LoadUserSetting<string>("Output", "Separator", "/")[0];
                CompareCharacter = LoadUserSetting<string>("Output", "CompareSymbol", "=")[0];
                UpdateStylesInOldWorkbook = LoadUserSetting("Output", "UpdateStyles", true);
                RetainBuiltOptionAfterRefreshInReplaceMode = LoadUserSetting<bool>("Query", "RetainBuiltAfterReplace", false, refreshWorkbook: true);
                CreateARefreshHistory = LoadUserSetting("User", "CreateRefreshHistory", false, refreshWorkbook: true);
                MergeAttributes = LoadUserSetting("Output", "MergeAttributes", false, refreshWorkbook: true);

                // Orientation is set before the description properties so their setters record
                // codes under the matching orientation; an orientation code other than the two
                // known ones leaves orientation and descriptions as they were.
                if (_orientation == "PREF_VERTICAL")
                {
                    Orientation = Orientation.Vertical;
                    OrientationDesc = LanguageManager.GetLanguageString("KeyVertical");

                    if (_vertDataOutput == "PREF_ABBRTEXT")
                    {
                        VerticalDataOutput = ItemDescription.AbbreviatedDescription;
                        DataOutputDesc = LanguageManager.GetLanguageString("KeyAbbreviatedDescriptions");
                    }
                    else if (_vertDataOutput == "PREF_FULLTEXT")
                    {
                        VerticalDataOutput = ItemDescription.FullDescription;
                        DataOutputDesc = LanguageManager.GetLanguageString("KeyFullDescriptions");
                    }

                    if (_vertItemDesc == "PREF_ABBRTEXT")
                    {
                        VerticalItemDesc = ItemDescription.AbbreviatedDescription;
                        ItemDescnsDesc = LanguageManager.GetLanguageString("KeyAbbreviatedDescriptions");
                    }
                    else if (_vertItemDesc == "PREF_FULLTEXT")
                    {
                        VerticalItemDesc = ItemDescription.FullDescription;
                        ItemDescnsDesc = LanguageManager.GetLanguageString("KeyFullDescriptions");
                    }
                }
                else if (_orientation == "PREF_HORIZONTAL")
                {
                    Orientation = Orientation.Horizontal;
                    OrientationDesc = LanguageManager.GetLanguageString("KeyHorizontal");

                    if (_horDataOutput == "PREF_ABBRTEXT")
                    {
                        VerticalDataOutput = ItemDescription.AbbreviatedDescription;
                        DataOutputDesc = LanguageManager.GetLanguageString("KeyAbbreviatedDescriptions");
                    }
                    else if (_horDataOutput == "PREF_FULLTEXT")
                    {
                        VerticalDataOutput = ItemDescription.FullDescription;
                        DataOutputDesc = LanguageManager.GetLanguageString("KeyFullDescriptions");
                    }

                    if (_horItemDesc == "PREF_ABBRTEXT")
                    {
                        VerticalItemDesc = ItemDescription.AbbreviatedDescription;
                        ItemDescnsDesc = LanguageManager.GetLanguageString("KeyAbbreviatedDescriptions");
                    }
                    else if (_horItemDesc == "PREF_FULLTEXT")
                    {
                        VerticalItemDesc = ItemDescription.FullDescription;
                        ItemDescnsDesc = LanguageManager.GetLanguageString("KeyFullDescriptions");
                    }
                }

                //Setting Refresh Options
                if (_procedureRefreshEn)
                {
                    // Any enabled code other than "MIN" counts as re-run: (true, "MAX") gives
                    // RefreshWhenQueryIsReRun, while (false, anything) gives
                    // NeverAutomaticallyRefresh.
                    RefreshChoice = _procRefreshReq == "MIN" ? RefreshChoice.RefreshWhenWorkBookIsOutOfDate : RefreshChoice.RefreshWhenQueryIsReRun;
                }
                else
                {
                    RefreshChoice = RefreshChoice.NeverAutomaticallyRefresh;
                }

                // Inverse of the mapping in SaveSettings; an unknown mode code leaves both flags
                // unchanged.
                switch (_mode)
                {
                    case "PREF_NORMAL":
                        ShowMeWhereVehiclesAreSimilar = false;
                        HighlightDiffInVehicles = false;
                        break;
                    case "PREF_COMPARE":
                        ShowMeWhereVehiclesAreSimilar = true;
                        HighlightDiffInVehicles = false;
                        break;
                    case "PREF_EXCEPTION":
                        ShowMeWhereVehiclesAreSimilar = false;
                        HighlightDiffInVehicles = true;
                        break;
                    case "PREF_COMPAREPLUS":
                        ShowMeWhereVehiclesAreSimilar = true;
                        HighlightDiffInVehicles = true;
                        break;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error Loading Header Settings Data", ex);

                return false;
            }
        }
        #endregion

        #region Protected Fields
        /// <summary>
        /// One logger for the class, named after the declaring type found by reflection and used by
        /// both load and save error reporting.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
