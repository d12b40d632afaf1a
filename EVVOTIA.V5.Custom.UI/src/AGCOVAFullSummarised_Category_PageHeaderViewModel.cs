/*
 * Edits a header template for a value analysis report and previews it as text. The constructor
 * groups the query list by subject into SubjectNames for selection, fills the custom text box from
 * the last stored custom text, and renders a first preview. Each command appends one
 * comma-separated token to Headers.PsHeader or clears it, then calls CreateSampleText to rebuild
 * SampleText. There are four kinds of token: a bare schema ID for a name, a braced ID for a value,
 * {-1} for a line break and {-2} for custom text. CreateSampleText also counts the {-2} tokens it
 * fills into iCustomerTextCount, which ExecuteAddCustomerText then passes on as the slot for its
 * text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Syncfusion.Data;
using EVVOTIA.V5.Shared.UI.Languages;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using log4net;
using EVVOTIA.V5.Shared.UI.BaseVM;

using EVVOTIA.V5.Shared.UI.BaseVM.Command;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// AGCOVAFullSummarisedHeaderPagePageVM
    /// </summary>
    public class AGCOVAFullSummarised_Category_PageHeaderViewModel : VATabPageViewModel
    {      

        #region Members

        /// <summary>
        /// Custom Text Count
        /// </summary>
        int iCustomerTextCount;
        #endregion

        #region Properties
        /// <summary>
        /// Report Settings
        /// </summary>
        public WELVEDEXValueAnalysisFullSummarisedSettings Settings { get; set; }

        /// <summary>
        /// Query List
        /// </summary>
        public ObservableCollection<WELVEDEXValueAnalysisFullSummarisedQuery> QueryList { get; set; }

        /// <summary>
        /// Header
        /// </summary>
        public WELVEDEXValueAnalysisFullSummarisedHeader Headers { get; private set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="keyHeader">Headerkey</param>
        /// <param name="queryList">Query List</param>
        /// <param name="settings">Report Settings</param>
        public AGCOVAFullSummarised_Category_PageHeaderViewModel(string keyHeader, ObservableCollection<WELVEDEXValueAnalysisFullSummarisedQuery> queryList, WELVEDEXValueAnalysisFullSummarisedSettings settings, WELVEDEXValueAnalysisFullSummarisedHeader header)
        {
            // Stores the header key in the field that the base class holds for the page header.
            _header = keyHeader;
            QueryList = queryList;
            Settings = settings;
            Headers = header;
            // NewLine and ClearText are built without a CanExecute delegate, while the other three
            // are gated by a selected schema or by entered custom text.
            AddItemName = new RelayCommand<object>(ExecuteAddItemName, CanExecuteAddItemName);
            AddItemContent = new RelayCommand<object>(ExecuteAddItemContent, CanExecuteAddItemContent);
            NewLine = new RelayCommand<object>(ExecuteNewLine);
            ClearText = new RelayCommand<object>(ExecuteClearText);
            AddCustomerText = new RelayCommand<object>(ExecuteAddCustomerText, CanExecuteAddCustomerText);


            //Create dropdown
            foreach (string SubjectName in QueryList.Select(y=> y.SSubjectName).Distinct().ToArray())
            {
                // The loop makes one SubjectNameItem per distinct subject name, and its
                // SchemaNames list holds every query row of that subject.
                SubjectNameItem subjectNameItem = new SubjectNameItem();
                subjectNameItem.SubjectNameText = SubjectName;

                // All three arrays come from the same filter over the same list, so index i in
                // each refers to the same query row, and the loop below relies on that to pair
                // name, value and ID.
                string[] s = QueryList.Where(i => i.SSubjectName == SubjectName).Select(y => y.SSchemaName).ToArray();
                string[] s2 = QueryList.Where(i => i.SSubjectName == SubjectName).Select(y => y.SSchemaValue).ToArray();
                int[] sl = QueryList.Where(i => i.SSubjectName == SubjectName).Select(y => y.LSchemaID).ToArray();

                for (int i = 0; i < s.Length; i++)
                {
                    SchemaNameItem schemaNameItem = new SchemaNameItem();
                    schemaNameItem.Name = s[i];
                    schemaNameItem.Value = s2[i];
                    schemaNameItem.SchemaID = sl[i];

                    subjectNameItem.SchemaNames.Add(schemaNameItem);
                }
                _subjectNames.Add(subjectNameItem);
            }

            // GetUpperBound(0) gives the last index, for example 2 for a three-element array, so
            // this reads the last stored custom text; an empty string there leaves sCustomerText
            // unset and AddCustomerText disabled.
            if (Headers.asCustomerText[Headers.asCustomerText.GetUpperBound(0)] != "")
            {
                sCustomerText = Headers.asCustomerText[Headers.asCustomerText.GetUpperBound(0)];
            }

            // Renders the stored template so the preview is filled before any command runs.
            SampleText = CreateSampleText(Headers.PsHeader, Headers.asCustomerText);
        }
        #endregion
        #region Commands

        #region AddItemName


        /// <summary>
        /// Add Item Name
        /// </summary>
        public RelayCommand<object> AddItemName { get; set; }

        /// <summary>
        /// Execute AddItem
        /// </summary>
        /// <param name="obj">Context Object</param>
        public void ExecuteAddItemName(object obj)
        {
            // Stays empty when nothing is selected, a case that CanExecuteAddItemName keeps the
            // command from reaching.
            string s = "";

            // Only the first selected schema is used, scanning subjects in SubjectNames order and
            // then the schemas within each subject.
            foreach (var subjectName in SubjectNames)
            {
                if (subjectName.SchemaNames.Where(i => i.IsSelected == true).FirstOrDefault() != null)
                {
                    s = subjectName.SchemaNames.Where(i => i.IsSelected == true).FirstOrDefault().SchemaID.ToString();

                    break;
                }
            }

            // A bare ID token later renders as the schema's name plus a colon, so with PsHeader
            // "12" and selected ID 15 the template becomes "12,15".
            if (Headers.PsHeader == "")
            {                
                Headers.PsHeader = s;
            }
            else
            { 
                Headers.PsHeader = Headers.PsHeader + "," + s;
            }
            // Every command ends with a re-render, which also recounts iCustomerTextCount from the
            // new template.
            SampleText = CreateSampleText(Headers.PsHeader, Headers.asCustomerText);
        }

        /// <summary>
        ///  This Method will determine whether the command can executed or not
        /// </summary>
        /// <param name="obj">Context Object</param>
        /// <returns> True/False</returns>
        private bool CanExecuteAddItemName(object obj)
        {           
            // Returns true as soon as any subject has a selected schema, which is exactly what
            // ExecuteAddItemName needs in order to find an ID.
            foreach (var subjectName in SubjectNames)
            {
                if (subjectName.SchemaNames.Where(i => i.IsSelected == true).Any())
                {
                    return true;
                }
            }
            return false;
           
        }
        #endregion


        #region AddItemContent
        /// <summary>
        /// Add Item Content
        /// </summary>
        public RelayCommand<object> AddItemContent { get; set; }

        /// <summary>
        /// Execute AddItemContent
        /// </summary>
        /// <param name="obj">Context Object</param>
        public void ExecuteAddItemContent(object obj)
        {
            string s = "";

            foreach (var subjectName in SubjectNames)
            {
                if (subjectName.SchemaNames.Where(i => i.IsSelected == true).FirstOrDefault() != null)
                {
                    s = subjectName.SchemaNames.Where(i => i.IsSelected == true).FirstOrDefault().SchemaID.ToString();

                    break;
                }
            }

            // A braced ID renders as the schema's value instead of its name, so selected ID 15 on
            // PsHeader "12" gives "12,{15}".
            if (Headers.PsHeader == "")
            {
                Headers.PsHeader = "{" + s + "}";
            }
            else
            { 
                Headers.PsHeader = Headers.PsHeader + ",{" + s + "}";
            }
            SampleText = CreateSampleText(Headers.PsHeader, Headers.asCustomerText);
        }

        /// <summary>
        ///  This Method will determine whether the command can executed or not
        /// </summary>
        /// <param name="obj">Context Object</param>
        /// <returns> True/False</returns>
        private bool CanExecuteAddItemContent(object obj)
        {
            foreach (var subjectName in SubjectNames)
            {
                if (subjectName.SchemaNames.Where(i => i.IsSelected == true).Any())
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region InsertNewLine
        /// <summary>
        /// Insert New Line
        /// </summary>
        public RelayCommand<object> NewLine { get; set; }

        /// <summary>
        /// Execute NewLine
        /// </summary>
        /// <param name="obj">Context Object</param>
        public void ExecuteNewLine(object obj)
        {
            // {-1} is the line-break token, which CreateSampleText turns into character 182
            // followed by a line feed.
            if (Headers.PsHeader == "")
            {
                Headers.PsHeader = "{-1}";
            }
            else
            {
                Headers.PsHeader = Headers.PsHeader + ",{-1}";
            }
            SampleText = CreateSampleText(Headers.PsHeader, Headers.asCustomerText);
        }
        #endregion

        #region ClearText
        /// <summary>
        /// ClearText
        /// </summary>
        public RelayCommand<object> ClearText { get; set; }

        /// <summary>
        /// Execute ClearText
        /// </summary>
        /// <param name="obj">Context Object</param>
        public void ExecuteClearText(object obj)
        {
            // Only the template is reset and asCustomerText is kept, so later {-2} tokens read the
            // stored texts again starting at index 0.
            Headers.PsHeader = "";
            SampleText = CreateSampleText(Headers.PsHeader, Headers.asCustomerText);
        }
        #endregion

        #region AddCustomerText
        /// <summary>
        /// Insert customerText
        /// </summary>
        public RelayCommand<object> AddCustomerText { get; set; }

        /// <summary>
        /// Execute AddCustomerText
        /// </summary>
        /// <param name="obj">Context Object</param>
        public void ExecuteAddCustomerText(object obj)
        {
            // The last render left iCustomerTextCount at the number of {-2} tokens it filled,
            // which is the index the new token will read, and this call runs before the re-render
            // so the new token finds its text.
            Headers.AddCustomerText(iCustomerTextCount, sCustomerText);
            if (Headers.PsHeader == "")
            {
                Headers.PsHeader = "{-2}";
            }
            else
            {
                Headers.PsHeader = Headers.PsHeader + ",{-2}";
            }
            SampleText = CreateSampleText(Headers.PsHeader, Headers.asCustomerText);
        }

        /// <summary>
        ///  This Method will determine whether the command can executed or not
        /// </summary>
        /// <param name="obj">Context Object</param>
        /// <returns> True/False</returns>
        private bool CanExecuteAddCustomerText(object obj)
        {
            // Both null and empty text disable the command.
            if (sCustomerText != "" && sCustomerText != null)
            {
                return true;
            }
            return false;

        }
        #endregion
        #endregion

        /// <summary>
        /// Create SampleText
        /// </summary>
        /// <param name="template"></param>
        /// <param name="asCustomerText"></param>
        /// <returns></returns>
        string CreateSampleText(string template, string[] asCustomerText)
        {
            string sResult = "";

            // An empty template splits into one empty part, which falls to the bare-ID branch,
            // matches no schema ID and leaves the result "".
            string[] sContentSplit = template.Split(',');

            // The count is reset so each render hands out custom texts from index 0 in token
            // order.
            iCustomerTextCount = 0;
            foreach (string sPart in sContentSplit)
            {
                switch (sPart)
                {
                    case "{-2}":
                        // A {-2} token with no stored text left is dropped, and continue moves to
                        // the next part without raising the count.
                        if (iCustomerTextCount > asCustomerText.GetUpperBound(0))
                        {
                            continue;
                        }
                        if (sResult == "")
                        {
                            sResult = asCustomerText[iCustomerTextCount];
                        }
                        else
                        {
                            // TrimEnd changes the string only when it ends in an
                            // Environment.NewLine character, which happens right after a {-1}
                            // token; the next piece then starts its line with no leading space,
                            // and otherwise pieces are joined by one space.
                            if (sResult.TrimEnd(Environment.NewLine.ToCharArray()) != sResult)
                            {
                                sResult += asCustomerText[iCustomerTextCount];
                            }
                            else
                            {
                                sResult = sResult + " " + asCustomerText[iCustomerTextCount];
                            }
                        }
                        iCustomerTextCount++;
                        break;
                    case "{-1}":
                        // Take "12,{12},{-1},{-2}" with schema 12 named Model with value X5 and
                        // custom text "Hi": it renders "Model: X5", then character 182 and a line
                        // feed, then "Hi" with no space.
                        sResult = sResult + (char)182 + "\n";
                        break;
                    default:
                        // For a braced part the braces are stripped, a missing closing brace is
                        // tolerated, and the schema's value is appended.
                        if (sPart.StartsWith("{"))
                        {
                            string sID = "";
                            if (sPart.EndsWith("}"))
                            {
                                sID = sPart.Substring(1, sPart.Length - 2);
                            }
                            else
                            {
                                sID = sPart.Substring(1);
                            }
                            // IDs are compared as strings, and an ID that matches no query row
                            // adds nothing.
                            WELVEDEXValueAnalysisFullSummarisedQuery SchemaItem = QueryList.Where(i => i.LSchemaID.ToString() == sID).FirstOrDefault();
                            if(SchemaItem != null)
                            {
                                if (sResult == "")
                                {
                                    sResult = SchemaItem.SSchemaValue;
                                }
                                else
                                {
                                    if(sResult.TrimEnd(Environment.NewLine.ToCharArray()) != sResult)
                                    {
                                        sResult += SchemaItem.SSchemaValue;
                                    }
                                    else
                                    {
                                        sResult = sResult + " " + SchemaItem.SSchemaValue;
                                    }
                                }
                            }                            
                        }
                        else
                        {
                            // For a bare part the schema's name is appended, followed by a colon.
                            WELVEDEXValueAnalysisFullSummarisedQuery SchemaItem = QueryList.Where(i => i.LSchemaID.ToString() == sPart).FirstOrDefault();
                            if(SchemaItem != null)
                            {
                                if (sResult == "")
                                {
                                    sResult = SchemaItem.SSchemaName + ":";
                                }
                                else
                                {
                                    if (sResult.TrimEnd(Environment.NewLine.ToCharArray()) != sResult)
                                    {
                                        sResult = sResult + SchemaItem.SSchemaName + ":";
                                    }
                                    else
                                    {
                                        sResult = sResult + " " + SchemaItem.SSchemaName + ":";
                                    }
                                }
                            }
                        }
                        break;
                }

            }

            return sResult;
        }

        /// <summary>
        /// This collection is filled once in the constructor, and the Add commands scan the
        /// IsSelected flags set on these same items.
        /// </summary>
        private ObservableCollection<SubjectNameItem> _subjectNames = new ObservableCollection<SubjectNameItem>();
        public ObservableCollection<SubjectNameItem> SubjectNames
        {
            get { return _subjectNames; }
        }

        private ObservableCollection<SchemaNameItem> _schemaNames = new ObservableCollection<SchemaNameItem>();
        public ObservableCollection<SchemaNameItem> SchemaNames
        {
            get { return _schemaNames; }
        }

        private string _SampleText;
        public string SampleText
        {
            get { return _SampleText; }
            set
            {
                _SampleText = value;
                // Raising the change lets a bound preview show each re-render.
                OnPropertyChanged("SampleText");
            }
        }

        private string _sCustomerText;
        public string sCustomerText
        {
            get { 
                return _sCustomerText; 
            }
            set
            {
                _sCustomerText = value;
                OnPropertyChanged("sCustomerChanged");
            }
        }
        /// <summary>
        /// This page applies no checks and always reports valid.
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }
    }
}
