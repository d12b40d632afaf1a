/*
 * Builds and edits the two lists behind a default-selection screen: the columns available from the
 * subject group, and the ordered columns chosen for output. It keeps the chosen order as a
 * comma-separated header string stored in user settings. The constructor picks volumes mode or
 * specs mode from the database type, and that flag decides which header string, default and
 * settings section every later step uses. LoadSettings must fill the header before
 * GetItemSelectionList, which rebuilds the available list from the subject group and then copies
 * each header entry it can match into the output list. The add, remove and move methods change
 * both lists in place and rewrite the header each time, and SaveSettings writes it back.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Languages;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    /// <summary>
    /// The mode is fixed in the constructor; nothing else in the class changes _dbTypeVolume.
    /// </summary>
    public class DefSelectionSettings : SettingsBase, IDefSelectionSettings
    {
        protected static readonly ILog _Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Attribute id whose name in the agriculture list gets its parent item's description in
        /// front; other agriculture attributes keep their own name.
        /// </summary>
        private const Int32 driveTypeSchemaId = 86003;
        private IDatabaseManager _dbMgr = null;
        private ISubjectGroup _subjGrp = null;
        /// <summary>
        /// One parsed triplet of a header string: schema id, data type and a third field. A field
        /// that is missing or fails to parse stays 0.
        /// </summary>
        public class Header
        {
            public Int32 SchemaID;
            public Int32 DataType;
            public int Dummy;
        }
        /// <summary>
        /// Header strings hold id,type,0 repeated, e.g. "101,25,0,109,42,0". Only the one matching
        /// the mode is read or written.
        /// </summary>
        private string _specsOutputHeader;
        private string _volumesOutputHeader;
        private string _frameHeader;
        /// <summary>
        /// True for volumes databases. It stays false (specs) when the constructor gets no manager,
        /// no name or an empty name.
        /// </summary>
        private bool _dbTypeVolume = false;
        private string _dbName;
        // To detect if the Database Type includes an AGRICULTURE.
        DatabaseType _databaseType;

        /// <summary>
        /// Rebuilt on every GetItemSelectionList call from the parsed header.
        /// </summary>
        List<Header> hdrItemSelection = new List<Header>();
        List<Header> hdrOutput = new List<Header>();
        /// <summary>
        /// These two lists are handed out by reference by the Get methods, so the edit methods
        /// below change what the caller already holds.
        /// </summary>
        BindingList<SchemaInformation> lstItemSelection = new BindingList<SchemaInformation>();
        BindingList<SchemaInformation> lstOutput = new BindingList<SchemaInformation>();
        SchemaInformation _selectedOPSchemaInfo = null;
        /// <summary>
        /// Set by the add and move methods to the last item they placed in the output list.
        /// </summary>
        public SchemaInformation SelectedOPSchemaInfo
        {
            get { return _selectedOPSchemaInfo; }
            set
            {
                if (value != _selectedOPSchemaInfo)
                {
                    _selectedOPSchemaInfo = value;
                }
            }
        }
        /// <summary>
        /// The mode is worked out only when both the manager and a name are given. With either one
        /// null, the instance stays in specs mode with no frame header.
        /// </summary>
        public DefSelectionSettings(IDatabaseManager dbmgr, ISubjectGroup subjgrp, IJATOSettingsProvider provider, bool excelRunning, string DBName, DatabaseType databaseType)
            : base(provider, excelRunning)
        {
            this._dbMgr = dbmgr;
            this._subjGrp = subjgrp;
            this._dbName = DBName;
            this._databaseType = databaseType;
            if (_dbMgr != null && _dbName != null)
            {
                // An empty name loads the stored user database name and returns before the mode is
                // set, so _dbTypeVolume keeps false.
                if (string.IsNullOrEmpty(_dbName))
                {
                    _dbName = LoadUserSetting<string>("User", "Database", null, true);
                    return;
                }
                // Any type that is not a specs database is treated as volumes.
                _dbTypeVolume = !ControlPanelViewModel.AreYouASpecsDatabase(_databaseType);
                _frameHeader = _dbTypeVolume ? ("KeyVolumes") : "KeySpecification";
            }
        }
        #region IDefSelectionSettings
        /// <summary>
        /// Joins the translated section title with the translated specs or volumes key chosen in
        /// the constructor.
        /// </summary>
        public string GetFrameHeader()
        {
            return LanguageManager.GetLanguageString("KeyDefaultSelectionsHeaders2") + " - " + LanguageManager.GetLanguageString(_frameHeader);
        }
        /// <summary>
        /// Rebuilds the available list, then fills the output list from the header string of the
        /// current mode, and returns the same lstItemSelection instance each time. Split is called
        /// on that header, so LoadSettings or an earlier edit must have set it first.
        /// </summary>
        public BindingList<SchemaInformation> GetItemSelectionList()
        {
            // All three lists are cleared first so that repeated calls don't stack entries.
            hdrItemSelection.Clear();
            lstOutput.Clear();
            lstItemSelection.Clear();

            // ElementAtOrDefault(0) yields null when Subjects is empty, which is then logged like a
            // missing subject group. The first subject's items, item attributes and subject
            // attributes are added first, each skipped if its SchemaId is already listed.
            if (_subjGrp != null && _subjGrp.Subjects.ElementAtOrDefault(0) != null)
            {
                foreach (IItem item in _subjGrp.Subjects.ElementAt(0).Items)
                {
                    SchemaInformation schema = new SchemaInformation();
                    schema.AttributeName = item.Description;
                    schema.SchemaId = item.Id;
                    schema.DataType = Convert.ToInt32(item.SchemaType);
                    var found1 = lstItemSelection.Where(d => d.SchemaId == schema.SchemaId).FirstOrDefault();
                    if (found1 == null)
                        lstItemSelection.Add(schema);

                    if (item.Attributes != null)
                    {
                        foreach (IAttribute attrItem in item.Attributes)
                        {
                            SchemaInformation attrib = new SchemaInformation();
                            // Attribute names are prefixed with the parent item's description to
                            // tell them apart.
                            attrib.AttributeName = item.Description + " " + attrItem.Description;
                            attrib.SchemaId = attrItem.Id;
                            attrib.DataType = Convert.ToInt32(attrItem.SchemaType);
                            var found2 = lstItemSelection.Where(d => d.SchemaId == attrib.SchemaId).FirstOrDefault();
                            if (found2 == null) lstItemSelection.Add(attrib);
                        }
                    }
                }

                foreach (IAttribute Attrib in _subjGrp.Subjects.ElementAt(0).Attributes)
                {
                    SchemaInformation schemaInfo = new SchemaInformation();

                    schemaInfo.AttributeName = Attrib.Description;
                    schemaInfo.SchemaId = Attrib.Id;
                    schemaInfo.DataType = Convert.ToInt32(Attrib.SchemaType);
                    var found = lstItemSelection.Where(d => d.SchemaId == schemaInfo.SchemaId).FirstOrDefault();
                    if (found == null) lstItemSelection.Add(schemaInfo);
                }

                // Second pass over every subject. Unlike the first pass, nothing here checks for
                // an existing SchemaId, so an id already added above can be listed twice.
                foreach (ISubject subject in _subjGrp.Subjects)
                {
                    if (subject.Code != "Version") // The vehicle version is excluded.
                    {
                        // Agriculture databases use FilterForAgriculture. Every other type,
                        // volumes included, takes the else branch with FilterForSpecifications.
                        if (_databaseType == DatabaseType.AGRICULTURE_REG) // For Agriculture Selections.
                        {
                            // Specs
                            IItem agriculture = (IItem)ControlPanelViewModel.FilterForAgriculture(subject.Items).FirstOrDefault();
                            // When no item passes the filter, the filtered attributes of every
                            // item are added. When one does, only that first matching item is
                            // added below.
                            if (agriculture == null)
                            {
                                // Process the Main items.
                                foreach (IItem item in subject.Items)
                                {
                                    foreach (IAttribute subItem in ControlPanelViewModel.FilterForAgriculture(item.Attributes).ToList())
                                    {
                                        if (subItem != null)
                                        {
                                            SchemaInformation schemaInfo = new SchemaInformation();
                                            // Only the driveTypeSchemaId attribute gets the parent
                                            // item's description in front of its name.
                                            if (subItem.Id == driveTypeSchemaId)
                                            {
                                                schemaInfo.AttributeName = item.Description + " " + subItem.Description;
                                            }
                                            else
                                            {
                                                schemaInfo.AttributeName = subItem.Description;
                                            }

                                            schemaInfo.SchemaId = subItem.Id;
                                            schemaInfo.DataType = Convert.ToInt32(subItem.SchemaType);
                                            lstItemSelection.Add(schemaInfo);
                                        }
                                    }
                                }
                            }

                            if (agriculture != null)
                            {
                                // Process the Main items.
                                SchemaInformation schemaInfo = new SchemaInformation();
                                schemaInfo.AttributeName = agriculture.Description;
                                schemaInfo.SchemaId = agriculture.Id;
                                schemaInfo.DataType = Convert.ToInt32(agriculture.SchemaType);
                                lstItemSelection.Add(schemaInfo);
                            }
                            else
                            {
                                // Process the Main items.
                                foreach (IAttribute subItem in ControlPanelViewModel.FilterForAgriculture(subject.Attributes).ToList())
                                {
                                    if (subItem != null)
                                    {
                                        SchemaInformation schemaInfo = new SchemaInformation();
                                        schemaInfo.AttributeName = subItem.Description;
                                        schemaInfo.SchemaId = subItem.Id;
                                        schemaInfo.DataType = Convert.ToInt32(subItem.SchemaType);
                                        lstItemSelection.Add(schemaInfo);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Volume
                            IItem specsFilter = (IItem)ControlPanelViewModel.FilterForSpecifications(subject.Items).FirstOrDefault();
                            // Same shape as the agriculture branch, but every attribute name gets
                            // the parent item prefix, and subject attributes are never added here.
                            if (specsFilter == null)
                            {
                                // Process the Main items.
                                foreach (IItem item in subject.Items)
                                {
                                    foreach (IAttribute subItem in ControlPanelViewModel.FilterForSpecifications(item.Attributes).ToList())
                                    {
                                        if (subItem != null)
                                        {
                                            SchemaInformation schemaInfo = new SchemaInformation();
                                            schemaInfo.AttributeName = item.Description + " " + subItem.Description;
                                            schemaInfo.SchemaId = subItem.Id;
                                            schemaInfo.DataType = Convert.ToInt32(subItem.SchemaType);
                                            lstItemSelection.Add(schemaInfo);
                                        }
                                    }
                                }
                            }

                            if (specsFilter != null)
                            {
                                // Process the Main items.
                                SchemaInformation schemaInfo = new SchemaInformation();
                                schemaInfo.AttributeName = specsFilter.Description;
                                schemaInfo.SchemaId = specsFilter.Id;
                                schemaInfo.DataType = Convert.ToInt32(specsFilter.SchemaType);
                                lstItemSelection.Add(schemaInfo);
                            }
                        }
                    }
                }

                // Reads the header in steps of three. "101,25,0,109,42,0" gives Header(101,25,0)
                // and Header(109,42,0); a short tail such as "7,3" gives Header(7,3,0). Each id
                // found in the available list gets a copy in the output list, in header order; ids
                // not found are left out of the output.
                if (_dbTypeVolume) //For Volumes
                {
                    string[] header = _volumesOutputHeader.Split(',');
                    hdrItemSelection.Clear();
                    lstOutput.Clear();
                    for (int i = 0; i < header.Count(); i += 3)
                    {
                        Header hdr = new Header();
                        Int32.TryParse(header[i], out hdr.SchemaID);
                        if (i + 1 < header.Count())
                            Int32.TryParse(header[i + 1], out hdr.DataType);
                        if (i + 2 < header.Count())
                            Int32.TryParse(header[i + 2], out hdr.Dummy);
                        hdrItemSelection.Add(hdr);
                        // In volumes mode a matched entry stays in the available list as well as
                        // being copied to output.
                        SchemaInformation info = lstItemSelection.Where(si => si.SchemaId == hdr.SchemaID).FirstOrDefault();
                        if (info != null)
                        {
                            SchemaInformation Outitem = new SchemaInformation();
                            Outitem.AttributeName = info.AttributeName;
                            Outitem.SchemaId = info.SchemaId;
                            Outitem.DataType = info.DataType;
                            lstOutput.Add(Outitem);
                        }
                    }
                }
                else //For Specs
                {
                    // Specs mode parses the same way, but it also takes every entry with the
                    // matched id out of the available list, so a column sits in only one of the
                    // two lists.
                    string[] header = _specsOutputHeader.Split(',');

                    hdrItemSelection.Clear();
                    lstOutput.Clear();
                    for (int i = 0; i < header.Count(); i += 3)
                    {
                        Header hdr = new Header();
                        Int32.TryParse(header[i], out hdr.SchemaID);
                        if (i + 1 < header.Count())
                            Int32.TryParse(header[i + 1], out hdr.DataType);
                        if (i + 2 < header.Count())
                            Int32.TryParse(header[i + 2], out hdr.Dummy);
                        hdrItemSelection.Add(hdr);
                        SchemaInformation info = lstItemSelection.Where(si => si.SchemaId == hdr.SchemaID).FirstOrDefault();
                        if (info != null)
                        {
                            SchemaInformation Outitem = new SchemaInformation();
                            Outitem.AttributeName = info.AttributeName;
                            Outitem.SchemaId = info.SchemaId;
                            Outitem.DataType = info.DataType;
                            lstOutput.Add(Outitem);
                            List<SchemaInformation> itemsToremove = lstItemSelection.Where(j => j.SchemaId == Outitem.SchemaId).ToList();
                            // All is used here to run Remove on each match. It stops at the first
                            // Remove that returns false.
                            itemsToremove.All(k => lstItemSelection.Remove(k));
                        }

                    }
                }
            }
            else
                _Log.Error("Subject Group Object Not found while loading the Default Selection Settings");
            // With a missing group or an empty Subjects, the list comes back empty because it was
            // cleared above.
            return lstItemSelection;
        }

        /// <summary>
        /// Returns the list filled by GetItemSelectionList; it is empty until that method has run.
        /// </summary>
        public BindingList<SchemaInformation> GetOutputSelectionList()
        {
            return lstOutput;
        }

        public List<string> SelectedItemsList
        {
            get;
            set;
        }

        /// <summary>
        /// Moves the given items from the available list to output. An index of -1 appends; any
        /// other index inserts there and then advances, so items A,B given index 2 land at
        /// positions 2 and 3 in their given order. The last item becomes SelectedOPSchemaInfo, and
        /// the header is rewritten.
        /// </summary>
        public void AddSpecificationsDataToOutput(IEnumerable<SchemaInformation> specs, int index)
        {
            foreach (SchemaInformation schmInfo in specs)
            {
                //Remove the item from itemselection
                lstItemSelection.Remove(schmInfo);
                if (index == -1)
                {
                    lstOutput.Add(schmInfo);
                }
                else
                {
                    lstOutput.Insert(index++, schmInfo);
                }
                SelectedOPSchemaInfo = schmInfo;
            }
            GenerateINIString();
        }

        /// <summary>
        /// Puts items back at the end of the available list, not where they were first listed, and
        /// drops them from output.
        /// </summary>
        public void RemoveSpecificationsDataFromOutput(IEnumerable<SchemaInformation> specs)
        {
            foreach (SchemaInformation schmInfo in specs)
            {
                lstItemSelection.Add(schmInfo);
                lstOutput.Remove(schmInfo);
            }
            GenerateINIString();
        }

        /// <summary>
        /// Each move method shifts the item only within lstOutput, and the header is rewritten even
        /// when nothing moved.
        /// </summary>
        public void MoveUpCommandData(SchemaInformation schmInfo)
        {
            if (schmInfo != null)
            {
                int indexSchma = lstOutput.IndexOf(schmInfo);
                // IndexOf gives -1 for an item not in the list, so both 0 and -1 skip the move.
                if (indexSchma > 0)
                {
                    lstOutput.Remove(schmInfo);
                    lstOutput.Insert(--indexSchma, schmInfo);
                    SelectedOPSchemaInfo = schmInfo;
                }
            }
            GenerateINIString();
        }

        public void MoveDownCommandData(SchemaInformation schmInfo)
        {
            if (schmInfo != null)
            {
                int indexSchma = lstOutput.IndexOf(schmInfo);
                // With 4 items, index 3 is last and stays put; index 1 is removed and reinserted
                // at 2.
                if (indexSchma < lstOutput.Count() - 1)
                {
                    lstOutput.Remove(schmInfo);
                    lstOutput.Insert(++indexSchma, schmInfo);
                    SelectedOPSchemaInfo = schmInfo;
                }
            }
            GenerateINIString();
        }

        /// <summary>
        /// Removes the item and reinserts it at 0. With 4 items, index 3 becomes 0 and the old 0..2
        /// shift to 1..3.
        /// </summary>
        public void MoveTopCommandData(SchemaInformation schmInfo)
        {
            if (schmInfo != null)
            {
                int indexSchma = lstOutput.IndexOf(schmInfo);
                if (indexSchma > 0)
                {
                    lstOutput.Remove(schmInfo);
                    lstOutput.Insert(0, schmInfo);
                    SelectedOPSchemaInfo = schmInfo;
                }
            }
            GenerateINIString();
        }

        /// <summary>
        /// Removing the item first and then calling Add puts it at the end.
        /// </summary>
        public void MoveBottomCommandData(SchemaInformation schmInfo)
        {
            if (schmInfo != null)
            {
                int indexSchma = lstOutput.IndexOf(schmInfo);
                if (indexSchma < lstOutput.Count() - 1)
                {
                    lstOutput.Remove(schmInfo);
                    lstOutput.Add(schmInfo);
                    SelectedOPSchemaInfo = schmInfo;
                }
            }
            GenerateINIString();
        }

        /// <summary>
        /// Rewrites the header of the current mode from lstOutput as id,type,0 per entry and drops
        /// the trailing comma, so (101,25),(109,42) becomes "101,25,0,109,42,0". The third field is
        /// always written as 0, whatever Dummy was parsed. An empty output list leaves the old
        /// header untouched, so removing every column does not clear it.
        /// </summary>
        private void GenerateINIString()
        {
            if (lstOutput.Count > 0)
            {
                if (_dbTypeVolume)
                {
                    _volumesOutputHeader = string.Empty;
                    foreach (SchemaInformation info in lstOutput)
                    {
                        _volumesOutputHeader += info.SchemaId + "," + info.DataType + ",0,";
                    }
                    if (_volumesOutputHeader.Length > 0)
                    {
                        //Remove the last char
                        _volumesOutputHeader = _volumesOutputHeader.Substring(0, _volumesOutputHeader.Length - 1);
                    }
                }
                else
                {
                    _specsOutputHeader = string.Empty;
                    foreach (SchemaInformation info in lstOutput)
                    {
                        _specsOutputHeader += info.SchemaId + "," + info.DataType + ",0,";
                    }
                    if (_specsOutputHeader.Length > 0)
                    {
                        //Remove the last char
                        _specsOutputHeader = _specsOutputHeader.Substring(0, _specsOutputHeader.Length - 1);
                    }
                }
            }
        }

        public List<string> SelectedOutputList
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Save Setting
        /// </summary>
        /// <returns></returns>
        public bool SaveSettings()
        {
            // The header is regenerated first and then saved only if non-empty, under the section
            // for the current mode. Any exception is logged and reported as false.
            try
            {
                GenerateINIString();
                if (_dbTypeVolume)
                {
                    if (_volumesOutputHeader != null && _volumesOutputHeader.Length > 0)
                        SaveUserSetting<string>("Volumes Vehicle Headers", "LongHeader", _volumesOutputHeader);
                }
                else
                {
                    if (_specsOutputHeader != null && _specsOutputHeader.Length > 0)
                        SaveUserSetting<string>("Specification Vehicle Headers", "LongHeader", _specsOutputHeader);
                }
                return true;
            }
            catch (Exception ex)
            {
                _Log.Error("Error Saving Header Settings Data", ex);
                return false;
            }
        }

        /// <summary>
        /// Load Setting
        /// </summary>
        /// <returns></returns>
        public bool LoadSettings()
        {
            // Reads from settings only while the header of the mode is null or empty, so a header
            // changed in memory by the edit methods is not overwritten by a later call. The
            // literal is used when no setting is stored.
            try
            {
                if (_dbTypeVolume)
                {
                    if (_volumesOutputHeader == null || _volumesOutputHeader.Length == 0)
                        _volumesOutputHeader = LoadUserSetting<string>("Volumes Vehicle Headers", "LongHeader", "500004,42,0,500006,24,0,500007,30,0,500008,40,0,500009,38,0,500010,24,0,500011,24,0,500012,23,0", false);
                }
                else
                {
                    if (_specsOutputHeader == null || _specsOutputHeader.Length == 0)
                        _specsOutputHeader = LoadUserSetting<string>("Specification Vehicle Headers", "LongHeader", "101,25,0,109,42,0,111,24,0,112,30,0,302,40,0,602,24,0,603,24,0,7403,23,0,15303,23,0,15304,23,0,8702,24,0,902,129,0", false);
                }
                return true;
            }
            catch (Exception ex)
            {
                _Log.Error("Error Loading Default Selections Settings Data", ex);
                return false;
            }
        }

        /// <summary>
        /// True when a subject group was supplied, which is also what GetItemSelectionList needs to
        /// fill the list.
        /// </summary>
        public bool isEnabled { get { return _subjGrp != null; } }
    }
}
