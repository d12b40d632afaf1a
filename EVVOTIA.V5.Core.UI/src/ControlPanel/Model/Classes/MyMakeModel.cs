/*
 * Loads, edits and saves per-user border style and colour choices for make, model and make-group
 * values in the control panel. The constructor loads the "My Vehicle" user settings first, because
 * they give the data-item string and the enabled flag. It then builds three binding lists from the
 * subject group's allowed values, applies saved style and colour pairs read back from
 * MyVehicle.INI, and loads the border styles from configuration. Setting the selected filter, by
 * code or by description, points the grid's list at one of the three lists. SaveMMMData writes
 * every row with a non-zero style or colour back under a "Border" key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
#region Logger
using log4net;
#endregion

using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Styles.Configuration;

using EVVOTIA.V5.Core.UI.Helper;
using EVVOTIA.V5.Core.UI.ErrorHandling;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    /// <summary>
    /// Keeps three separate row lists; MyMakeModelDataList only ever points at one of them, so rows
    /// edited in the grid are the same objects that SaveMMMData later reads.
    /// </summary>
    internal class MyMakeModel : SettingsBase, IMyMakeModel
    {
        #region "Private Members"

        /// <summary>
        /// Subject group whose items supply the allowed values; when it or its first subject is
        /// null, the three lists stay empty.
        /// </summary>
        private ISubjectGroup _subjGrp;

        /// <summary>
        /// Set from settings by LoadSettings, then replaced in PopulateMyVehicleINIData with
        /// UserPath combined with "MyVehicle.INI".
        /// </summary>
        private string _myVehiclePath;
        private bool _bApplyMV = false;        
        /// <summary>
        /// Pipe-separated filter definitions, each holding either three or six comma-separated
        /// fields; see PopulateAllowedValues.
        /// </summary>
        private string _dataItems;
        /// <summary>
        /// True for the make and make-group lists and false only while the model list is shown.
        /// </summary>
        private bool _hideModelCol = true;
        /// <summary>
        /// When false, every default item ID is translated through the "Specs" entries of the
        /// NewRegistered settings before it is compared.
        /// </summary>
        private bool _specsDB = true;

        private BindingList<MyMakeModelData> _myMakeModelDataList;
        private List<BorderStyle> _borderStyleList;
        private List<string> _filterList;
        /// <summary>
        /// Keyed by the raw data-item segment plus "|" plus the item code; a key already present is
        /// kept and the newer list is dropped.
        /// </summary>
        private Dictionary<string, List<string>> _dictListAllowedValues;

        /// <summary>
        /// Descriptions of the last matching item of each kind; SelectFilterDesc compares against
        /// these to pick a list.
        /// </summary>
        private string sMakeGroupTranslation = "";
        private string sMakeTranslation = "";
        private string sModelTranslation = "";

        private BindingList<MyMakeModelData> _makeGroupMMMData;
        private BindingList<MyMakeModelData> _makeMMMData;
        private BindingList<MyMakeModelData> _modelMMMData;
        private string selectedBorderStyle = "";
        /// <summary>
        /// Last value passed to SelectedFilter; the getter returns it unchanged.
        /// </summary>
        private FilterData _SelectFilterItem;
        private string _SelectFilterDesc;

        #endregion

        #region "Overriden Methods"

        public MyMakeModel(IJATOSettingsProvider provider, ISubjectGroup subjgrp, bool excelRunning, string DBName, DatabaseType databaseType)
            : base(provider, excelRunning)
        {
            _specsDB = ControlPanelViewModel.AreYouASpecsDatabase(databaseType);

            _subjGrp = subjgrp;

            _dictListAllowedValues = new Dictionary<string, List<string>>();
            _borderStyleList = new List<BorderStyle>();

            _filterList = new List<string>();

            _makeGroupMMMData = new BindingList<MyMakeModelData>();
            _makeMMMData = new BindingList<MyMakeModelData>();
            _modelMMMData = new BindingList<MyMakeModelData>();

            // Must come before PopulateAllowedValues, which splits _dataItems, and before
            // PopulateMyVehicleINIData, which needs the user path.
            LoadSettings();

            PopulateAllowedValues();
            // Runs after the lists are filled, because it only updates rows that already exist and
            // never adds any.
            PopulateMyVehicleINIData();
            PopulateAvailableBorderStyle();
        }

        private void PopulateMyVehicleINIData()
        {
            // Overwrites the path that LoadSettings restored, so the saved SettingsPath setting is
            // never used to read the file.
            _myVehiclePath = Path.Combine(_settings.UserPath, "MyVehicle.INI");

            if (File.Exists(_myVehiclePath) == true)
            {
                string firstLine = string.Empty;
                string secondLine = string.Empty;

                using (StreamReader reader = File.OpenText(_myVehiclePath))
                {
                    // Reads the file as pairs of lines: a bracketed key line followed by a
                    // "name=style,colour" line; a pair where either line is blank is skipped.
                    while ((firstLine = reader.ReadLine()) != null)
                    {
                        secondLine = reader.ReadLine();
                        if (firstLine.Trim().Length > 0 && secondLine.Trim().Length > 0)
                        {
                            // Strips the first and last characters, the brackets. For example,
                            // "[a:b,c:d]" becomes "a:b,c:d", which splits into "a:b" and "c:d".
                            firstLine = firstLine.Remove(0, 1);
                            firstLine = firstLine.Remove(firstLine.Length - 1, 1);
                            string[] strSPlitInfo = firstLine.Split(new char[] { ',' });
                            string[] parts = secondLine.Split(new char[] { '=' });
                            int Stylecode = 0;
                            int Colourcode = 0;
                            string strModelDetail = string.Empty;
                            if (parts.Length > 0)
                            {
                                // The text after "=" holds style then colour. For example,
                                // "Border=2,5" gives Stylecode 2 and Colourcode 5.
                                string[] str3 = parts[1].Split(new char[] { ',' });
                                Stylecode = Convert.ToInt32(str3[0]);
                                Colourcode = Convert.ToInt32(str3[1]);
                            }


                            // Wrapped so that a row with no match, where First throws, or a
                            // malformed key is handled by ExecuteSafely rather than ending the
                            // whole read.
                            ExecuteSafely.Catch(() =>
                            {
                                // A two-part key is a model entry. The values after each colon are
                                // joined into "make:model", the same form as SFullData on model
                                // rows, so "a:b,c:d" matches the row "b:d".
                                if (strSPlitInfo.Length > 1)
                                {
                                    string strModelInfo = strSPlitInfo[0].Split(new char[] { ':' })[1];
                                    strModelDetail = strModelInfo + ":" + strSPlitInfo[1].Split(new char[] { ':' })[1];

                                    _modelMMMData.Where(xx => xx.SFullData == strModelDetail).First().IStyle = Stylecode;
                                    _modelMMMData.Where(xx => xx.SFullData == strModelDetail).First().IColour = Colourcode;
                                }
                                else
                                {
                                    strModelDetail = strSPlitInfo[0].Split(new char[] { ':' })[1];

                                    // A one-part key picks the make or make-group list by the ID
                                    // before the colon; any other ID changes nothing.
                                    switch (strSPlitInfo[0].Split(new char[] { ':' })[0])
                                    {
                                        case string gpDef when gpDef == IDMapper.DEFAULT_MAKE_ID.ToString():
                                            _makeMMMData.Where(xx => xx.SFullData == strModelDetail).First().IStyle = Stylecode;
                                            _makeMMMData.Where(xx => xx.SFullData == strModelDetail).First().IColour = Colourcode;
                                            break;

                                        case string gpDef when gpDef == IDMapper.DEFAULT_MAKEGROUP_ID.ToString():
                                            _makeGroupMMMData.Where(xx => xx.SFullData == strModelDetail).First().IStyle = Stylecode;
                                            _makeGroupMMMData.Where(xx => xx.SFullData == strModelDetail).First().IColour = Colourcode;
                                            break;
                                    }
                                }
                            }, nameof(PopulateMyVehicleINIData));

                        }
                    }
                }
            }
        }

        public void SaveMMMData()
        {
            // The file is removed before saving, so a later PopulateMyVehicleINIData finds only
            // what gets written after this point, if anything.
            if (File.Exists(_myVehiclePath) == true)
            {
                File.Delete(_myVehiclePath);
            }

            SaveSettings();

            // Only rows with a non-zero style or colour are persisted; a row reset to 0,0 simply
            // drops out.
            var dataItemsModel = _modelMMMData.Where(mm => (mm.IColour > 0) || (mm.IStyle > 0));
            var dataItemsMake = _makeMMMData.Where(mm => (mm.IColour > 0) || (mm.IStyle > 0));
            var dataItemsMakeGroup = _makeGroupMMMData.Where(mm => (mm.IColour > 0) || (mm.IStyle > 0));

            foreach (var itemData in dataItemsModel)
            {
                // Builds the same two-part key that PopulateMyVehicleINIData parses. Only the part
                // of SMake before any colon is kept, and the model part is SModel.
                string nodekey = IDMapper.DEFAULT_MAKE_ID + ":" + itemData.SMake.Split(new char[] { ':' })[0] 
                    + "," + IDMapper.DEFAULT_MODEL_ID + ":" + itemData.SModel;
                string nodevalue = itemData.IStyle + "," + itemData.IColour;
                
                // Stored under the "Border" name with the value "style,colour", which is the form
                // the reader splits on "=" and ",".
                _settings.Set(SourceSettings.User, nodekey, "Border", nodevalue);
            }
            foreach (var itemData in dataItemsMake)
            {
                string nodekey = IDMapper.DEFAULT_MAKE_ID.ToString() + ":" + itemData.SMake;
                string nodevalue = itemData.IStyle + "," + itemData.IColour;
                
                _settings.Set(SourceSettings.User, nodekey, "Border", nodevalue);
            }

            foreach (var itemData in dataItemsMakeGroup)
            {
                string nodekey = IDMapper.DEFAULT_MAKEGROUP_ID.ToString() + ":" + itemData.SMake;
                string nodevalue = itemData.IStyle + "," + itemData.IColour;
                
                _settings.Set(SourceSettings.User, nodekey, "Border", nodevalue);
            }
        }
        #endregion
        #region "Public Properties"

        public bool ApplyMyMakeModel
        {
            get { return _bApplyMV; }
            set { _bApplyMV = value; }
        }

        public string SelectedBorderStyle
        {
            get { return selectedBorderStyle; }
            set { selectedBorderStyle = value; }
        }

        /// <summary>
        /// Turns each _dataItems segment into a filter code and collects the allowed values of the
        /// first subject item with that ID. For each value it builds a row with style and colour
        /// set to 0 and sorts the row into the make, model or make-group list by the item's ID.
        /// </summary>
        private void PopulateAllowedValues()
        {
            if (_subjGrp == null || _subjGrp.Subjects == null || _subjGrp.Subjects.FirstOrDefault() == null)
                return;

            string[] arrDataItems = _dataItems.Split(new char[] { '|' });

            foreach (var item in arrDataItems)
            {
                string[] arrSelectedDataItems = item.Split(new char[] { ',' });

                List<string> listAllowedValues = new List<string>();

                IItem dataItemFilter = null;

                int filtercode = 0;

                // With three fields the code is the first field, and with six it is the fourth.
                // Any other field count leaves the code at 0.
                if (arrSelectedDataItems.Length == 3)
                {
                    filtercode = Convert.ToInt32(arrSelectedDataItems[0]);
                }
                else if (arrSelectedDataItems.Length == 6)
                {
                    filtercode = Convert.ToInt32(arrSelectedDataItems[3]);
                }

                if (_specsDB == false)
                {
                    // Maps the code through the "Specs" settings; an unmapped code falls back to
                    // 0.
                    filtercode = _settings.Query(SourceSettings.NewRegistered, "Specs", filtercode.ToString(), 0);
                }

                foreach (var subject in _subjGrp.Subjects)
                {
                    dataItemFilter = subject.Items.FirstOrDefault(x => (x.Id == filtercode));

                    if (dataItemFilter != null)
                    {
                        foreach (var dataItem in dataItemFilter.AllowValues.ValuesForQuery)
                        {
                            MyMakeModelData mmmData = new MyMakeModelData();
                            listAllowedValues.Add(dataItem.Value.ToString());                           
                            mmmData.SFullData = dataItem.Value.ToString();
                            mmmData.SMake = dataItem.Value.ToString();
                            mmmData.IColour = 0;
                            mmmData.IStyle = 0;
                            mmmData.SFilter = dataItemFilter.Code;
                            // Each ID comparison also accepts the "Specs"-mapped ID when this is
                            // not a specs database, matching how the filter code itself was mapped
                            // above.
                            if (dataItemFilter.Id == IDMapper.DEFAULT_MAKE_ID 
                                || ((_specsDB == false) && (dataItemFilter.Id == _settings.Query(SourceSettings.NewRegistered, "Specs", IDMapper.DEFAULT_MAKE_ID.ToString(), 0))))
                            {
                                _makeMMMData.Add(mmmData);
                                sMakeTranslation = dataItemFilter.Description;
                            }
                            else if (dataItemFilter.Id == IDMapper.DEFAULT_MODEL_ID 
                                || ((_specsDB == false) && (dataItemFilter.Id == _settings.Query(SourceSettings.NewRegistered, "Specs", IDMapper.DEFAULT_MODEL_ID.ToString(), 0))))
                            {
                                // Model values carry "make:model". The make part goes to SMake and
                                // the model part to SModel, while SFullData keeps the whole string
                                // for matching saved entries.
                                string[] splitValues = mmmData.SMake.Split(new char[] { ':' });

                                mmmData.SMake = splitValues[0];
                                mmmData.SModel = splitValues[1];
                                _modelMMMData.Add(mmmData);
                                sModelTranslation = dataItemFilter.Description;
                                
                            }
                            else if (dataItemFilter.Id == IDMapper.DEFAULT_MAKEGROUP_ID
                                || ((_specsDB == false) && (dataItemFilter.Id == _settings.Query(SourceSettings.NewRegistered, "Specs", IDMapper.DEFAULT_MAKEGROUP_ID.ToString(), 0))))
                            {
                                _makeGroupMMMData.Add(mmmData);
                                sMakeGroupTranslation = dataItemFilter.Description;
                            }                         
                        }

                        if (_dictListAllowedValues.ContainsKey(item + "|" + dataItemFilter.Code) == false)
                        {
                            _dictListAllowedValues.Add(item + "|" + dataItemFilter.Code, listAllowedValues);
                        }
                       
                        // Added once for each segment that finds an item, so two segments that
                        // resolve to the same item add its code twice.
                        _filterList.Add(dataItemFilter.Code);
                        // Stops at the first subject whose items contain the code, so later
                        // subjects never add values for the same segment.
                        break;
                    }
                }
            }
        }

        public void PopulateAvailableBorderStyle()
        {
            // get the configuration file
            var configuration = ConfigurationSystem.GetSystemConfiguration();

            // get the "borderStyles" config section.
            // If nothing is there, use a blank typed item instead.
            var section = (BorderStyleConfigurationSection)configuration.GetSection("borderStyles") ?? new BorderStyleConfigurationSection();

            // Each element's Id is converted to an int style code and paired with its translation.
            // An empty section gives an empty list.
            foreach (BorderStyleConfigurationElement element in section.BorderStyleCode)
            {
                BorderStyle borderStyle = new BorderStyle();
                borderStyle.StyleCode = Convert.ToInt32(element.Id);
                borderStyle.StyleDesc = element.Translation;
                _borderStyleList.Add(borderStyle);
            }
        }

        public BorderStyle[] BorderStyleList
        {
            // Returns a new array on each call, so callers can't add to or remove from the stored
            // list through it.
            get { return _borderStyleList.ToArray(); }
        }

        public List<string> FilterList
        {
            // Returns the live list, not a copy.
            get { return _filterList; }
        }

        public FilterData SelectedFilter
        {
            get { return _SelectFilterItem; }
            set {
                _SelectFilterItem = value;

                // Checks make, then model, then make group. A code matching none of them keeps the
                // previously shown list and column flag.
                if (_SelectFilterItem.FilterCode == IDMapper.DEFAULT_MAKE_ID || //Make
                    ((_specsDB == false) && (_SelectFilterItem.FilterCode == _settings.Query(SourceSettings.NewRegistered, "Specs", IDMapper.DEFAULT_MAKE_ID.ToString(), 0))))
                {
                    _myMakeModelDataList = _makeMMMData;
                    _hideModelCol = true;
                }
                else if (_SelectFilterItem.FilterCode == IDMapper.DEFAULT_MODEL_ID || //Model
                    ((_specsDB == false) && (_SelectFilterItem.FilterCode == _settings.Query(SourceSettings.NewRegistered, "Specs", IDMapper.DEFAULT_MODEL_ID.ToString(), 0))))
                {
                    _myMakeModelDataList = _modelMMMData;
                    _hideModelCol = false;
                }
                else if (_SelectFilterItem.FilterCode == IDMapper.DEFAULT_MAKEGROUP_ID || //MakeGroup
                    ((_specsDB == false) && (_SelectFilterItem.FilterCode == _settings.Query(SourceSettings.NewRegistered, "Specs", IDMapper.DEFAULT_MAKEGROUP_ID.ToString(), 0))))
                {
                    _myMakeModelDataList = _makeGroupMMMData;
                    _hideModelCol = true;
                }
            }
        }

        public string SelectFilterDesc
        {
            get {

                // An empty description is filled through the setter with the model description, so
                // the first read selects the model list.
                if (_SelectFilterDesc == null || _SelectFilterDesc.Length == 0)
                    SelectFilterDesc = sModelTranslation;

                return _SelectFilterDesc; }
            set {
                _SelectFilterDesc = value;

                // Compared in the order make, model, make group. If two kinds share a description,
                // the earlier kind wins, and an unknown description leaves the current list in
                // place.
                if (_SelectFilterDesc == sMakeTranslation)
                {
                    _myMakeModelDataList = _makeMMMData;
                    _hideModelCol = true;
                }
                else if (_SelectFilterDesc == sModelTranslation)
                {
                    _myMakeModelDataList = _modelMMMData;
                    _hideModelCol = false;
                }
                else if (_SelectFilterDesc == sMakeGroupTranslation)
                {
                    _myMakeModelDataList = _makeGroupMMMData;
                    _hideModelCol = true;
                }
            }
        }

        public Boolean HideModelCol
        {
            get { return _hideModelCol; }
        }

        public BindingList<MyMakeModelData> MyMakeModelDataList
        {
            get { return _myMakeModelDataList; }
        }

        private MyMakeModelData _selectedMyMakeModelData;
        public MyMakeModelData SelectedMyMakeModelData
        {
            get { return _selectedMyMakeModelData; }
            set
            {
                if (value != _selectedMyMakeModelData)
                {
                    _selectedMyMakeModelData = value;
                }
            }
        }

        public Boolean SaveSettings()
        {
            try
            {
                // Stores the flag, the data-item string and the path under the "My Vehicle"
                // section. Any exception is logged and reported as false instead of being thrown.
                this.SaveUserSetting("My Vehicle", "Enabled", _bApplyMV);
                this.SaveUserSetting("My Vehicle", "DataItems", _dataItems);
                this.SaveUserSetting("My Vehicle", "SettingsPath", _myVehiclePath);
                return true;
            }
            catch (Exception ex)
            {
                _Log.Error("Error Saving My Make Model Settings Data", ex);
                return false;
            }
        }

        public Boolean LoadSettings()
        {
            try
            {              
                _bApplyMV = this.LoadUserSetting("My Vehicle", "Enabled", false);
                // With no stored value, these three pipe-separated segments drive which filters
                // are built.
                _dataItems = this.LoadUserSetting("My Vehicle", "DataItems", "117,24,0|111,24,0|111,24,0,112,30,0");
                _myVehiclePath = this.LoadUserSetting("My Vehicle", "SettingsPath", _settings.UserPath);
                return true;
            }
            catch (Exception ex)
            {
                _Log.Error("Error Loading My Make Model Settings Data", ex);
                return false;
            }
        }

        #endregion      

        #region "Temp Helpers"
        #region "logger"

        /// <summary>
        /// Our logger
        /// </summary>
        protected static readonly ILog _Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #endregion

    }
    /// <summary>
    /// One choosable border style, built from a "borderStyles" configuration element.
    /// </summary>
    public class BorderStyle
    {
        private string _sStyleDesc;
        private int _iStyleCode;

        public string StyleDesc
        {
            get { return _sStyleDesc; }
            set { _sStyleDesc = value; }
        }
        public int StyleCode
        {
            get { return _iStyleCode; }
            set { _iStyleCode = value; }
        }
    }

    /// <summary>
    /// A filter code and description pair; FilterCode alone decides which list SelectedFilter
    /// shows.
    /// </summary>
    public class FilterData
    {
        private string _sFilterDesc;
        private int _iFilterCode;

        public string FilterDesc
        {
            get { return _sFilterDesc; }
            set { _sFilterDesc = value; }
        }
        public int FilterCode
        {
            get { return _iFilterCode; }
            set { _iFilterCode = value; }
        }
    }
}
