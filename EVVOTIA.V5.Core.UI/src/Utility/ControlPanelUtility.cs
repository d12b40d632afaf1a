/*
 * Static helpers that fill the control panel's choice lists. Currencies are read from CURRENCY.XLS
 * through an Excel instance the caller supplies. Database names and descriptions come from a
 * database manager, and date and price formats come from system configuration sections. When an
 * input is missing, each helper returns an empty list rather than null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EVVOTIA.V5.Core.Api.Interface;
using Microsoft.Office.Interop.Excel;
using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.Shared.UI.Styles.Configuration;
using System.Configuration;
using System.Globalization;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Core.UI.Utility
{
    public static class ControlPanelUtility
    {
        // loading data from curency table from meta
        public static List<CurrencyNames> GetCurrenciesFromCurrencyManager(string supportsFilePath, Application excelApp)
        {
            List<CurrencyNames> listCurrencies = new List<CurrencyNames>();
            listCurrencies.Clear();

            if (File.Exists(supportsFilePath + "CURRENCY.XLS") && excelApp != null)
            {
                string pathfilename = supportsFilePath + "CURRENCY.XLS";

                // The caller's alert and screen-update settings are saved here so the finally
                // block can restore them on the Excel instance it still owns.
                bool DispAlert = excelApp.DisplayAlerts;
                bool ScrUpd = excelApp.ScreenUpdating;

                // Turned off so that opening the workbook does not raise prompts or redraw the
                // screen.
                excelApp.DisplayAlerts = false;
                excelApp.ScreenUpdating = false;

                Workbook xlWorkBook = excelApp.Workbooks.Open(pathfilename, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                // The try starts after the open succeeds, so the workbook is closed and settings
                // restored even if reading a cell throws.
                try
                {
                Worksheet workSheet = xlWorkBook.Worksheets[1] as Worksheet;

                Range rg = workSheet.UsedRange;

                // The first entry stands for the native currency: its code and name both take the
                // translated "KeyOriginal" text, and its currency code is "NTV".
                CurrencyNames cur = new CurrencyNames();

                cur.CountryCode = LanguageManager.GetLanguageString("KeyOriginal");
                cur.CountryName = LanguageManager.GetLanguageString("KeyOriginal");
                cur.CurrencyCode = "NTV";

                listCurrencies.Add(cur);

                // Data starts at row 3 of the used range. Column 5 gives the country code, column
                // 1 the name and column 2 the currency code. An empty cell reads as "", and a row
                // without a currency code, such as a blank one, is left out.
                for (int i = 3; i <= rg.Rows.Count; i++)
                {
                    CurrencyNames currentCountry = new CurrencyNames();

                    string value = System.Convert.ToString((rg.Cells[i, 5] as Range).Value2);
                    // A country code of "ECU", in any letter case, is stored as "ES".
                    if (value.ToUpper() == "ECU") value = "ES";
                    currentCountry.CountryCode = value;

                    currentCountry.CountryName = System.Convert.ToString((rg.Cells[i, 1] as Range).Value2);
                    currentCountry.CurrencyCode = System.Convert.ToString((rg.Cells[i, 2] as Range).Value2);

                    if (currentCountry.CurrencyCode.Length > 0) listCurrencies.Add(currentCountry);
                }
                }
                finally
                {
                // The workbook is closed without saving, and then the two saved Excel settings are
                // put back.
                xlWorkBook.Close(false, Missing.Value, Missing.Value);
                excelApp.DisplayAlerts = DispAlert;
                excelApp.ScreenUpdating = ScrUpd;
                }
            }

            return listCurrencies;
        }
        
        public static List<string> GetAvailableDBs(IDatabaseManager dbMgr)  
        {
            List<string> retList = new List<string>();
            if (dbMgr != null)
            {
                // Sorted by description, the same as GetAvailableDescriptions, so index i in both
                // lists refers to the same database.
                IEnumerable<IDatabase> databases = dbMgr.GetDatabases().OrderBy(d => d.Description);
                foreach (IDatabase db in databases)
                {
                    retList.Add(db.Name);
                }
            }
            return retList;
        }

        /// <summary>
        /// Returns descriptions in the same order as the names from GetAvailableDBs. An empty list
        /// is returned when dbMgr is null.
        /// </summary>
        public static List<string> GetAvailableDBdescriptions(IDatabaseManager dbMgr)
        {
            List<string> retList = new List<string>();
            if (dbMgr != null)
            {
                IEnumerable<IDatabase> databases = dbMgr.GetDatabases().OrderBy(d => d.Description);
                foreach (IDatabase db in databases)
                {
                    retList.Add(db.Description);
                }
            }
            return retList;
        }

        /// <summary>
        /// The current culture's short and long date patterns come first, lowercased. They are
        /// followed by the configured "dateFormats" entries as written. If the section is absent,
        /// an empty default section is used, so only the two culture patterns are returned.
        /// </summary>
        public static List<string> GetAvailableDateFormats()
        {
            List<string> dfList = new List<string>();

            DateFormatConfigurationSection dateFormatsSection;

            Configuration config = ConfigurationSystem.GetSystemConfiguration();

            dateFormatsSection = (DateFormatConfigurationSection)config.GetSection("dateFormats");
            if (dateFormatsSection == null)
            {
                dateFormatsSection = new DateFormatConfigurationSection();
            }

            // The culture patterns are always present, so the list has at least two entries even
            // without configuration.
            dfList.Add(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.ToString().ToLower());
            dfList.Add(CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern.ToString().ToLower());

            foreach (DateFormatConfigurationElement item in dateFormatsSection.DateFormat)
            {
                dfList.Add(item.Format);
            }

            return dfList;
        }

        /// <summary>
        /// Lists the formats from the "priceFormats" configuration section in their configured
        /// order. An empty list is returned when the section is absent, because an empty default
        /// section stands in for it.
        /// </summary>
        public static List<string> GetAvailablePriceFormats()
        {
            List<string> priceFormatsList = new List<string>();

            PriceFormatConfigurationSection priceFormatsSection;
            Configuration config = ConfigurationSystem.GetSystemConfiguration();

            priceFormatsSection = (PriceFormatConfigurationSection)config.GetSection("priceFormats");
            if (priceFormatsSection == null)
            {
                priceFormatsSection = new PriceFormatConfigurationSection();
            }

            foreach (PriceFormatConfigurationElement item in priceFormatsSection.PriceFormat)
            {
                priceFormatsList.Add(item.Format);
            }
            
            return priceFormatsList;
        }
    }

    /// <summary>
    /// A plain data holder for one currency row, with public fields filled by
    /// GetCurrenciesFromCurrencyManager.
    /// </summary>
    public class CurrencyNames
    {
        public string CountryCode;
        public string CountryName;
        public string CurrencyCode;
    }
}
