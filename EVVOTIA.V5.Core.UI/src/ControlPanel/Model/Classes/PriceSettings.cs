/*
 * Backs a price settings panel: it builds an ordered list of price schema entries from a subject
 * group's items, lets the user reorder them and pick an option price type for each, and writes
 * both back to user settings. Stored values live in a user settings section named from the first
 * character of the database code plus " Price Types". The constructor reads that section's
 * comma-separated order once, and GetItemSelectionList uses it to set SortOrder and looks up each
 * entry's option type. MoveUpCommandData and MoveDownCommandData renumber SortOrder after every
 * move, and SaveSettings writes option types and list order back to the same section.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using EVVOTIA.V5.Core.Api.Interface;
using log4net;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface.Interface;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    /// <summary>
    /// The one _itemSelections BindingList is handed to callers, changed by the move methods and
    /// read by SaveSettings, so the view and the save work on the same entry instances.
    /// </summary>
    public class PriceSettings : IPriceSettings , ISettingsBase
    {
        /// <summary>
        /// One logger for the class; each settings read or write logs any exception it catches here
        /// and then returns a default.
        /// </summary>
        protected static readonly ILog _Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private IJATOSettingsProvider _settings;
        private ISubjectGroup _subjGrp;
        private IDatabase _database;
        /// <summary>
        /// Only its first character is used, as the prefix of the settings section name, e.g. a
        /// code starting with "R" gives the section "R Price Types".
        /// </summary>
        private string _dbName;
        /// <summary>
        /// Comma-separated schema ids read once in the constructor; an id's position in this string
        /// becomes its SortOrder in GetItemSelectionList.
        /// </summary>
        private string _priceTypeOrder;
        /// <summary>
        /// Grows across calls to GetItemSelectionList; entries are added only when their SchemaId
        /// is new, and the move methods take an entry out only to reinsert it.
        /// </summary>
        private BindingList<PriceSchemaInfo> _itemSelections;
        private PriceSchemaInfo _selectedPriceInfo;
        private List<PriceValues> _priceValueList;
        private PriceValues _SelectPriceItem;
        private int _iPriceValueCode;
        private String _sPriceValueDesc;


        /// <summary>
        /// Builds the fixed PriceValues choices and reads the stored order once, so order changes
        /// stored later are not seen by this instance.
        /// </summary>
        public PriceSettings(IDatabase database, ISubjectGroup subjgrp, IJATOSettingsProvider provider)
        {
            _settings = provider;

            _subjGrp = subjgrp;
            _database = database;

            
            _itemSelections = new BindingList<PriceSchemaInfo>();
            
            _priceValueList = new List<PriceValues>();


            // Three fixed choices whose descriptions come from the language resources at
            // construction; their codes are the same ones the fallback switch in
            // GetItemSelectionList maps to.
            PriceValues pvRetailPriceValue = new PriceValues();
            pvRetailPriceValue.PriceValueCode = 902;
            pvRetailPriceValue.PriceValueDesc = LanguageManager.GetLanguageString("KeyRetailValue");

            PriceValues pvBasePriceValue = new PriceValues();
            pvBasePriceValue.PriceValueCode = 903;
            pvBasePriceValue.PriceValueDesc = LanguageManager.GetLanguageString("KeyBaseValue");

            PriceValues pvWholesalePriceValue = new PriceValues();
            pvWholesalePriceValue.PriceValueCode = 904;
            pvWholesalePriceValue.PriceValueDesc = LanguageManager.GetLanguageString("KeyWholesaleValue");

            _priceValueList.Add(pvRetailPriceValue);
            _priceValueList.Add(pvBasePriceValue);
            _priceValueList.Add(pvWholesalePriceValue);
            // Without a database _dbName becomes a single space, so Substring(0, 1) here and in
            // the other methods gets one character and the section is named " Price Types".
            if (_database != null)
            {
                _dbName = _database.Code;
            }
            else
            {
                _dbName = " ";
            }
            _priceTypeOrder = GetPriceTypeOrder(_dbName.Substring(0, 1));


            

        }
        /// <summary>
        /// Requires a database passed to the constructor, since _database is read without a null
        /// check.
        /// </summary>
        public DatabaseType GetDataBaseType
        {
	        get 
	        { 
		        return _database.Type; 
	        }
        }
        
        /// <summary>
        /// Plain storage with no change notification; the comparison only skips reassigning the
        /// same reference.
        /// </summary>
        public PriceSchemaInfo SelectedPriceInfo
        {
            get { return _selectedPriceInfo; }
            set
            {
                if (value != _selectedPriceInfo)
                {
                    _selectedPriceInfo = value;
                }
            }
        }


        /// <summary>
        /// Moves the entry one place earlier and renumbers every SortOrder to its new index, e.g.
        /// [A,B,C] moving C gives [A,C,B] with orders 0,1,2. An entry at index 0, or one not in the
        /// list, is left alone.
        /// </summary>
        public void MoveUpCommandData(PriceSchemaInfo schmInfo)
        {
            if (schmInfo != null)
            {
                int iIndex = _itemSelections.IndexOf(schmInfo);
                if (iIndex > 0)
                {
                    // Removing first keeps the entry in the list once; index iIndex - 1 stays
                    // valid because it lies before the removed slot.
                    _itemSelections.Remove(schmInfo);
                    _itemSelections.Insert(--iIndex, schmInfo);
                    SelectedPriceInfo = schmInfo;
                    int iCount = 0;
                    foreach (PriceSchemaInfo psi in _itemSelections)
                    {
                        psi.SortOrder = iCount;
                        iCount++;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Mirror of MoveUpCommandData one place later; the last entry is left in place.
        /// </summary>
        public void MoveDownCommandData(PriceSchemaInfo schmInfo)
        {
            if (schmInfo != null)
            {
                int iIndex = _itemSelections.IndexOf(schmInfo);
                if (iIndex < (_itemSelections.Count() - 1))
                {
                    _itemSelections.Remove(schmInfo);
                    _itemSelections.Insert(++iIndex, schmInfo);
                    SelectedPriceInfo = schmInfo;
                    int iCount = 0;
                    foreach(PriceSchemaInfo psi in _itemSelections)
                    {
                        psi.SortOrder = iCount;
                        iCount++;
                    }
                }
            }
        }


        /// <summary>
        /// ToArray returns a new array, so callers cannot change the list itself, though the
        /// PriceValues objects in it are the same instances.
        /// </summary>
        public PriceValues[] PriceValueList
        {
            get
            {
                return _priceValueList.ToArray();
            }
        }

        /// <summary>
        /// Setting a non-null item copies its code and description into PriceValueCode and
        /// PriceValueDesc; setting null clears only the selected item and keeps the last code and
        /// description.
        /// </summary>
        public PriceValues SelectPriceValueItem
        {
            get 
            { 
                return _SelectPriceItem; 
            }
            set
            {
                if(value != null)
                {
                    PriceValueCode = value.PriceValueCode;
                    PriceValueDesc = value.PriceValueDesc;
                }
                _SelectPriceItem = value;
            }
        }

        public int PriceValueCode
        {
            get { return _iPriceValueCode; }
            set { _iPriceValueCode = value; }
        }

        public String PriceValueDesc
        {
            get { return _sPriceValueDesc; }
            set { _sPriceValueDesc = value; }
        }

        /// <summary>
        /// Adds entries only when the group has a subject coded "Version"; it then scans every
        /// subject's items, makes one entry per distinct SchemaId with the first seen kept, sorts
        /// them by SortOrder and appends those not already held. Each call returns the same
        /// BindingList instance.
        /// </summary>
        public BindingList<PriceSchemaInfo> GetItemSelectionList()
        {
            List<PriceSchemaInfo> lstPriceschema = new List<PriceSchemaInfo>();
            if (_subjGrp != null)
            {
                // ElementAtOrDefault(0) yields null when the group has no subjects, so they are skipped.
                if (_subjGrp.Subjects.ElementAtOrDefault(0) != null)
                {
                    var formInfo = _subjGrp.Subjects.FirstOrDefault(x => x.Code == "Version");
                    if (formInfo != null)
                    {
                        foreach (ISubject subj in _subjGrp.Subjects)
                        {
                            var lst = subj.Items;
                            if(lst != null)
                            {  
                                // SchemaType is compared as an integer, and only items from 129 up
                                // become price entries.
                                var lstprice = lst.Where (item => (int)item.SchemaType >= 129);
                                foreach(IItem i in lstprice)
                                {
                                    PriceSchemaInfo psi = new PriceSchemaInfo();
                                    psi.AttributeName = i.Description;
                                    psi.SchemaId = i.Id;

                                    // A stored option price type for this schema id takes
                                    // precedence; 0 means nothing usable was stored or the lookup
                                    // failed, and the switch below then supplies a value.
                                    psi.OptionPriceSchemaID = GetOptionPriceType(_dbName.Substring(0, 1),psi.SchemaId);
                                    if (psi.OptionPriceSchemaID == 0)
                                    {
                                        // Worked cases: 906 and 907 map to 902, 903 and 904 map to
                                        // themselves, and any other id also gets 902.
                                        switch (psi.SchemaId)
                                        {
                                            case 902:
                                            case 906:
                                            case 907:
                                                psi.OptionPriceSchemaID = 902;
                                                break;
                                            case 903:
                                                psi.OptionPriceSchemaID = 903;
                                                break;
                                            case 904:
                                                psi.OptionPriceSchemaID = 904;
                                                break;
                                            default:
                                                psi.OptionPriceSchemaID = 902;
                                                break;
                                        }
                                    }
                                    psi.DataType = Convert.ToInt32(i.SchemaType);
                                    // SortOrder is the id's position in the order string, e.g.
                                    // with "907,906,902,903,904" schema 902 gets 2; an id not
                                    // listed keeps whatever SortOrder a new PriceSchemaInfo starts
                                    // with.
                                    if (_priceTypeOrder.Length > 0)
                                    {
                                        string[] itemOrder  = _priceTypeOrder.Split(',');
                                        int iOrder = 0;
                                        foreach (string ord in itemOrder)
                                        {
                                            if(psi.SchemaId.ToString() == ord)
                                            {
                                                psi.SortOrder = iOrder;
                                                break;
                                            }
                                            iOrder++;
                                        }

                                    }
                                    // Items repeated in several subjects yield a single entry,
                                    // matched by SchemaId.
                                    var x = lstPriceschema.Where(d => d.SchemaId == psi.SchemaId).FirstOrDefault();
                                    if(x == null)
                                    {
                                        lstPriceschema.Add(psi);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // OrderBy is a stable sort, so entries with equal SortOrder keep their scan order.
            List<PriceSchemaInfo> lstSort = lstPriceschema.OrderBy(x => x.SortOrder).ToList();
            foreach (PriceSchemaInfo psi in lstSort)
            {
                // Entries already held are left untouched, so a repeated call does not undo the
                // user's reordering or option choices before saving.
                var x = _itemSelections.Where(d => d.SchemaId == psi.SchemaId).FirstOrDefault();
                if(x == null)
                {
                    _itemSelections.Add(psi);
                }
            }
            return _itemSelections;
        }

        public String GetFrameHeader()
        {
            return LanguageManager.GetLanguageString(@"KeyReportHeader");
        }

        /// <summary>
        /// Reads the value stored under the price type id in the "&lt;prefix&gt; Price Types" user
        /// section and parses it; an empty or non-numeric value yields 0, and any exception is
        /// logged and also yields 0.
        /// </summary>
        public int GetOptionPriceType(string sDBType,int lPriceType )
        {
            int lOptionPriceType= 0;
            try
            {
                string QueryResult = string.Empty;
                string index = string.Empty;

                QueryResult = _settings.Query<string>(EVVOTIA.V5.Shared.Settings.SourceSettings.User, sDBType + " Price Types", lPriceType.ToString(), null);
                if (QueryResult.Length > 0)
                {
                    int.TryParse(QueryResult.ToString(), out lOptionPriceType);
                }
            }
            catch (Exception ex)
            {
                _Log.Error(@"Error Gettings Option Price types",ex);
                lOptionPriceType = 0;
                return lOptionPriceType;
            }

            return lOptionPriceType;
        }

        /// <summary>
        /// Stores the option type as a string under the price type id; returns the provider's
        /// result, or false after logging an exception.
        /// </summary>
        public bool SetOptionPriceType(string sDBType, int lPriceType, int lOptionPriceType)
        {
            bool Success = false;
            try
            {
                string index = string.Empty;
                string pkey = string.Empty;

                Success = _settings.Set(EVVOTIA.V5.Shared.Settings.SourceSettings.User, sDBType + " Price Types", lPriceType.ToString(), lOptionPriceType.ToString());
            }
            catch (Exception ex)
            {
                _Log.Error(@"Error Settings Option Price types",ex);
                Success = false;
            }
            return Success;
        }

        /// <summary>
        /// Returns the section's stored "Order" value when it is non-empty, otherwise the built-in
        /// order; after a logged exception the built-in order is returned too.
        /// </summary>
        public string GetPriceTypeOrder(string sDBType)
        {
            string priceTypeOrder = @"907,906,902,903,904";
            try
            {
                string QueryResult = string.Empty;
                string index = string.Empty;

                QueryResult = _settings.Query<string>(EVVOTIA.V5.Shared.Settings.SourceSettings.User, sDBType + " Price Types", "Order", null);
                if (QueryResult.Length > 0)
                {
                    priceTypeOrder = QueryResult;
                }
            }
            catch (Exception ex)
            {
                _Log.Error(@"Error Gettings Price type Order",ex);
            }

            return priceTypeOrder;
        }

        /// <summary>
        /// Joins the ids with commas, e.g. [907, 902, 903] becomes "907,902,903". The trailing
        /// comma is cut only when something was appended, so an empty list stores an empty string,
        /// which GetPriceTypeOrder then replaces with the built-in order.
        /// </summary>
        public bool SetPriceTypeOrder(string sDBType, List<int> lstPriceType)
        {
            bool bSuccess = false;
            try
            {
                string priceTypeOrder = string.Empty;

                foreach (int psi in lstPriceType)
                {
                    priceTypeOrder +=  psi.ToString() + ",";
                }
                if (priceTypeOrder.Length > 0)
                {
                    priceTypeOrder = priceTypeOrder.Substring(0, (priceTypeOrder.Length - 1));
                }

                bSuccess = _settings.Set(EVVOTIA.V5.Shared.Settings.SourceSettings.User, sDBType + " Price Types", "Order", priceTypeOrder);
            }
            catch (Exception ex)
            {
                _Log.Error(@"Error Settings Price type Order",ex);
                bSuccess = false;
            }
            return bSuccess;
        }

        /// <summary>
        /// Writes each entry's option type, then the order taken from current list positions, which
        /// the move methods keep in step with SortOrder. The setters' boolean results are not used;
        /// false comes back only when an exception reaches this method.
        /// </summary>
        public bool SaveSettings()
        {
            List<int> priceTypeOrder;
            try
            {
                priceTypeOrder = new List<int>();
                foreach (PriceSchemaInfo psi in _itemSelections)
                {
                    SetOptionPriceType(_dbName.Substring(0, 1), psi.SchemaId, psi.OptionPriceSchemaID);
                    priceTypeOrder.Add(psi.SchemaId);
                }
            
                SetPriceTypeOrder(_dbName.Substring(0, 1), priceTypeOrder);

                return true;
            }
            catch (Exception ex)
            {
                _Log.Error("Error Saving Price Settings Data", ex);
                return false;
            }
        }

        public bool LoadSettings()
        {
            
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                _Log.Error("Error Loading Price Settings Data", ex);
                return false;
            }
        }

        /// <summary>
        /// Enabled only when a subject group was supplied; without one GetItemSelectionList adds
        /// nothing and returns an empty list.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return (_subjGrp != null);
            }
        }
    }

    /// <summary>
    /// Code and description pair used as the fixed choices built in the PriceSettings constructor;
    /// SelectPriceValueItem copies both fields when an item is chosen.
    /// </summary>
    public class PriceValues
    {
        private String _sPriceValueDesc;
        private int _iPriceValueCode;

        public String PriceValueDesc
        {
            get { return _sPriceValueDesc; }
            set { _sPriceValueDesc = value; }
        }

        public int PriceValueCode
        {
            get { return _iPriceValueCode; }
            set { _iPriceValueCode = value; }
        }
    }

}
