/*
 * Edits a header template kept as a comma-separated token string in Headers.PsHeader and renders
 * it into the preview held in SampleText. The constructor groups the query items by subject into
 * SubjectNames for the view to show and select from, then renders the first preview. Each
 * context-menu command appends one token: the selected schema item as a bare ID for its name or a
 * braced ID for its value, a line break, or a customer text. Every command then re-renders through
 * CreateSampleText, so the preview follows the template after each edit. CreateSampleText also
 * recounts the customer-text tokens into a shared counter, and the add-customer-text command reads
 * that counter to pick the slot for the next text.
 */
using System;
using System.Linq;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using System.Collections.ObjectModel;
using System.ComponentModel;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
namespace EVVOTIA.V5.Custom.UI
{
    public class TalvedexVA_Category_PageHeaderViewModel : VATabPageViewModel
    {
        #region Properties
        private ObservableCollection<SubjectNameItem> _subjectNames = new ObservableCollection<SubjectNameItem>();

		/// <summary>
		/// Setting parameters to decide the context in which the Category page/windows is being loaded.
		/// </summary>
		public TalvedexValueAnalysisSettings Settings { get; set; }

		public ObservableCollection<TalvedexValueAnalysisQuery> QueryList { get; set; }

		public TalvedexValueAnalysisHeader Headers { get; private set; }

		#region Header properties

		/// <summary>
		/// Reset and recounted by every CreateSampleText call, so after a render it holds how many
		/// {-2} tokens were filled from asCustomerText; ExecuteAddCustomerText uses it as the index
		/// of the next slot.
		/// </summary>
		private int iCustomerTextCount = 0;

		#endregion Header properties

		#endregion Properties
		#region Constructors
		/// <summary>
		/// Constructor for the header view of the Value Analysis schema editor
		/// </summary>
		/// <param name="keyHeader">Header of the page</param>
		/// <param name="queryList">Query items of the schema</param>
		/// <param name="settings">Settings of the Value Analysis</param>
		/// <param name="header">Header template being edited</param>
		public TalvedexVA_Category_PageHeaderViewModel(string keyHeader, ObservableCollection<TalvedexValueAnalysisQuery> queryList, TalvedexValueAnalysisSettings settings, TalvedexValueAnalysisHeader header)
		{
			this._header = keyHeader;
			this.QueryList = queryList;
			this.Settings = settings;
			this.Headers = header;

			this.AddItemName = new RelayCommand<object>(this.ExecuteAddItemName, this.CanExecuteAddItemName);
			this.AddItemContent = new RelayCommand<object>(this.ExecuteAddItemContent, this.CanExecuteAddItemContent);
			this.NewLine = new RelayCommand<object>(this.ExecuteNewLine);
			this.ClearText = new RelayCommand<object>(this.ExecuteClearText);
			this.AddCustomerText = new RelayCommand<object>(this.ExecuteAddCustomerText, this.CanExecuteAddCustomerText);

			// One SubjectNameItem is built per distinct subject name, each holding a
			// SchemaNameItem for every query item of that subject.
			string[] vSubject = this.QueryList.Select(y => y.SSubjectName).Distinct().ToArray();

			for (int iSubject = 0; iSubject < vSubject.Length; iSubject++)
			{
				var name = vSubject[iSubject];

				var subjectNameItem = new SubjectNameItem
				{
					SubjectNameText = name
				};

				// The three arrays use the same filter over the same list, so index j points to
				// the same query item in each and the arrays can be zipped by position.
				string[] vSchemaNameText = this.QueryList.Where(i => i.SSubjectName == name).Select(y => y.SSchemaName).ToArray();
				string[] vSchemaValue = this.QueryList.Where(i => i.SSubjectName == name).Select(y => y.SSchemaValue).ToArray();
				int[] vSchemaID = this.QueryList.Where(i => i.SSubjectName == name).Select(y => y.LSchemaID).ToArray();

				for (int j = 0; j < vSchemaNameText.Length; j++)
				{
					var schemaItem = new SchemaNameItem
					{
						Name = vSchemaNameText[j],
                        Value = vSchemaValue[j],
						SchemaID = vSchemaID[j]
					};

					subjectNameItem.SchemaNames.Add(schemaItem);
				}

				_subjectNames.Add(subjectNameItem);
			}

			// The last customer-text slot, when it is not empty, prefills the customer-text input.
			if (Headers.asCustomerText[Headers.asCustomerText.GetUpperBound(0)] != "")
			{
				this.sCustomerText = Headers.asCustomerText[Headers.asCustomerText.GetUpperBound(0)];
			}

			SampleText = CreateSampleText(this.Headers.PsHeader, this.Headers.asCustomerText);
		}

