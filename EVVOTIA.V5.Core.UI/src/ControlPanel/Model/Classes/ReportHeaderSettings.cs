using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Core.UI.ControlPanel.ViewModel;
using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.V5Monitor.Shared;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    #region ReportHeaderSettings
    /// <summary>
    /// ReportHeaderSettings class.
    /// </summary>
    /// <eNum name="ReportHeaderSettings" value="EVVOTIA.V5.V5CP.Model.Classes->ReportHeaderSettings" />
    public class ReportHeaderSettings : SettingsBase, IReportHeaderSettings
    {
        #region Private Constants
        private const int driveTypeSchemaId = 86003; // attribute description only requred for drive type attribute
        #endregion

        #region Private Fields
        private ISubjectGroup _subjGrp;
        private string _dbName;
        private string _specsINIItems;
        private DatabaseType _databaseType;
        protected static readonly ILog _Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Outstreamer INI String structure
        /// <summary>
        /// One triple of the Outstreamer string, "SchemaID,DataType,Dummy". GenerateINIString
        /// always writes 0 as the third field.
        /// </summary>
        public class Header
        {
            public int SchemaID;
            public int DataType;
            public int Dummy;
        };
        #endregion

        #region Private List
        private List<Header> hdrItemSelection;
        private List<Header> hdrOutput;
        private BindingList<SchemaInformation> lstItemSelection;
        private BindingList<SchemaInformation> lstOutput;
        #endregion

        #region Public Properties
        private SchemaInformation _selectedOPSchemaInfo;
        /// <summary>
        /// The setter raises no change notification. The value is the last entry added or moved in
        /// the output list.
        /// </summary>
        public SchemaInformation SelectedOPSchemaInfo
        {
            get
            {
                return _selectedOPSchemaInfo;
            }
            set
            {
                if (value != _selectedOPSchemaInfo)
                {
                    _selectedOPSchemaInfo = value;
                }
            }
        }

        #region Outstreamer (output ini string)
        public List<string> SelectedItemsList
        {
            get; set;
        }

        /// <summary>
        /// Generates INI configuration string that is sent
        /// to the Outstreamer.
        /// </summary>
        private void GenerateINIString()
        {
            if (this.lstOutput.Count > default(Int32))
            {
                this._specsINIItems = String.Empty;
                foreach (SchemaInformation item in this.lstOutput)
                {
                    this._specsINIItems += item.SchemaId + "," + item.DataType + ",0,";
                }

                // remove last comma from the database headers string 
                if (this._specsINIItems.Length > 0)
                {
                    // Removes the comma left after the final ",0,".
                    this._specsINIItems = this._specsINIItems.Substring(0, this._specsINIItems.Length - 1);
                }
            }
        }

        public List<string> SelectedOutputList
        {
            get;
            set;
        }
        #endregion
        #endregion

        #region Public Constructor

        #region ReportHeaderSettings   
        /// <summary>
        /// ReportHeaderSettings constructor.
        /// </summary>
        /// <param name="subjgrp">The subject group.</param>
        /// <param name="DBName">Database Name.</param>
        /// <eNum name="ReportHeaderSettings.ReportHeaderSettings" value="EVVOTIA.V5.V5CP.Model.Classes->ReportHeaderSettings.ReportHeaderSettings(ISubjectGroup)" />
        public ReportHeaderSettings(ISubjectGroup subjgrp, IJATOSettingsProvider provider, bool excelRunning, string DBName, DatabaseType databaseType) : base(provider, excelRunning)
        {
            this._subjGrp = subjgrp;
            this._dbName = DBName;
            this._databaseType = databaseType;
            this.hdrItemSelection = new List<Header>();
            this.hdrOutput = new List<Header>();
            this.lstItemSelection = new BindingList<SchemaInformation>();
            this.lstOutput = new BindingList<SchemaInformation>();
        }
        #endregion
        #endregion

        #region Public Interface Methods

        #region GetFrameHeader
        /// <summary>
        /// Get frame header.
        /// </summary>
        /// <returns>Frame header string.</returns>
        /// <eNum name="ReportHeaderSettings.GetFrameHeader" value="EVVOTIA.V5.V5CP.Model.Classes->ReportHeaderSettings.GetFrameHeader()" />
        public string GetFrameHeader()
        {
            return LanguageManager.GetLanguageString("KeyReportHeader");
        }
        #endregion

        #region GetItemSelectionList
        /// <summary>
        /// Get item selection list.
        /// </summary>
        /// <returns>Binding List of Schema Information.</returns>
        /// <eNum name="ReportHeaderSettings.GetItemSelectionList" value="EVVOTIA.V5.V5CP.Model.Classes->ReportHeaderSettings.GetItemSelectionList()" />
        public BindingList<SchemaInformation> GetItemSelectionList()
        {
            // Needs _specsINIItems to be set first, by LoadSettings or by an earlier edit. Split
            // on null would throw.
            string[] strItemSelectionSP = _specsINIItems.Split(',');
            // All three lists are cleared before the subject group is checked, so a missing group
            // leaves them empty.
            this.hdrItemSelection.Clear();
            this.lstOutput.Clear();
            this.lstItemSelection.Clear();

            // ElementAtOrDefault guards an empty Subjects collection before ElementAt(0) is used.
            if (this._subjGrp != null && this._subjGrp.Subjects.ElementAtOrDefault(0) != null)
            {
                if (this._subjGrp != null && this._subjGrp.Subjects.ElementAt(0) != null)
                {
                    //element
                    foreach (IItem item in this._subjGrp.Subjects.ElementAt(0).Items)
                    {
                        SchemaInformation lstItem = new SchemaInformation();
                        lstItem.AttributeName = item.Description;
                        lstItem.SchemaId = item.Id;
                        lstItem.DataType = Convert.ToInt32(item.SchemaType);
                        var itemexists = this.lstItemSelection.Where(d => d.SchemaId == lstItem.SchemaId).FirstOrDefault();
                        if (itemexists == null)
                        {
                            this.lstItemSelection.Add(lstItem);
                        }
                        if (item.Attributes != null)
                        {
                            foreach (IAttribute attribute in item.Attributes)
                            {
                                SchemaInformation lstAttrib = new SchemaInformation();
                                lstAttrib.AttributeName = item.Description + " " + attribute.Description;
                                lstAttrib.SchemaId = attribute.Id;
                                lstAttrib.DataType = Convert.ToInt32(attribute.SchemaType);
                                itemexists = this.lstItemSelection.Where(d => d.SchemaId == lstAttrib.SchemaId).FirstOrDefault();
                                if (itemexists == null)
                                {
                                    this.lstItemSelection.Add(lstAttrib);
                                }
                            }
                        }
                    }

                    //attribute
                    foreach (IAttribute attribute in this._subjGrp.Subjects.ElementAt(0).Attributes)
                    {
                        SchemaInformation lstAttrib = new SchemaInformation();
                        lstAttrib.AttributeName = attribute.Description;
                        lstAttrib.SchemaId = attribute.Id;
                        lstAttrib.DataType = Convert.ToInt32(attribute.SchemaType);
                        var itemexists = this.lstItemSelection.Where(d => d.SchemaId == lstAttrib.SchemaId).FirstOrDefault();
                        if (itemexists == null)
                        {
                            this.lstItemSelection.Add(lstAttrib);
                        }
                    }

                    //Tree Selction. No support is there for attribute to check multiple subject attribute.........
                    //SprintFeature35: For Agri, we have to check if header items are present in treeselection items
                    foreach (var subject in this._subjGrp.Subjects)
                    {
                        if (subject.Id != this._subjGrp.Subjects.ElementAt(0).Id)
                        {
                            if (this._databaseType == DatabaseType.V5_AGRI)
                            {
                                // Agri databases: if no filtered item exists, the filtered
                                // attributes of every item are added and then the subject's own
                                // filtered attributes. Otherwise only the first filtered item is
                                // added.
                                var item = (IItem)ControlPanelViewModel.FilterForAgriculture(subject.Items).FirstOrDefault();
                                if (item == null)
                                {
                                    foreach (var itempop in subject.Items)
                                    {
                                        foreach (var attrpop in ControlPanelViewModel.FilterForAgriculture(itempop.Attributes.ToList()))
                                        {
                                            if (attrpop != null)
                                            {
                                                SchemaInformation attrInformation = new SchemaInformation();
                                                if (attrpop.Id == driveTypeSchemaId)
                                                {
                                                    attrInformation.AttributeName = itempop.Description + " " + (attrpop.Description); // if attribute is driveTypeSchemaId, then need to prefix Description for drive type and (-) and separating charaters
                                                }
                                                else
                                                {
                                                    attrInformation.AttributeName = (attrpop.Description); // if attribute is anyother than driveTypeSchemaId,then need to prefix the description without (-) and separating charaters
                                                }
                                                attrInformation.SchemaId = attrpop.Id;
                                                attrInformation.DataType = Convert.ToInt32(attrpop.SchemaType);
                                                lstItemSelection.Add(attrInformation);
                                            }
                                        }
                                    }
                                }

                                if (item != null)
                                {
                                    SchemaInformation itemInformation = new SchemaInformation();
                                    itemInformation.AttributeName = item.Description;
                                    itemInformation.SchemaId = item.Id;
                                    itemInformation.DataType = Convert.ToInt32(item.SchemaType);
                                    lstItemSelection.Add(itemInformation);
                                }
                                else
                                {
                                    foreach (var tabattr in ControlPanelViewModel.FilterForAgriculture(subject.Attributes.ToList()))
                                    {
                                        if (tabattr != null)
                                        {
                                            SchemaInformation itemInformation = new SchemaInformation();
                                            itemInformation.AttributeName = tabattr.Description;
                                            itemInformation.SchemaId = tabattr.Id;
                                            itemInformation.DataType = Convert.ToInt32(tabattr.SchemaType);
                                            lstItemSelection.Add(itemInformation);
                                        }
                                    }
                                }
                            }
                            else
                            {
                            // Other databases: if no filtered item exists, each item's filtered
                            // attributes are added with the item description as prefix, and
                            // subject attributes are not added.
                            var item = (IItem)ControlPanelViewModel.FilterForSpecifications(subject.Items).FirstOrDefault();
                            if (item == null)
                            {
                                foreach (var itempop in subject.Items)
                                {
                                    foreach (var attrpop in ControlPanelViewModel.FilterForSpecifications(itempop.Attributes.ToList()))
                                    {
                                        if (attrpop != null)
                                        {
                                            SchemaInformation attrInformation = new SchemaInformation();
                                            attrInformation.AttributeName = itempop.Description + " " + (attrpop.Description);
                                            attrInformation.SchemaId = attrpop.Id;
                                            attrInformation.DataType = Convert.ToInt32(attrpop.SchemaType);
                                            lstItemSelection.Add(attrInformation);
                                        }
                                    }
                                }
                            }
                            if (item != null)
                            {
                                SchemaInformation itemInformation = new SchemaInformation();
                                itemInformation.AttributeName = item.Description;
                                itemInformation.SchemaId = item.Id;
                                itemInformation.DataType = Convert.ToInt32(item.SchemaType);
                                lstItemSelection.Add(itemInformation);
                            }
                        }
                    }
                }
                }

                // Reads the stored string three fields at a time. A trailing part without DataType
                // or Dummy leaves those at 0, and text that does not parse also gives 0.
                for (int i = 0; i < strItemSelectionSP.Count(); i += 3)
                {
                    Header hdr = new Header();
                    int.TryParse(strItemSelectionSP[i], out hdr.SchemaID);
                    if ((i + 1 < strItemSelectionSP.Count()))
                    {
                        int.TryParse(strItemSelectionSP[i + 1], out hdr.DataType);
                    }
                    if ((i + 2 < strItemSelectionSP.Count()))
                    {
                        int.TryParse(strItemSelectionSP[i + 2], out hdr.Dummy);
                    }
                    // hdrItemSelection keeps every triple read, including ids that match no
                    // available entry.
                    this.hdrItemSelection.Add(hdr);

                    // Only ids found in the selection list reach the output, in the stored order.
                    // A repeated id is added once, because its first match is then removed.
                    SchemaInformation item = this.lstItemSelection.Where(si => si.SchemaId == hdr.SchemaID).FirstOrDefault();
                    if (item != null)
                    {
                        SchemaInformation Outitem = new SchemaInformation();
                        Outitem.AttributeName = item.AttributeName;
                        Outitem.SchemaId = item.SchemaId;
                        Outitem.DataType = item.DataType;
                        this.lstOutput.Add(Outitem);
                        var removeitem = this.lstItemSelection.Where(j => j.SchemaId == Outitem.SchemaId).ToList();
                        // All is used to remove every match. It would stop at the first Remove
                        // that returns false, but each match comes from the list itself.
                        removeitem.All(k => this.lstItemSelection.Remove(k));
                    }
                }
            }
            else
            {
                // With no subject group both lists are returned empty.
                _Log.Error("Subject Group Object Not found while loading the Report Header Settings");
            }
            return this.lstItemSelection;
        }
        #endregion

        #region GetOutputSelectionList
        /// <summary>
        /// Get output selection list.
        /// </summary>
        /// <returns>Binding List of Schema Information.</returns>
        /// <eNum name="ReportHeaderSettings.GetOutputSelectionList" value="EVVOTIA.V5.V5CP.Model.Classes->ReportHeaderSettings.GetOutputSelectionList()" />
        public BindingList<SchemaInformation> GetOutputSelectionList()
        {
            return this.lstOutput;
        }
        #endregion

        #region AddSpecificationsDataToOutput
        /// <summary>
        /// Add Selected Specifications Data To Output.
        /// </summary>
        /// <param name="specs">The Specification Selected.</param>
        /// <eNum name="ReportHeaderSettings.AddSpecificationsDataToOutput" value="EVVOTIA.V5.V5CP.Model.Classes->ReportHeaderSettings.AddSpecificationsDataToOutput(List<SchemaInformation>)" />
        public void AddSpecificationsDataToOutput(IEnumerable<SchemaInformation> specs, int index)
        {
            foreach (SchemaInformation lst in specs)
            {
                this.lstItemSelection.Remove(lst);

                if (index == -1)
                {
                    this.lstOutput.Add(lst);
                }
                else
                {
                    this.lstOutput.Insert(index++, lst);
                }

                // After the loop the selection is the last entry moved.
                this.SelectedOPSchemaInfo = lst;
            }
            this.GenerateINIString();
        }
        #endregion

        #region RemoveSpecificationsDataFromOutput
        /// <summary>
        /// Remove Selected Specifications Data From Output.
        /// </summary>
        /// <param name="specs">The Specification Selected.</param>
        /// <eNum name="ReportHeaderSettings.RemoveSpecificationsDataFromOutput" value="EVVOTIA.V5.V5CP.Model.Classes->ReportHeaderSettings.RemoveSpecificationsDataFromOutput(List<SchemaInformation>)" />
        public void RemoveSpecificationsDataFromOutput(IEnumerable<SchemaInformation> specs)
        {
            // Entries go back to the end of the selection list, not to their earlier position.
            foreach (SchemaInformation lst in specs)
            {
                this.lstItemSelection.Add(lst);
                this.lstOutput.Remove(lst);
            }
            this.GenerateINIString();
        }
        #endregion

        #region MoveUpCommandData
        /// <summary>
        /// Move Up Command Data.
        /// </summary>
        /// <param name="SchemaInformation">The SchemaInformation</param>
        /// <eNum name="ReportHeaderSettings.MoveUpCommandData" value="EVVOTIA.V5.V5CP.Model.Classes->ReportHeaderSettings.MoveUpCommandData(SchemaInformation)" />
        public void MoveUpCommandData(SchemaInformation schmInfo)
        {
            if (schmInfo != null)
            {
                int i = lstOutput.IndexOf(schmInfo);
                // Index 0 is already first, so it is not moved.
                if (i > 0)
                {
                    lstOutput.Remove(schmInfo);
                    lstOutput.Insert(i -= 1, schmInfo);
                    this.SelectedOPSchemaInfo = schmInfo;
                }
            }
            this.GenerateINIString();
        }
        #endregion

        #region MoveDownCommandData
        /// <summary>
        /// Move Down Command Data.
        /// </summary>
        /// <param name="SchemaInformation">The SchemaInformation</param>
        /// <eNum name="ReportHeaderSettings.MoveDownCommandData" value="EVVOTIA.V5.V5CP.Model.Classes->ReportHeaderSettings.MoveDownCommandData(SchemaInformation)" />
        public void MoveDownCommandData(SchemaInformation schmInfo)
        {
            if (schmInfo != null)
            {
                int i = lstOutput.IndexOf(schmInfo);
                // The last entry stays where it is.
                if (i < lstOutput.Count() - 1)
                {
                    lstOutput.Remove(schmInfo);
                    lstOutput.Insert(i += 1, schmInfo);
                    this.SelectedOPSchemaInfo = schmInfo;
                }
            }
            this.GenerateINIString();
        }
        #endregion

        #region MoveTopCommandData
        /// <summary>
        /// Move Top Command Data.
        /// </summary>
        /// <param name="SchemaInformation">The SchemaInformation</param>
        /// <eNum name="ReportHeaderSettings.MoveTopCommandData" value="EVVOTIA.V5.V5CP.Model.Classes->ReportHeaderSettings.MoveTopCommandData(SchemaInformation)" />
        public void MoveTopCommandData(SchemaInformation schmInfo)
        {
            if (schmInfo != null)
            {
                int i = lstOutput.IndexOf(schmInfo);
                // Nothing happens when the entry is already at the top.
                if (i > 0)
                {
                    lstOutput.Remove(schmInfo);
                    lstOutput.Insert(0, schmInfo);
                    this.SelectedOPSchemaInfo = schmInfo;
                }
            }
            this.GenerateINIString();
        }
        #endregion

        #region MoveBottomCommandData
        /// <summary>
        /// Move Bottom Command Data.
        /// </summary>
        /// <param name="SchemaInformation">The SchemaInformation</param>
        /// <eNum name="ReportHeaderSettings.MoveBottomCommandData" value="EVVOTIA.V5.V5CP.Model.Classes->ReportHeaderSettings.MoveBottomCommandData(SchemaInformation)" />
        public void MoveBottomCommandData(SchemaInformation schmInfo)
        {
            if (schmInfo != null)
            {
                int i = lstOutput.IndexOf(schmInfo);
                // Nothing happens when the entry is already at the bottom.
                if (i < lstOutput.Count() - 1)
                {
                    lstOutput.Remove(schmInfo);
                    lstOutput.Add(schmInfo);
                    this.SelectedOPSchemaInfo = schmInfo;
                }
            }
            this.GenerateINIString();
        }
        #endregion

        #region SaveSettings
        /// <summary>
        /// Save.
        /// </summary>
        /// <returns>Bool.</returns>
        /// <eNum name="ReportHeaderSettings.SaveSettings" value="EVVOTIA.V5.V5CP.Model.Classes->ReportHeaderSettings.SaveSettings()" />
        public bool SaveSettings()
        {
            try
            {
                // The string is rebuilt from the output list before writing, so it matches the
                // list the user sees.
                GenerateINIString();
                // An empty string is not written, so the stored value stays as it was.
                if (_specsINIItems != null && _specsINIItems.Length > 0)
                {
                    SaveUserSetting("Specification Vehicle Headers", "INIItems", _specsINIItems);
                }
                return true;
            }
            catch (Exception exc)
            {
                _Log.Error("Error Saving Default Report Header Settings Data", exc);
                return false;
            }
        }

        #endregion

        #region LoadSettings
        /// <summary>
        /// Load.
        /// </summary>
        /// <returns>Bool.</returns>
        /// <eNum name="ReportHeaderSettings.LoadSettings" value="EVVOTIA.V5.V5CP.Model.Classes->ReportHeaderSettings.LoadSettings()" />
        public bool LoadSettings()
        {
            try
            {
                // Reads storage only while no string is held, so a string built by earlier edits
                // is not replaced. The default holds the same triples format when no user value
                // exists.
                if (_specsINIItems == null || _specsINIItems.Length == 0)
                {
                    _specsINIItems = LoadUserSetting("Specification Vehicle Headers", "INIItems", "101,25,0,109,42,0,111,24,0,112,30,0,302,40,0,602,24,0,603,24,0,7403,23,0,15303,23,0,15304,23,0,8702,24,0,902,129,0,402,38,0,7402,23,0,20602,24,0,20603,24,0,6502,24,0,27001,23,0,901,24,0,132,24,0,921,24,0,922,129,0", false);
                }
                return true;
            }
            catch (Exception exc)
            {
                _Log.Error("Error Loading Default Report Header Settings Data", exc);
                return false;
            }
        }
        #endregion
        #region IsEnabled

        /// <summary>
        /// Flag for whether item is hidden
        /// </summary>
        /// <eNum name="ReportHeaderSettings.IsEnabled" value="EVVOTIA.V5.V5CP.Model.Classes->ReportHeaderSettings.IsEnabled" />
        public bool IsEnabled
        {
            get
            {
                // The page is enabled only when a subject group was passed in.
                return (this._subjGrp != null);
            }
        }
        #endregion
        #endregion
    }
    #endregion
}
