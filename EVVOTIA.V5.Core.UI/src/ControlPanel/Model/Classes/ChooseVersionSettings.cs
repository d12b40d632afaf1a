/*
 * Builds and edits the chosen, ordered columns of a version query. A comma-separated setting of
 * (Dummy, SchemaId) pairs and a signed sort list are turned into two bound lists: the remaining
 * candidates and the ordered output. LoadSettings must run first, because GetItemSelectionList
 * splits both loaded strings without checking them. That method clears and refills both lists from
 * the subject group, and GetOutputSelectionList then returns the output list it filled. The add,
 * remove and move methods edit the same two lists in place, and each rebuilds the pair string
 * through GenerateINIString, which SaveSettings writes back as Query/VersionInfo.
 */
using EVVOTIA.V5.Shared.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Shared.Model;
using log4net;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    public class ChooseVersionSettings : SettingsBase, IChooseVersionSettings
    {
        #region Private Fields
        /// <summary>
        /// In the agriculture branch of GetItemSelectionList, an attribute with this schema id gets
        /// its item's description as a prefix; other attributes there use their own description
        /// alone.
        /// </summary>
        private const int driveTypeSchemaId = 86003;
        private ISubjectGroup _subjGrp;
        /// <summary>
        /// Comma-separated pairs: even positions hold Dummy and odd positions hold SchemaId, so
        /// "501,101,515,7402" is two pairs. It is set by LoadSettings and rebuilt from the output
        /// list by GenerateINIString.
        /// </summary>
        private string _versionInfo;
        /// <summary>
        /// Comma-separated, signed, 1-based pair numbers in sort-priority order, where a negative
        /// number means descending. It is only loaded here; nothing rebuilds or saves it.
        /// </summary>
        private string _versionSort;
        private string _dbName;
        private DatabaseType _databaseType;
        /// <summary>
        /// Both BindingList fields are created once in the constructor and afterwards only cleared
        /// and edited, never reassigned, so references handed out by the getters stay live.
        /// </summary>
        private BindingList<VersionInformation> lstItemSelection;
        private BindingList<VersionInformation> lstOutput;
        private List<VerHeader> hdrItemSelection;
        private List<VerHeader> hdrOutput;
        private VersionInformation _selectedOPChooseInfo;

        /// <summary>
        /// Static, so it is shared by every instance and created once for the declaring type.
        /// </summary>
        protected static readonly ILog _Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Only stores its arguments and creates empty lists; nothing is read until LoadSettings
        /// and then GetItemSelectionList are called.
        /// </summary>
        public ChooseVersionSettings(ISubjectGroup subjgrp, IJATOSettingsProvider provider, bool excelRunning, string DBName, DatabaseType databaseType)
            : base(provider, excelRunning)
        {
            this._subjGrp = subjgrp;
            this._dbName = DBName;
            this._databaseType = databaseType;
            this.hdrItemSelection = new List<VerHeader>();
            this.hdrOutput = new List<VerHeader>();
            this.lstItemSelection = new BindingList<VersionInformation>();
            this.lstOutput = new BindingList<VersionInformation>();
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// The add and move methods set this to the entry they last placed in the output list.
        /// </summary>
        public VersionInformation SelectedOPChooseInfo
        {
            get
            {
                return _selectedOPChooseInfo;
            }
            set
            {
                if (value != this._selectedOPChooseInfo)
                {
                    _selectedOPChooseInfo = value;
                }
            }
        }
        /// <summary>
        /// Needs both a subject group and a database type that ControlPanelViewModel reports as a
        /// specs database.
        /// </summary>
        public bool IsEnabled => _subjGrp != null && ControlPanelViewModel.AreYouASpecsDatabase(this._databaseType);

        #endregion Public Properties
        #region Public Methods
        /// <summary>
        /// Rebuilds both lists: it gathers candidates from the subject group, then moves each saved
        /// pair whose SchemaId is a candidate into the output list in saved order. It returns what
        /// remains as candidates.
        /// </summary>
        public BindingList<VersionInformation> GetItemSelectionList()
        {
            // Throws if LoadSettings has not set both strings, because Split is called on them
            // directly.
            string[] VerOrderIndex = _versionInfo.Split(',');
            string[] VerSortIndex = _versionSort.Split(',');
            // The clearing happens before the subject-group check, so a missing group leaves both
            // lists empty and only logs.
            hdrItemSelection.Clear();
            lstOutput.Clear();
            lstItemSelection.Clear();
            int j = 1;
            // ElementAtOrDefault(0) yields null on an empty Subjects collection, which is then
            // logged like a missing subject group.
            if (_subjGrp != null && _subjGrp.Subjects.ElementAtOrDefault(0) != null)
            {
                // Items of the first subject and their attributes are added only when no candidate
                // with the same SchemaId exists yet. Attribute entries carry their parent's id in
                // Dummy.
                foreach (IItem item in _subjGrp.Subjects.ElementAt(0).Items)
                {
                    VersionInformation verinfo = new VersionInformation();
                    verinfo.AttributeName = item.Description;
                    verinfo.SchemaId = item.Id;
                    var res = this.lstItemSelection.Where(d => d.SchemaId == verinfo.SchemaId).FirstOrDefault();
                    if (res == null)
                    {
                        this.lstItemSelection.Add(verinfo);
                    }
                    if (item.Attributes != null)
                    {
                        foreach (IAttribute itm in item.Attributes)
                        {
                            VersionInformation verin = new VersionInformation();
                            // Item "A" with attribute "B" is listed as "A B".
                            verin.AttributeName = item.Description + " " + itm.Description;
                            verin.SchemaId = itm.Id;
                            verin.Dummy = itm.Parent.Id;
                            res = this.lstItemSelection.Where(d => d.SchemaId == verin.SchemaId).FirstOrDefault();
                            if (res == null)
                            {
                                this.lstItemSelection.Add(verin);
                            }
                        }
                    }
                }
                // Attributes on the first subject itself go through the same SchemaId check.
                foreach (IAttribute item in _subjGrp.Subjects.ElementAt(0).Attributes)
                {
                    VersionInformation verinfo = new VersionInformation();
                    verinfo.AttributeName = item.Description;
                    verinfo.SchemaId = item.Id;
                    var res = this.lstItemSelection.Where(d => d.SchemaId == verinfo.SchemaId).FirstOrDefault();
                    if (res == null)
                    {
                        this.lstItemSelection.Add(verinfo);
                    }
                }
                // Every subject except the one coded "Version", including the first one again,
                // adds more candidates. These additions skip the duplicate check, so a SchemaId
                // can appear more than once.
                foreach (ISubject subj in _subjGrp.Subjects)
                {
                    if (subj.Code != "Version")
                    {
                        if (this._databaseType == DatabaseType.Agriculture)
                        {
                            // Takes the first item that passes the agriculture filter; the cast
                            // assumes the filter yields items.
                            var _itm = (IItem)ControlPanelViewModel.FilterForAgriculture(subj.Items).FirstOrDefault();
                            if (_itm == null)
                            {
                                // Only when no item passes the filter are the filtered attributes
                                // of every item used instead.
                                foreach (IItem itm in subj.Items)
                                {
                                    foreach (IAttribute attr in ControlPanelViewModel.FilterForAgriculture(itm.Attributes).ToList())
                                    {
                                        if (attr != null)
                                        {
                                            VersionInformation verinfo = new VersionInformation();
                                            if (attr.Id == driveTypeSchemaId)
                                                verinfo.AttributeName = itm.Description + " " + attr.Description;
                                            else
                                                verinfo.AttributeName = attr.Description;
                                            verinfo.SchemaId = attr.Id;
                                            this.lstItemSelection.Add(verinfo);
                                        }
                                    }
                                }
                            }
                            if (_itm != null)
                            {
                                VersionInformation verinfo = new VersionInformation();
                                verinfo.AttributeName = _itm.Description;
                                verinfo.SchemaId = _itm.Id;
                                this.lstItemSelection.Add(verinfo);
                            }
                            else
                            {
                                // Only in the agriculture branch, and only when no filtered item
                                // exists, are the subject's own filtered attributes also added.
                                foreach (IAttribute itmAttr in ControlPanelViewModel.FilterForAgriculture(subj.Attributes).ToList())
                                {
                                    if (itmAttr != null)
                                    {
                                        VersionInformation verinfo = new VersionInformation();
                                        verinfo.AttributeName = itmAttr.Description;
                                        verinfo.SchemaId = itmAttr.Id;
                                        this.lstItemSelection.Add(verinfo);
                                    }
                                }
                            }
                        }
                        else
                        {
                            var _itm = (IItem)ControlPanelViewModel.FilterForSpecifications(subj.Items).FirstOrDefault();
                            if (_itm == null)
                            {
                                // Unlike the agriculture branch, every attribute here is named
                                // with its item's description as a prefix.
                                foreach (IItem itm in subj.Items)
                                {
                                    foreach (IAttribute attr in ControlPanelViewModel.FilterForSpecifications(itm.Attributes).ToList())
                                    {
                                        if (attr != null)
                                        {
                                            VersionInformation verinfo = new VersionInformation();
                                            verinfo.AttributeName = itm.Description + " " + attr.Description;
                                            verinfo.SchemaId = attr.Id;
                                            this.lstItemSelection.Add(verinfo);
                                        }
                                    }
                                }
                            }
                            if (_itm != null)
                            {
                                VersionInformation verinfo = new VersionInformation();
                                verinfo.AttributeName = _itm.Description;
                                verinfo.SchemaId = _itm.Id;
                                this.lstItemSelection.Add(verinfo);
                            }
                        }
                    }
                }
                // Walks the saved pairs two at a time while j counts them from 1. With the default
                // strings, pair 3 (501,603) matches sort entry 3 at k=0 and gets SortIndex 1; pair
                // 2 gets 2, pair 4 gets 3, pair 8 gets 4, and pair 11 gets 5.
                for (int i = 0; i < VerOrderIndex.Count(); i += 2)
                {
                    VerHeader hdrInfo = new VerHeader();

                    // A value that fails to parse becomes 0. With an odd count, the last pair
                    // keeps SchemaID 0.
                    int.TryParse(VerOrderIndex[i], out hdrInfo.Dummy);
                    if (i + 1 < VerOrderIndex.Count())
                        int.TryParse(VerOrderIndex[(i + 1)], out hdrInfo.SchemaID);

                    // The sort list is searched for +j (ascending) or -j (descending), and
                    // SortIndex is the 1-based position of the match. "3,-2" gives pair 2
                    // SortIndex 2, descending.
                    for (int k = 0; k < VerSortIndex.Count(); k++)
                    {
                        int sortIndex = 0;
                        if (int.TryParse(VerSortIndex[k], out sortIndex))
                        {
                            // SortAsc becomes true once any entry parses, so a header with no
                            // match ends ascending with SortIndex 0. It stays false only when no
                            // entry parses at all.
                            hdrInfo.SortAsc = true;
                            if (Convert.ToInt32(VerSortIndex[k]) == j)
                            {
                                hdrInfo.SortIndex = k + 1;
                                break;
                            }
                            else if (Convert.ToInt32(VerSortIndex[k]) == -j)
                            {
                                hdrInfo.SortIndex = k + 1;
                                hdrInfo.SortAsc = false;
                                break;
                            }
                            else
                            {
                                hdrInfo.SortIndex = 0;
                            }
                        }
                    }
                    this.hdrItemSelection.Add(hdrInfo);
                    j++;
                    // A saved pair whose SchemaId is not among the candidates is still added to
                    // hdrItemSelection but never reaches the output list.
                    var res = this.lstItemSelection.Where(vi => vi.SchemaId == hdrInfo.SchemaID).FirstOrDefault();
                    if (res != null)
                    {
                        VersionInformation Output_Item = new VersionInformation();
                        Output_Item.AttributeName = res.AttributeName;
                        Output_Item.SchemaId = hdrInfo.SchemaID;
                        Output_Item.SortAscending = hdrInfo.SortAsc;
                        Output_Item.IndexToItem = hdrInfo.IndexToItem;
                        Output_Item.OrderIndex = hdrInfo.OrderIndex;
                        Output_Item.Dummy = hdrInfo.Dummy;
                        Output_Item.SortIndex = hdrInfo.SortIndex;

                        lstOutput.Add(Output_Item);
                        var ress = this.lstItemSelection.Where(o => o.SchemaId == Output_Item.SchemaId).ToList();
                        // All here only drives Remove over every copy with this SchemaId. Each
                        // copy is still in the list, so Remove returns true and the loop never
                        // stops early.
                        ress.All(k => this.lstItemSelection.Remove(k));
                    }
                }

            }
            else
            {
                _Log.Error("Subject Group Object not found while loading the Choose Settings");
            }
            return lstItemSelection;
        }

        /// <summary>
        /// Holds content only after GetItemSelectionList has filled it.
        /// </summary>
        public BindingList<VersionInformation> GetOutputSelectionList()
        {
            return lstOutput;
        }

        /// <summary>
        /// Moves each spec from the candidates to the output. An index of -1 appends; any other
        /// index inserts the specs one after another from that position, so they keep their given
        /// order.
        /// </summary>
        public void AddSpecificationsDataToOutput(IEnumerable<VersionInformation> specs, int index)
        {
            foreach (VersionInformation spec in specs)
            {
                this.lstItemSelection.Remove(spec);
                if (index == -1)
                {
                    lstOutput.Add(spec);
                }
                else
                {
                    lstOutput.Insert(index++, spec);
                }
                // The selection ends on the last spec in the sequence.
                this.SelectedOPChooseInfo = spec;

            }
            GenerateINIString();
        }

        /// <summary>
        /// Entries return to the end of the candidate list, not to their earlier position.
        /// </summary>
        public void RemoveSpecificationsDataFromOutput(IEnumerable<VersionInformation> specs)
        {
            foreach (VersionInformation spec in specs)
            {
                this.lstItemSelection.Add(spec);
                this.lstOutput.Remove(spec);

            }
            GenerateINIString();
        }

        /// <summary>
        /// Writes the output list back as pairs: output (501,101),(515,7402) builds
        /// "501,101,515,7402," and the trailing comma is then cut off.
        /// </summary>
        private void GenerateINIString()
        {
            // An empty output leaves the previous string unchanged, so removing every entry and
            // then saving writes back the old pairs.
            if (lstOutput.Count > 0)
            {
                _versionInfo = string.Empty;
                foreach (var item in lstOutput)
                {
                    _versionInfo = _versionInfo + item.Dummy + "," + item.SchemaId + ",";
                }

                if (_versionInfo.Length > 0)
                {
                    _versionInfo = _versionInfo.Substring(0, _versionInfo.Length - 1);
                }
            }
        }
        /// <summary>
        /// Each move method rebuilds the pair string even when nothing moved.
        /// </summary>
        public void MoveUpCommandData(VersionInformation schmInfo)
        {
            if (schmInfo != null)
            {
                int index = this.lstOutput.IndexOf(schmInfo);
                // The first entry fails this bound, so moving it up does nothing.
                if (index > 0)
                {
                    this.lstOutput.Remove(schmInfo);
                    this.lstOutput.Insert(index -= 1, schmInfo);
                    this.SelectedOPChooseInfo = schmInfo;
                }
            }
            GenerateINIString();
        }

        public void MoveDownCommandData(VersionInformation schmInfo)
        {
            if (schmInfo != null)
            {
                int index = this.lstOutput.IndexOf(schmInfo);
                // The last entry fails this bound, so moving it down does nothing.
                if (index < this.lstOutput.Count() - 1)
                {
                    this.lstOutput.Remove(schmInfo);
                    this.lstOutput.Insert(index += 1, schmInfo);
                    this.SelectedOPChooseInfo = schmInfo;
                }
            }
            GenerateINIString();
        }

        public void MoveTopCommandData(VersionInformation schmInfo)
        {
            if (schmInfo != null)
            {
                int index = this.lstOutput.IndexOf(schmInfo);
                // The entry is removed before it is reinserted at 0, so the other entries shift
                // down by one without any gap.
                if (index > 0)
                {
                    this.lstOutput.Remove(schmInfo);
                    this.lstOutput.Insert(0, schmInfo);
                    this.SelectedOPChooseInfo = schmInfo;
                }
            }
            GenerateINIString();
        }

        public void MoveBottomCommandData(VersionInformation schmInfo)
        {
            if (schmInfo != null)
            {
                int index = this.lstOutput.IndexOf(schmInfo);
                // Remove followed by Add places the entry last.
                if (index < this.lstOutput.Count() - 1)
                {
                    this.lstOutput.Remove(schmInfo);
                    this.lstOutput.Add(schmInfo);
                    this.SelectedOPChooseInfo = schmInfo;
                }
            }
            GenerateINIString();
        }

        /// <summary>
        /// The string is rebuilt before saving, so it matches the current output list. Only
        /// VersionInfo is written; VersionSort is not. Any exception is logged and reported as
        /// false.
        /// </summary>
        public bool SaveSettings()
        {
            try
            {
                GenerateINIString();
                SaveUserSetting<string>("Query", "VersionInfo", this._versionInfo);
                return true;
            }
            catch (Exception ex)
            {
                _Log.Error("Error Saving Choose Version Settings Data", ex);
                return false;
            }
        }
        public bool LoadSettings()
        {
            try
            {
                // The defaults apply when no stored value exists: eleven pairs and a sort list
                // naming five of them by 1-based pair number. Loading does not touch the lists
                // until GetItemSelectionList runs.
                _versionInfo = LoadUserSetting<string>("Query", "VersionInfo", "501,101,501,602,501,603,515,7402,515,7403,521,15303,521,15304,512,8702,501,108,501,302,501,902", false);
                _versionSort = LoadUserSetting<string>("Query", "VersionSort", "3,2,4,8,11", false);

                return true;
            }
            catch (Exception ex)
            {
                _Log.Error("Error Loading Choose Version Settings Data", ex);
                return false;
            }
        }
        #endregion Public Methods
        #region Public Class

        /// <summary>
        /// Holds one parsed pair and its sort data while GetItemSelectionList builds the output
        /// entries.
        /// </summary>
        public class VerHeader
        {
            public bool SortAsc;
            public int Dummy;
            public int IndexToItem;
            public int OrderIndex;
            public int SortIndex;
            public int SchemaID;
        }

        #endregion Public Class

    }
}