		#endregion Constructors

		#region Context Menu
		public RelayCommand<object> AddItemName { get; set; }

		/// <summary>
		/// Execution of AddItemName command
		/// </summary>
		/// <param name="obj"></param>
		public void ExecuteAddItemName(object obj)
		{
			string sValue = "";

			foreach (var subject in this.SubjectNames)
			{
				// The first subject that holds a selected schema item wins, and only its first
				// selected item is used.
				var objClickedItem = subject.SchemaNames.Where(i => i.IsSelected).FirstOrDefault();

				if (objClickedItem != null)
				{
					sValue = objClickedItem.SchemaID.ToString();
					string sChange = objClickedItem.Name;

					break;
				}
			}
			
			// Tokens are joined by commas, and the first token gets no leading comma, so the Split
			// in CreateSampleText yields no empty token; a bare ID renders as the schema name with
			// a colon.
			if (Headers.PsHeader == "")
            {
				Headers.PsHeader = sValue;
			}
            else
            {
				Headers.PsHeader = Headers.PsHeader + "," + sValue;
			}

			SampleText = CreateSampleText(this.Headers.PsHeader, this.Headers.asCustomerText);
		}

		/// <summary>
		/// To check whether the AddItemName can be executed or not.
		/// </summary>
		/// <param name="obj">object</param>
		/// <returns>bool</returns>
		private bool CanExecuteAddItemName(object obj)
        {
			// Enabled while any schema item in any subject is selected, which keeps the execute
			// method from appending an empty ID token.
			foreach (var subject in this.SubjectNames)
			{
				if (subject.SchemaNames.Any(i => i.IsSelected))
				{
					return true;
				}
			}

			return false;
		}

		public RelayCommand<object> AddItemContent { get; set; }

		public void ExecuteAddItemContent(object obj)
		{
			string sValue = "";

			foreach (var subject in this.SubjectNames)
			{
				var objClickedItem = subject.SchemaNames.Where(i => i.IsSelected).FirstOrDefault();

				if (objClickedItem != null)
				{
					sValue = objClickedItem.SchemaID.ToString();
					string sChange = objClickedItem.Value;

					break;
				}
			}

			// Braces mark the token as the schema value rather than its name, so ID 7 adds {7}.
			if (Headers.PsHeader == "")
			{
				Headers.PsHeader = "{" + sValue + "}";
			}
			else
			{
				Headers.PsHeader = Headers.PsHeader + ",{" + sValue + "}";
			}

			SampleText = CreateSampleText(this.Headers.PsHeader, this.Headers.asCustomerText);
		}

		/// <summary>
		/// To check whether the AddItemContent can be executed or not.
		/// </summary>
		/// <param name="obj">object</param>
		/// <returns>bool</returns>
		private bool CanExecuteAddItemContent(object obj)
		{
			foreach (var subject in this.SubjectNames)
			{
				if (subject.SchemaNames.Any(i => i.IsSelected))
				{
					return true;
				}
			}

			return false;
		}

		public RelayCommand<object> NewLine { get; set; }

		public void ExecuteNewLine(object obj)
		{
			if (Headers.PsHeader == "")
			{
				// {-1} is the line-break token that CreateSampleText renders as a pilcrow followed
				// by a newline.
				Headers.PsHeader = "{-1}";
			}
			else
			{
				Headers.PsHeader = Headers.PsHeader + ",{-1}";
			}
			SampleText = CreateSampleText(this.Headers.PsHeader, this.Headers.asCustomerText);
		}

		public RelayCommand<object> ClearText { get; set; }

		public void ExecuteClearText(object obj)
		{
			// Only the template is cleared and the stored customer texts stay; the preview becomes
			// empty because "".Split gives one empty token, which matches no schema ID.
			Headers.PsHeader = "";
			SampleText = CreateSampleText(this.Headers.PsHeader, this.Headers.asCustomerText);
		}

		private string _SampleText;
		public string SampleText
		{
			get { return _SampleText; }
			set
			{
				_SampleText = value;
				this.OnPropertyChanged(nameof(SampleText));
			}
		}

		private string _sCustomerText;
		public string sCustomerText
		{
			get { return _sCustomerText; }
			set
			{
				_sCustomerText = value;
				this.OnPropertyChanged("sCustomerChanged");
			}
		}

		public RelayCommand<object> AddCustomerText { get; set; }

