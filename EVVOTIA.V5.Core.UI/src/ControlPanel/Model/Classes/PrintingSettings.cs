/*
 * Loads and saves the six report header and footer texts, and builds printing codes from the style
 * codes listed in the "printingCodes" configuration section. GetAllStyleCodes fills the
 * translation-to-id map, and the style code setters look up the selected text's numeric id there.
 * That id then picks the parameter label, the parameter choices and the placeholder that
 * GetHeaderStylePrintingCode or GetFooterStylePrintingCode replaces. GetAllStyleCodes must
 * therefore run before any style code is read or set. LoadSettings strips the section prefixes
 * that SaveSettings adds to headers and also reads the licence number shown by GetFooterLicence.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Shared.Settings;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using EVVOTIA.V5.Shared.Configuration;
using log4net;
using EVVOTIA.V5.Shared.UI.Styles.Configuration;
using System.Drawing;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
	/// <summary>
	/// Edits report header/footer text and style codes. Each text is stored as numbered lines in
	/// the "Output" user settings: Entry, Entry1, Entry2 and so on, ending at the first empty
	/// entry.
	/// </summary>
	public class PrintingSettings : SettingsBase, IPrintingSettings
	{
        protected static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Numeric ids of the selected header and footer styles. They stay 0 until a style code is
        /// set, and 0 matches no switch case, so the label is empty, the parameter list is empty
        /// and no placeholder is replaced.
        /// </summary>
        private int iSelectedHeaderStyleCode;
        private int iSelectedFooterStyleCode;

        /// <summary>
        /// Maps a style's display translation to its configured id. Only GetAllStyleCodes fills it
        /// and nothing clears it, so calling that method again only adds translations not already
        /// present.
        /// </summary>
        private Dictionary<string, int> dictPrintingCodeID;

        private string LicenceNumber;

        /// <summary>
        /// Starts with no style selected and an empty map. Nothing is read from configuration or
        /// user settings until GetAllStyleCodes or LoadSettings is called.
        /// </summary>
        public PrintingSettings(IJATOSettingsProvider provider, bool excelRunning)
            : base(provider, excelRunning)
		{
            iSelectedHeaderStyleCode = 0;
            iSelectedFooterStyleCode = 0;
            dictPrintingCodeID = new Dictionary<string, int>();
		}
        private string _getHeaderLabelDesc;
        /// <summary>
        /// The setter ignores the assigned value and recomputes the label from the current header
        /// style code, so assigning anything refreshes it.
        /// </summary>
        public string GetHeaderLabelDesc
        {
            get { return _getHeaderLabelDesc; }
            set {
                _getHeaderLabelDesc = SetNumberLabelDescriptiom(iSelectedHeaderStyleCode); 
            }
        }

        private string _getFooterLabelDesc;
        /// <summary>
        /// Footer counterpart of GetHeaderLabelDesc. The assigned value is ignored and the label is
        /// recomputed from iSelectedFooterStyleCode.
        /// </summary>
        public string GetFooterLabelDesc
        {
            get { return _getFooterLabelDesc; }
            set {
                _getFooterLabelDesc = SetNumberLabelDescriptiom(iSelectedFooterStyleCode); 
            }
        }

        /// <summary>
        /// Style codes 12/13 take a number, 15 a font name and 16 a font size. Other codes have no
        /// parameter and give an empty label.
        /// </summary>
        private string SetNumberLabelDescriptiom(int SelectedHeaderFooterStyleCode)
        {
            string GetNumberLabelString = string.Empty;
            switch (SelectedHeaderFooterStyleCode)
            {
                case 12:
                case 13:
                    GetNumberLabelString = EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyNumber");
                    break;
                case 15:
                    GetNumberLabelString = EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyFontName");
                    break;
                case 16:
                    GetNumberLabelString = EVVOTIA.V5.Shared.UI.Languages.LanguageManager.GetLanguageString("KeyFontSize");
                    break;
                default:
                    break;
            }
            return GetNumberLabelString;
        }
        
        public string GetFooterLicence
        {
            get
            {
                // LicenceNumber is only set by LoadSettings. Before that, this yields "()".
                return "(" + LicenceNumber + ")";
            }
        }

        public string LeftHeader { get; set; }
        public string CentreHeader { get; set; }
        public string RightHeader { get; set; }

        public string LeftFooter { get; set; }
        public string CentreFooter { get; set; }
        public string RightFooter { get; set; }

        /// <summary>
        /// Also fills the translation-to-id map that the style code setters index into. It must run
        /// before a style code is read or set, or the setter's dictionary lookup throws. Duplicate
        /// translations keep the first id.
        /// </summary>
        public List<string> GetAllStyleCodes()
        {
            List<string> styleCodes = new List<string>();
            System.Configuration.Configuration fileconfig = ConfigurationSystem.GetSystemConfiguration();
            // The cast applies before ??, so a missing section becomes null and is replaced by an
            // empty section. Nothing is then added to the map, and the selected style codes stay
            // null.
            PrintingCodeConfigurationSection printCodes = (PrintingCodeConfigurationSection)fileconfig.GetSection("printingCodes") ?? new PrintingCodeConfigurationSection();
            
            foreach (PrintingCodeConfigurationElement printCode in printCodes.PrintCode)
            {
                // The returned list still receives a duplicate translation, so the same text can
                // appear twice while both entries resolve to the first id.
                if (!dictPrintingCodeID.ContainsKey(printCode.Translation))
                    dictPrintingCodeID.Add(printCode.Translation, printCode.Id);
                styleCodes.Add(printCode.Translation);
            }

            return styleCodes;
        }

        private string _selectedHdrStyleCode;
        public string SelectedHeaderStyleCode
        {
            get
            {
                // On first read, defaults to the first configured style code. An empty map leaves
                // this null.
                if (_selectedHdrStyleCode == null)
                {
                    // On an empty dictionary FirstOrDefault returns a default pair whose Key is
                    // null, and the null check below relies on that.
                    KeyValuePair<string,int> firstVal = dictPrintingCodeID.FirstOrDefault();
                    if (firstVal.Key != null)
                    {
                        // This assigns through the property rather than the field so that
                        // iSelectedHeaderStyleCode is updated together with the text.
                        SelectedHeaderStyleCode = dictPrintingCodeID.First().Key;
                    }
                }

                return _selectedHdrStyleCode;
            }
            set
            {
                _selectedHdrStyleCode = value;
                // The text is stored before the lookup, so a value missing from the map throws
                // KeyNotFoundException after _selectedHdrStyleCode has already changed, while the
                // id keeps its old value.
                iSelectedHeaderStyleCode = dictPrintingCodeID[_selectedHdrStyleCode];
            }
        }

        /// <summary>
        /// Takes the code of the last config entry whose translation matches, then substitutes the
        /// selected parameter into its placeholder. The parameter used must match the style code,
        /// as in GetAllListOfNumbers.
        /// </summary>
        public string GetHeaderStylePrintingCode
        {
            get
            {
                string GetHeaderStylePrintingCode = string.Empty;
                // The configuration is read again on every get, and the result is not cached.
                System.Configuration.Configuration fileconfig = ConfigurationSystem.GetSystemConfiguration();
                PrintingCodeConfigurationSection printCodes = (PrintingCodeConfigurationSection)fileconfig.GetSection("printingCodes") ?? new PrintingCodeConfigurationSection();

                foreach (PrintingCodeConfigurationElement printCode in printCodes.PrintCode)
                {
                    // Reading SelectedHeaderStyleCode here can itself select the default first
                    // style code.
                    if (printCode.Translation == SelectedHeaderStyleCode)
                    {
                        GetHeaderStylePrintingCode = printCode.Code;
                    }
                }
                // The case is chosen by the numeric id, not by the text. For example, with style
                // 16 and SelectedHeaderNumber "12", every "[FontSize]" in the code becomes "12".
                // If SelectedHeaderNumber is null, String.Replace removes the placeholder instead.
                switch (iSelectedHeaderStyleCode)
                {
                    case 12:
                    case 13:
                        GetHeaderStylePrintingCode = GetHeaderStylePrintingCode.Replace("[Number]", SelectedHeaderNumber);
                        break;
                    case 15:
                        GetHeaderStylePrintingCode = GetHeaderStylePrintingCode.Replace("[FontName]", SelectedHeaderNumber);
                        break;
                    case 16:
                        GetHeaderStylePrintingCode = GetHeaderStylePrintingCode.Replace("[FontSize]", SelectedHeaderNumber);
                        break;
                    default:
                        break;
                }
                
                return GetHeaderStylePrintingCode;
            }
        }

        private string _selectedFtrStyleCode;

        /// <summary>
        /// Footer counterpart of SelectedHeaderStyleCode, with the same lazy default and the same
        /// lookup behaviour.
        /// </summary>
        public string SelectedFooterStyleCode
        {
            get
            {
                if (_selectedFtrStyleCode == null)
                {
                    KeyValuePair<string,int> firstVal = dictPrintingCodeID.FirstOrDefault();
                    if (firstVal.Key != null)
                    {
                        SelectedFooterStyleCode = dictPrintingCodeID.First().Key;
                    }
                }
                
                return _selectedFtrStyleCode;
            }
            set
            {
                _selectedFtrStyleCode = value;
                iSelectedFooterStyleCode = dictPrintingCodeID[_selectedFtrStyleCode];
            }
        }

        /// <summary>
        /// Mirror of GetHeaderStylePrintingCode that uses the footer selection and
        /// SelectedFooterNumber.
        /// </summary>
        public string GetFooterStylePrintingCode
        {
            get
            {
                string GetFooterStylePrintingCode = string.Empty;
                System.Configuration.Configuration fileconfig = ConfigurationSystem.GetSystemConfiguration();
                PrintingCodeConfigurationSection printCodes = (PrintingCodeConfigurationSection)fileconfig.GetSection("printingCodes") ?? new PrintingCodeConfigurationSection();

                foreach (PrintingCodeConfigurationElement printCode in printCodes.PrintCode)
                {
                    if (printCode.Translation == SelectedFooterStyleCode)
                    {
                        GetFooterStylePrintingCode = printCode.Code;
                    }
                }
                switch (iSelectedFooterStyleCode)
                {
                    case 12:
                    case 13:
                        GetFooterStylePrintingCode = GetFooterStylePrintingCode.Replace("[Number]", SelectedFooterNumber);
                        break;
                    case 15:
                        GetFooterStylePrintingCode = GetFooterStylePrintingCode.Replace("[FontName]", SelectedFooterNumber);
                        break;
                    case 16:
                        GetFooterStylePrintingCode = GetFooterStylePrintingCode.Replace("[FontSize]", SelectedFooterNumber);
                        break;
                    default:
                        break;
                }
                
                return GetFooterStylePrintingCode;
            }
        }

        /// <summary>
        /// The result depends on iSelectedHeaderStyleCode, so the header style must be set first.
        /// Otherwise this returns an empty list.
        /// </summary>
        public List<string> GetAllHeaderNumbers()
        {
            return GetAllListOfNumbers(iSelectedHeaderStyleCode);
        }

        public List<string> GetAllFooterNumbers()
        {
            return GetAllListOfNumbers(iSelectedFooterStyleCode);
        }

        /// <summary>
        /// Choices for the style's parameter: 1 to 499 for 12/13, installed font family names for
        /// 15, a fixed size list for 16, and an empty list otherwise.
        /// </summary>
        private List<string> GetAllListOfNumbers(int SelectedHeaderFooterCode)
        {
            List<string> strNumbers = new List<string>();
            switch (SelectedHeaderFooterCode)
            {
                case 12:
                case 13:
                    // The bound is exclusive, so this yields the 499 strings "1" through "499".
                    for (int i = 1; i < 500; i++)
                    {
                        strNumbers.Add(i.ToString());
                    }
                    break;
                case 15:
                    // The installed font families are enumerated on every call.
                    foreach (FontFamily font in System.Drawing.FontFamily.Families)
                    {
                        strNumbers.Add(font.Name);
                    }
                    break;
                case 16:
                    strNumbers.Add("8");
                    strNumbers.Add("9");
                    strNumbers.Add("10");
                    strNumbers.Add("11");
                    strNumbers.Add("12");
                    strNumbers.Add("14");
                    strNumbers.Add("16");
                    strNumbers.Add("18");
                    strNumbers.Add("20");
                    strNumbers.Add("22");
                    strNumbers.Add("24");
                    strNumbers.Add("26");
                    strNumbers.Add("28");
                    strNumbers.Add("36");
                    strNumbers.Add("48");
                    strNumbers.Add("72");
                    break;
            }
            return strNumbers;
        }

        /// <summary>
        /// The chosen parameter for the header style, taken from GetAllHeaderNumbers and
        /// substituted into GetHeaderStylePrintingCode.
        /// </summary>
        public string SelectedHeaderNumber
        {
            get;
            set;
        }

        public string SelectedFooterNumber
        {
            get;
            set;
        }

        public string HeaderStyleCode { get; set; }
        
        public string HeaderNumber { get; set; }

        public string FooterStyleCode { get; set; }
        public string FooterNumber { get; set; }

        
        /// <summary>
        /// After a save, the header properties keep their added prefixes in memory until
        /// LoadSettings strips them. A null footer throws inside SavePrintSettings, and the entries
        /// written before it stay written.
        /// </summary>
        public bool SaveSettings()
        {
            try
            {
                // The Excel section prefixes &L/&C/&R are added to headers before saving and
                // stripped again in LoadSettings. Footers are saved as entered, and a null header
                // throws here and makes the save return false.
                if (!LeftHeader.StartsWith("&L"))
                {
                    LeftHeader = "&L" + LeftHeader;
                }

                if (!CentreHeader.StartsWith("&C"))
                {
                    CentreHeader = "&C" + CentreHeader;
                }

                if (!RightHeader.StartsWith("&R"))
                {
                    RightHeader = "&R" + RightHeader;
                }

                // Each call clears the old numbered entries before writing the new ones, so
                // entries are rewritten even when the text is unchanged.
                SavePrintSettings(LeftHeader, @"LeftHeader");
                SavePrintSettings(CentreHeader, @"CentreHeader");
                SavePrintSettings(RightHeader, @"RightHeader");

                SavePrintSettings(LeftFooter, @"LeftFooter");
                SavePrintSettings(CentreFooter, @"CentreFooter");
                SavePrintSettings(RightFooter, @"RightFooter");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(@"Error Saving Header Printing Data", ex);
                return false;
            }
        }

        /// <summary>
        /// First blanks the existing numbered entries until one reads back empty, then writes one
        /// entry per line. Without the clearing, leftover lines from a longer previous text would
        /// be read back. Empty lines are left out, as an empty entry ends the sequence when it is
        /// read back.
        /// </summary>
        private void SavePrintSettings(string sPrint, string sEntry)
        {
            int i = 0;
            // This splits on '\n' only, and RemoveEmptyEntries drops blank lines. For example,
            // "A\n\nB" is stored as Entry "A" and Entry1 "B".
            string[] strArray = sPrint.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // Loads before blanking so the loop knows whether a further numbered entry exists.
            do
            {
                if (i == 0)
                {
                    // The first entry uses the bare name, such as "LeftHeader". Later entries
                    // append the index, such as "LeftHeader1" and "LeftHeader2".
                    sPrint = LoadUserSetting<string>(@"Output", sEntry, null);
                    SaveUserSetting<string>(@"Output", sEntry, @"");
                }
                else
                {
                    sPrint = LoadUserSetting<string>(@"Output", sEntry + i, null);
                    SaveUserSetting<string>(@"Output", sEntry + i, @"");
                }
                i++;
            }
            while (sPrint != @"");


            for (i = 0; i < strArray.Count(); i++)
            {
                if (i == 0)
                {
                    SaveUserSetting<string>(@"Output", sEntry, strArray[i]);
                }
                else
                {
                    SaveUserSetting<string>(@"Output", sEntry + i, strArray[i]);
                }
            }
        }

        public bool LoadSettings()
        {
            try
            {
                LeftHeader = GetPrintSettings(@"LeftHeader");
                CentreHeader = GetPrintSettings(@"CentreHeader");
                RightHeader = GetPrintSettings(@"RightHeader");

                // An empty header is saved as "&L" alone, so after stripping it reads back as "".
                if (LeftHeader.StartsWith("&L"))
                {
                    LeftHeader = LeftHeader.Substring(2);
                }

                if (CentreHeader.StartsWith("&C"))
                {
                    CentreHeader = CentreHeader.Substring(2);
                }

                if (RightHeader.StartsWith("&R"))
                {
                    RightHeader = RightHeader.Substring(2);
                }

                // Footers get no prefix on save, so none is stripped here.
                LeftFooter = GetPrintSettings(@"LeftFooter");
                CentreFooter = GetPrintSettings(@"CentreFooter");
                RightFooter = GetPrintSettings(@"RightFooter");

                // The licence number comes from the separate "Licence Control" section. Until this
                // line runs, GetFooterLicence shows "()".
                LicenceNumber = LoadUserSetting<string>(@"Licence Control", @"LicenceNo", null);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(@"Error Loading Printing Settings Data", ex);
                return false;
            }
        }

        /// <summary>
        /// Joins numbered entries with "\n" until the first empty one (a missing entry reads as "").
        /// </summary>
        private string GetPrintSettings(string sEntry)
        {
            // For example, Entry "A", Entry1 "B" and Entry2 "" give "A\nB". If Entry itself is
            // empty, the loop stops at once and returns "", even when Entry1 holds text.
            string sPrint;
            string sPrintReturn = String.Empty;
            int i = 0;
            do
            {
                if (i == 0)
                {
                    sPrint = LoadUserSetting<string>(@"Output", sEntry, null);
                }
                else
                {
                    sPrint = LoadUserSetting<string>(@"Output", sEntry + i, null);
                }
                // The first non-empty line is taken without a leading "\n", and each later line is
                // appended after one.
                if (i == 0 && sPrint != "")
                {
                    sPrintReturn = sPrint;
                }
                else
                {
                    if (sPrint != "")
                    {
                        sPrintReturn = sPrintReturn + "\n" + sPrint;
                    }
                }

                i++;
            }
            while (sPrint != "");

            return sPrintReturn;
        }
	}
}
