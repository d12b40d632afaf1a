/*
 * Builds a header template in Headers.PsHeader as a comma-separated list of tokens and previews it
 * in SampleText after every edit. The constructor groups QueryList by subject name into
 * SubjectNames for selection. A bare ID renders as the schema name with a colon, {ID} as the
 * schema value, {-1} as a line break, and {-2} as the next customer text. CreateSampleText also
 * resets iCustomerTextCount, which AddCustomerText then uses as the slot index for new text. The
 * vehicle and chart subclasses reuse everything unchanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Custom.UI
{
    public class BMWFSVAA_Category_PageHeaderViewModel : VATabPageViewModel
    {
        private ObservableCollection<SubjectNameItem> _subjectNames = new ObservableCollection<SubjectNameItem>();
        private ObservableCollection<SchemaNameItem> _schemaNames = new ObservableCollection<SchemaNameItem>();

        /// <summary>
        /// After each CreateSampleText call this holds how many {-2} tokens were filled.
        /// AddCustomerText passes it as the index for the next text, so a render must have run
        /// first, which the constructor guarantees.
        /// </summary>
        private int iCustomerTextCount = 0;

        #region Public properties

        public BMWFSVAASettings Settings { get; set; }
        public ObservableCollection<BMWFSVAAQuery> QueryList { get; set; }

        public BMWFSVAAHeader Headers { get; private set; }

        public BMWFSVAA_Category_PageHeaderViewModel(string keyHeader, ObservableCollection<BMWFSVAAQuery> queryList, BMWFSVAASettings settings, BMWFSVAAHeader header) :
            base()
        {
            _header = keyHeader;

            QueryList = queryList;
            Settings = settings;

            Headers = header;



            AddItemName         = new RelayCommand<object>(ExecuteAddItemName, CanExecuteAddItemName);
            AddItemContent      = new RelayCommand<object>(ExecuteAddItemContent, CanExecuteAddItemContent);
            NewLine             = new RelayCommand<object>(ExecuteNewLine);
            ClearText           = new RelayCommand<object>(ExecuteClearText);
            AddCustomerText     = new RelayCommand<object>(ExecuteAddCustomerText, CanExecuteAddCustomerText);

            // The three arrays come from the same filter over the same list, so index k refers to
            // the same query in each. For example, queries (A,x), (B,y) and (A,z) give subject A
            // with x and z, and subject B with y.
            string[] distinctSubjects = QueryList.Select(y => y.SSubjectName).Distinct().ToArray();
            for (int j = 0; j < distinctSubjects.Length; j++)
            {
                SubjectNameItem sni = new SubjectNameItem { SubjectNameText = distinctSubjects[j] };
                string[] list      = QueryList.Where(i => i.SSubjectName == distinctSubjects[j]).Select(y => y.SSchemaName).ToArray();
                string[] list2     = QueryList.Where(i => i.SSubjectName == distinctSubjects[j]).Select(y => y.SSchemaValue).ToArray();
                int[] list3        = QueryList.Where(i => i.SSubjectName == distinctSubjects[j]).Select(y => y.LSchemaID).ToArray();

                for (int k = 0; k < list.Length; k++)
                {
                    SchemaNameItem sni2 = new SchemaNameItem { Name = list[k],Value=list2[k],SchemaID=list3[k]};
                    sni.SchemaNames.Add(sni2);
                }
                _subjectNames.Add(sni);
            }

            // The last customer text pre-fills the input box when non-empty. This needs
            // asCustomerText to have at least one element, since an empty array makes the index
            // -1.
            if (Headers.asCustomerText[Headers.asCustomerText.GetUpperBound(0)] != "")
            {
                sCustomerText = Headers.asCustomerText[Headers.asCustomerText.GetUpperBound(0)];
            }

            // This initial render also sets iCustomerTextCount for the first AddCustomerText.
            SampleText = CreateSampleText(Headers.PsHeader, Headers.asCustomerText);
        }

        #region Commands
        public RelayCommand<object> AddItemName { get; set; }
        /// <summary>
        /// Takes the first selected schema item, searching subjects in order, and appends its bare
        /// ID. The preview renders a bare ID as the schema name followed by a colon.
        /// </summary>
        public void ExecuteAddItemName(object obj)
        {
            string selectedSchema = "";

            foreach (SubjectNameItem sni in SubjectNames)
            {
                SchemaNameItem schema = sni.SchemaNames.Where(i => i.IsSelected).FirstOrDefault();
                if(schema!=null)
                {
                selectedSchema = schema.SchemaID.ToString();
                break;
                }
            }
            // For example, an empty template becomes "12", and a later item makes it "12,7".
            if(Headers.PsHeader=="")
            {
                Headers.PsHeader = selectedSchema;
            } else
            {
                Headers.PsHeader = Headers.PsHeader + "," + selectedSchema;
            }

            SampleText = CreateSampleText(Headers.PsHeader, Headers.asCustomerText);
        }
        /// <summary>
        /// The command is enabled while any schema item in any subject is selected, which keeps the
        /// execute method from appending an empty ID.
        /// </summary>
        private bool CanExecuteAddItemName(object obj)
        {
            foreach (SubjectNameItem sni in SubjectNames)
            {
                if (sni.SchemaNames.Any(i => i.IsSelected))
                {
                    return true;
                }
            }

            return false;
        }

        public RelayCommand<object> AddItemContent { get; set; }
        public void ExecuteAddItemContent(object obj)
        {
            string selectedSchema = "";

            foreach (SubjectNameItem sni in SubjectNames)
            {
                SchemaNameItem schema = sni.SchemaNames.Where(i => i.IsSelected).FirstOrDefault();
                if (schema != null)
                {
                    selectedSchema = schema.SchemaID.ToString();
                    break;
                }
            }
            // The braced form renders as the schema value. For example, "12" becomes "12,{12}",
            // which previews as name, colon and value.
            if (Headers.PsHeader == "")
            {
                Headers.PsHeader = "{" + selectedSchema + "}";
            }
            else
            {
                Headers.PsHeader = Headers.PsHeader + ",{" + selectedSchema + "}";
            }
            SampleText = CreateSampleText(Headers.PsHeader, Headers.asCustomerText);
        }
        private bool CanExecuteAddItemContent(object obj)
        {
            foreach (SubjectNameItem sni in SubjectNames)
            {
                if (sni.SchemaNames.Any(i => i.IsSelected))
                {
                    return true;
                }
            }

            return false;
        }

        public RelayCommand<object> NewLine { get; set; }
        /// <summary>
        /// The preview renders {-1} as a pilcrow followed by a newline.
        /// </summary>
        public void ExecuteNewLine(object obj)
        {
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

        public RelayCommand<object> ClearText { get; set; }
        public void ExecuteClearText(object obj)
        {

            Headers.PsHeader = "";
            SampleText = CreateSampleText(Headers.PsHeader, Headers.asCustomerText);
        }

        public RelayCommand<object> AddCustomerText { get; set; }
        public void ExecuteAddCustomerText(object obj)
        {
            // The text is stored at the slot counted by the last render, then a {-2} is appended
            // and the preview re-rendered so the new token consumes that slot. For example, with
            // one {-2} already rendered, the count is 1, so the new text goes to slot 1.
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
        private bool CanExecuteAddCustomerText(object obj)
        {
            // The command is enabled only when the input box holds non-empty text.
            if(sCustomerText!="" && sCustomerText!=null)
            {
                return true;
            }
            return false;
        }


        #endregion



        /// <summary>
        /// Walks the template tokens in order and appends the rendered pieces. A piece is joined
        /// directly after a line break, and with a single space otherwise. For example,
        /// "12,{-1},{7}" gives "Name:¶\nValue", while "12,{7}" gives "Name: Value".
        /// </summary>
        private string CreateSampleText(string template,string[] asCustomerText)
        {
            string strReturn  = "";
            // An empty template splits into one empty token, which matches no schema ID, so the
            // result is "".
            string[] NewLines = template.Split(',');

            // The counter is reset so each render consumes customer texts from slot 0 in template
            // order.
            iCustomerTextCount     = 00;
            foreach (string item in NewLines)
            {
                switch (item)
                {
                    case "{-2}":
                        // A {-2} token with no matching slot is skipped and adds nothing.
                        if (iCustomerTextCount > asCustomerText.GetUpperBound(0)) continue;
                        // The joining rule compares the string with its trailing newline
                        // characters trimmed. A difference means the preview ends in a line break,
                        // so no separating space is added.
                        if (strReturn == "")
                        {
                            strReturn = asCustomerText[iCustomerTextCount];
                        }
                        else if (strReturn.TrimEnd(Environment.NewLine.ToCharArray()) != strReturn)
                        {
                            strReturn = strReturn + asCustomerText[iCustomerTextCount];
                        }
                        else
                        {
                            strReturn = strReturn + " " + asCustomerText[iCustomerTextCount];
                        }
                        iCustomerTextCount = iCustomerTextCount + 1;
                        break;


                    case "{-1}":
                        // The pilcrow is a visible marker. The "\n" makes the next piece join
                        // without a space, because it is a newline character.
                        strReturn = strReturn + '¶' + "\n";
                        break;
                    default:

                        // Tokens starting with a brace refer to values. The closing brace is
                        // stripped only if present, so "{12" is also read as ID 12.
                        if (item.StartsWith("{"))
                        {
                            string sID;

                            if (item.EndsWith("}"))
                            {
                                sID = item.Substring(1, item.Length - 2);
                            }
                            else
                            {
                                sID = item.Substring(1);
                            }



                            // The token text is compared with each LSchemaID as a string and the
                            // first match is used. An unknown ID adds nothing.
                            BMWFSVAAQuery converted = QueryList.Where(i => i.LSchemaID.ToString() == sID).FirstOrDefault();

                            if (converted != null)
                            {
                                if (strReturn == "")
                                {
                                    strReturn = converted.SSchemaValue;
                                }
                                else if (strReturn.TrimEnd(Environment.NewLine.ToCharArray()) != strReturn)
                                {
                                    strReturn = strReturn + converted.SSchemaValue;
                                }
                                else
                                {
                                    strReturn = strReturn + " " + converted.SSchemaValue;
                                }
                            }

                        }
                        else
                        {
                            // A bare token renders as the schema name plus a colon, again only
                            // when a query with that ID exists.
                            BMWFSVAAQuery converted2 = QueryList.Where(i => i.LSchemaID.ToString() == item).FirstOrDefault();

                            if (converted2 != null)
                            {
                                if (strReturn == "")
                                {
                                    strReturn = converted2.SSchemaName + ":";
                                }
                                else if (strReturn.TrimEnd(Environment.NewLine.ToCharArray()) != strReturn)
                                {
                                    strReturn = strReturn + converted2.SSchemaName + ":";
                                }
                                else
                                {
                                    strReturn = strReturn + " " + converted2.SSchemaName + ":";
                                }
                            }
                        }

                        break;

                }
            }

            return strReturn;
        }

        #endregion

        #region Public Methods

        public override bool IsValid()
        {
            return true;
        }

        public ObservableCollection<SubjectNameItem> SubjectNames { get { return _subjectNames; } }
        public ObservableCollection<SchemaNameItem> SchemaNames { get { return _schemaNames; } }

        private string _SampleText;
        public string SampleText
        {
            get
            {
                return _SampleText;
            }
            set
            {
                _SampleText = value;
                OnPropertyChanged("SampleText");
            }
        }

        private string _sCustomerText;
        public string sCustomerText
        {
            get
            {
                return _sCustomerText;
            }
            set
            {
                _sCustomerText = value;
                OnPropertyChanged("sCustomerChanged");
            }
        }




        #endregion
    }

    /// <summary>
    /// Adds nothing to the base class. Only the type differs.
    /// </summary>
    public class BMWFSVAA_Category_VehicleHeaderViewModel : BMWFSVAA_Category_PageHeaderViewModel
    {
        public BMWFSVAA_Category_VehicleHeaderViewModel(string keyHeader, ObservableCollection<BMWFSVAAQuery> queryList, BMWFSVAASettings settings, BMWFSVAAHeader header) :
            base(keyHeader, queryList, settings, header)
        {
        }
    }

    /// <summary>
    /// Adds nothing to the base class. Only the type differs.
    /// </summary>
    public class BMWFSVAA_Category_ChartHeaderViewModel : BMWFSVAA_Category_PageHeaderViewModel
    {
        public BMWFSVAA_Category_ChartHeaderViewModel(string keyHeader, ObservableCollection<BMWFSVAAQuery> queryList, BMWFSVAASettings settings, BMWFSVAAHeader header) :
            base(keyHeader, queryList, settings, header)
        {
        }
    }

}