        /// <summary>
        /// Execution of AddCustomerText command
        /// </summary>
        /// <param name="obj"></param>
        public void ExecuteAddCustomerText(object obj)
        {
            // Reads the counter left by the last render, before the render below resets it, so the
            // new text fills the slot that the appended {-2} token will consume; with two {-2}
            // tokens already filled, the text goes to index 2.
            Headers.AddCustomerText(iCustomerTextCount, this.sCustomerText);

            if (Headers.PsHeader == "")
            {
                Headers.PsHeader = "{-2}";
            }
            else
            {
                Headers.PsHeader = Headers.PsHeader + ",{-2}";
            }
            
            SampleText = CreateSampleText(this.Headers.PsHeader, this.Headers.asCustomerText);
        }

        /// <summary>
        /// To check whether the AddCustomerText can be executed or not.
        /// </summary>
        /// <param name="obj">object</param>
        /// <returns>bool</returns>
        private bool CanExecuteAddCustomerText(object obj)
        {
            // Enabled only while the input holds non-empty text.
            if (this.sCustomerText != "" && this.sCustomerText != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

		#region SampleText Text
		/// <summary>
		/// Builds the preview by walking the tokens in order and joining the pieces with one space,
		/// with no space right after a line break. Unknown IDs and surplus {-2} tokens add nothing.
		/// Example: with ID 5 named Colour and valued Red, and asCustomerText {"Hi"}, the template
		/// 5,{5},{-1},{-2} gives "Colour: Red¶\nHi".
		/// </summary>
		private string CreateSampleText(string template, string[] asCustomerText)
		{
			string result = "";
			string[] itemsIndefaultOrder = template.Split(',');

			iCustomerTextCount = 0;

			foreach (string item in itemsIndefaultOrder)
			{
				switch (item)
				{
					// Customer texts are used in array order, one per token; once the array is
					// used up, later {-2} tokens are skipped.
					case "{-2}":
						// customer text
						if (iCustomerTextCount > asCustomerText.GetUpperBound(0))
						{
							//has no more customer text to process
							continue;
						}
						if (result == "")
						{
							result = asCustomerText[iCustomerTextCount];
						}
						else
						{
							// No space is added after a line break, so the text starts the new
							// line.
							if (result.EndsWith("\n"))
							{
								result += asCustomerText[iCustomerTextCount];
							}
							else
							{
								result = result + " " + asCustomerText[iCustomerTextCount];
							}
						}
						iCustomerTextCount++;
						continue;
					case "{-1}":
						// line break
						result = result + (char)0x00B6 + "\n";
						continue;
				}

				if (item.StartsWith("{"))
				{
					// schema value
					string sTemp;
					if (item.EndsWith("}"))
					{
						// {12} becomes 12; a token that lacks the closing brace, such as {12,
						// still yields 12.
						sTemp = item.Substring(1, (item.Length - 2));
					}
					else
					{
						sTemp = item.Substring(1);
					}

					// Matched on the string form of the ID against the first query item with that
					// ID; when nothing matches, the token adds nothing.
					var objSchemaItem = this.QueryList.Where(i => i.LSchemaID.ToString() == sTemp).FirstOrDefault();

					if (objSchemaItem != null)
					{
						if (result == "")
						{
							result = objSchemaItem.SSchemaValue;
						}
						else
						{
							// True when result ends in a newline character, which happens right
							// after a {-1} token, so no space is inserted.
							if (result.TrimEnd(System.Environment.NewLine.ToCharArray()) != result)
							{
								result += objSchemaItem.SSchemaValue;
							}
							else
							{
								result = result + " " + objSchemaItem.SSchemaValue;
							}
						}
					}
				}
				else
				{
					// schema name
					var objSchemaItem = this.QueryList.Where(i => i.LSchemaID.ToString() == item).FirstOrDefault();

					// Bare IDs render as the schema name plus a colon, using the same spacing rule
					// as values.
					if (objSchemaItem != null)
					{
						if (result == "")
						{
							result =  objSchemaItem.SSchemaName + ":";
						}
						else
						{
							if (result.TrimEnd(System.Environment.NewLine.ToCharArray()) != result)
							{
								result = result + objSchemaItem.SSchemaName + ":";
							}
							else
							{
								result = result + " " + objSchemaItem.SSchemaName + ":";
							}
						}
					}
				}
			}

			return result;
		}
		#endregion SampleText Text

		#region Header functionalities
		public ObservableCollection<SubjectNameItem> SubjectNames
		{
			get
			{
				return _subjectNames;
			}
		}

		private ObservableCollection<SchemaNameItem> _schemaNames = new ObservableCollection<SchemaNameItem>();

		public ObservableCollection<SchemaNameItem> SchemaNames
		{
			get
			{
				return _schemaNames;
			}
		}

		/// <summary>
		/// Should return true when all properties are valid.
		/// </summary>
		/// <returns>bool</returns>
		public override bool IsValid()
		{
			return true;
		}
		#endregion Header functionalities
	}
}
