using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using DocService;
using log4net;
using Microsoft.Office.Core;
using EVVOTIA.V5.Shared.Configuration.System.Procedure;
using EVVOTIA.V5.Shared.Licencing;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.V5Monitor.Shared;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Languages;

namespace TalriVo
{
    /// <summary>
    ///   The object for implementing an Add-in.
    /// </summary>
    public partial class Connect : IRibbonExtensibility
    {
        #region Evvotia Translations

        private static readonly int _FUNCTIONALITY_REQUIRES_INCLUDINGOPTIONS_MESSAGEID = 61053;
        private static readonly int _OPTIONVIEWER_REQUIRES_INCLUDINGOPTIONS_MESSAGEID = 61047;

        private static readonly ILog _Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly IJATOSettingsProvider _EVVOTIASettings = new EVVOTIASettingsProvider();

        private static readonly ILicenceManager _licenceManager = new LicenceManager();

        private partial class EvvotiaCommands
        {
            private const string TranslationPrefix = "Key";
            /// <summary>
            /// This map is static, so every instance shares one set of command-to-menu mappings.
            /// </summary>
            private static Dictionary<string, MenuStrings> MapOfCommandsToMenuID = new Dictionary<string,MenuStrings>();
            
            // list of the commands
            private SortedList m_Commands;
            
            // constructor
            public EvvotiaCommands()
            {
                // Commands are keyed by name in a SortedList, so lookups are by command name and
                // adding the same name twice throws.
                m_Commands = new SortedList();
            }

            public void Add(string commandName, string functionName, string caption, string screenTip)
            {
                // Each entry is stored as a three-element array in the order function, caption,
                // screen tip; the getters below read those positions by index.
                this.m_Commands.Add(commandName, new string[] { functionName, caption,  screenTip });
            }

            public void Add(string commandName, string functionName)
            {
                this.Add(commandName, functionName, null, null);
            }

            public static MenuStrings GetMenuID(string CommandName)
            {
                
                MenuStrings menuTypeID = MenuStrings.NULL;
                // The lookup result is whatever TryGetValue leaves in the out variable, so on a
                // miss the initial value above is not what gets returned.
                Connect.EvvotiaCommands.MapOfCommandsToMenuID.TryGetValue(CommandName, out menuTypeID);
                return menuTypeID;
            }

            public string GetFunction(string commandName)
            {
                // There is no presence check here: a name that was never added makes the indexer
                // return null and the array access then throws.
                return ((string[])this.m_Commands[commandName])[0];
            }

            public string GetCaption(string commandName)
            {
                var caption = ((string[])this.m_Commands[commandName])[1];
                // Captions beginning with the translation prefix are language keys and get
                // resolved at call time; any other caption is shown as stored.
                if (caption != null && caption.StartsWith(TranslationPrefix))
                {
                    return LanguageManager.GetLanguageString(caption);
                }
                return caption;
            }

            public string GetScreenTip(string commandName)
            {
                // An unknown command yields an empty screen tip instead of throwing, unlike
                // GetFunction and GetCaption.
                var screenTip = this.m_Commands.Contains(commandName) ? ((string[])this.m_Commands[commandName])[2] : "";
                if (screenTip != null && screenTip.StartsWith(TranslationPrefix))
                {
                    return LanguageManager.GetLanguageString(screenTip);
                }
                return screenTip;
            }
        }

        #endregion //Evvotia Translations

        #region "Evvotia Ributton Bar Menu XML"
        
        /// <summary>
        /// Ribbon getContent callback. Any exception is shown to the user, and the method then
        /// returns whatever XML was built so far, which may be an incomplete menu.
        /// </summary>
        public string EvvotiaAddInGetEvvotiaLicensingDropdownContent(IRibbonControl control)
        {
            StringBuilder xml = new StringBuilder();
            try
            {
                xml.Append("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");
                xml.Append("<menuSeparator id=\"separator1\"/>");
                xml.Append("<button id=\"EvvotiaInstallLicence\" image=\"licence\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                xml.Append("<button id=\"EvvotiaManualValidateLicence\" image=\"licence\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                // This button alone asks the ribbon for an enabled state, so
                // EvvotiaAddInGetEnabled decides whether a licence request can be made.
                xml.Append("<button id=\"EvvotiaRequestLicence\" image=\"licence\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\" getEnabled=\"EvvotiaAddInGetEnabled\"/>");
                xml.Append("</menu>");
            }
            catch (Exception ex )
            {
                MessageBox.Show(ex.ToString(), "EvvotiaAddInGetEvvotiaLicensingDropdownContent",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return xml.ToString(); 
        }

        public string EvvotiaAddInGetEvvotiaV5MonitorDropdownContent(IRibbonControl control)
        {
            StringBuilder xml = new StringBuilder();
            try
            {
                xml.Append("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");
                xml.Append("<menuSeparator id=\"separator1\"/>");
                xml.Append("<button id=\"EvvotiaShowNotification\" image=\"v5monitor\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                xml.Append("<button id=\"EvvotiaExportNotification\" image=\"v5monitor\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                xml.Append("</menu>");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "EvvotiaAddInGetEvvotiaV5MonitorDropdownContent",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return xml.ToString();
        }

        public string EvvotiaAddInGetEvvotiaHelpDropdownContent(IRibbonControl control)
        {
            StringBuilder xml = new StringBuilder();
            try
            {
                xml.Append("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");
                xml.Append("<menuSeparator id=\"separator1\"/>");
                xml.Append("<button id=\"EvvotiaUserManual\" image=\"manual\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                xml.Append("<button id=\"EvvotiaSearchKnowledge\" image=\"knowledgelines\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                xml.Append("<button id=\"EvvotiaOpenSupportCase\" image=\"jade\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                xml.Append("<button id=\"EvvotiaAbout\" image=\"about\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                xml.Append("</menu>");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "EvvotiaAddInGetEvvotiaHelpDropdownContent",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return xml.ToString();
        }

        public string EvvotiaAddInGetVFReportMenuDropdownContent(IRibbonControl control)
        {
            StringBuilder xml = new StringBuilder();
            ErrorCodes getFileResult = ErrorCodes.NoAccess;
            // The counter starts at 1 because separator1 is always written first, and every later
            // separator takes the next number so that ids stay unique within the menu.
            int sep = 1;
            string lastExt = null;
            string ext;

            // try to retrieve VFRs from server with wait cursor

            using (new WaitCursor())
            {
                // The server fetch runs under the wait cursor. Access failures are only reported
                // as notifications here and do not stop the menu from being built.
                getFileResult = _vfReportManager.GetVfrFiles();
                
                switch (getFileResult)
                {
                    case ErrorCodes.AccessDenied:
                        EVVOTIA.V5.V5Monitor.Shared.Client.Send(61026, new object[] { _licenceNr }, NotificationType.Error, NotificationSource.V5Monitor, string.Empty, _licenceNr);
                        break;

                    case ErrorCodes.NoAccess:
                        var reportServerName = string.Empty;
                        try
                        {
                            // The notification shows only the host part of the endpoint. If the
                            // endpoint is not a valid URI, the raw endpoint string is shown
                            // instead.
                            reportServerName = new System.Uri(_vfReportManager.VFReportEndpoint).Host;
                        }
                        catch
                        {
                            reportServerName = _vfReportManager.VFReportEndpoint;
                        }
                        EVVOTIA.V5.V5Monitor.Shared.Client.Send(61025, new object[] { reportServerName }, NotificationType.Error, NotificationSource.V5Monitor, string.Empty, _licenceNr); break;
                }

                // This call overwrites the server result, so whether the menu gets built depends
                // only on the cached files, even when the server could not be reached.
                getFileResult = _vfReportManager.GetCachedVfrFiles();
            }

            // If the cache is unavailable, the callback returns an empty string and no menu XML is
            // produced.
            if (getFileResult == ErrorCodes.Success)
            {
                try
                {
                    xml.Append("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");
                    xml.Append("<menuSeparator id=\"separator1\"/>");

                    // Sorting by extension groups files of the same type, so a separator is only
                    // needed where the extension changes. For example, .pdf, .pdf, .xlsx produces
                    // separator2 before the .xlsx entry and separator3 before the help button.
                    foreach (RemoteFile f in _vfReportManager.VfrFiles.Values.OrderBy(r => Path.GetExtension(r.FileName)))
                    {
                        ext = Path.GetExtension(f.FileName);

                        // The null check keeps a separator from appearing before the first file.
                        if (null != lastExt && lastExt != ext)
                        {
                            sep++;
                            xml.Append("<menuSeparator id=\"separator" + sep + "\"/>");
                        }
                        lastExt = ext;

                        // First pick up whether it's pdf, in which case set 
                        // the standard icon to be the PDF icon as the basis.
                        string icon = "volumesforecast";
                        // The PDF icon is chosen first only as a base; the cached, forbidden and
                        // new checks below may replace it.
                        if (ext == ".pdf")
                            icon = "pdficon";

                        // Then pick up cached/forbidden files; these take precedence
                        // over new, since they can never be new.
                        if (f.Cached)
                            icon = "cached";
                        else if (!f.Accessible)
                            icon = "forbidden";
                        // Finally the rest of the files: new (so say), or PDF 
                        // versions of ordinary ones
                        
                        else if (f.New)
                        {
                            if (ext == ".pdf")
                                icon = "pdficon_new";
                            else
                                icon = "volumesforecast_new";
                        }

                        // Add to the menu with the right icon
                        AddVFReportButtonXML(xml, f.DisplayName, icon);
                    }
                    // The help button always gets its own trailing separator, even when the list
                    // contains a single file group.
                    sep++;
                    xml.Append("<menuSeparator id=\"separator" + sep + "\"/>");
                    // The catch below reports the failure under a different method name than this
                    // one.
                    AddButtonXML(xml, "EvvotiaVFReportHelp", "volumesforecast_help");                    
                    xml.Append("</menu>");
                    
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString(), "EvvotiaAddInGetEvvotiaManageDropdownContent",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            return xml.ToString();
        }

        public string EvvotiaAddInGetEvvotiaModeDropdownContent(IRibbonControl control)
        {
            StringBuilder xml = new StringBuilder();
            try
            {
                xml.Append("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");
                xml.Append("<menuSeparator id=\"separator1\"/>");
                // These checkboxes use EvvotiaAddInCommand2, and their checked state comes from
                // EvvotiaAddInGetPressed rather than from the XML.
                xml.Append("<checkBox id=\"EvvotiaNormalMode\" onAction=\"EvvotiaAddInCommand2\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\" getPressed=\"EvvotiaAddInGetPressed\"/>");
                xml.Append("<checkBox id=\"EvvotiaCompareMode\" onAction=\"EvvotiaAddInCommand2\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\" getPressed=\"EvvotiaAddInGetPressed\"/>");
                xml.Append("<checkBox id=\"EvvotiaExceptionMode\" onAction=\"EvvotiaAddInCommand2\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\" getPressed=\"EvvotiaAddInGetPressed\"/>");
                xml.Append("</menu>");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "EvvotiaAddInGetEvvotiaModeDropdownContent",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return xml.ToString();
        }

        public string EvvotiaAddInGetEvvotiaOutputDropdownContent(IRibbonControl control)
        {
            StringBuilder xml = new StringBuilder();
            try
            {
                xml.Append("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");
                xml.Append("<menuSeparator id=\"separator1\"/>");
                xml.Append("<checkBox id=\"EvvotiaHorizontal\" onAction=\"EvvotiaAddInCommand2\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\" getPressed=\"EvvotiaAddInGetPressed\"/>");
                xml.Append("<checkBox id=\"EvvotiaVertical\" onAction=\"EvvotiaAddInCommand2\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\" getPressed=\"EvvotiaAddInGetPressed\"/>");
                xml.Append("</menu>");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "EvvotiaAddInGetEvvotiaOutputDropdownContent",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return xml.ToString();
        }

        public string EvvotiaAddInGetEvvotiaOutlineDropdownContent(IRibbonControl control)
        {
            StringBuilder xml = new StringBuilder();
            try
            {
                xml.Append("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");
                xml.Append("<menuSeparator id=\"separator1\"/>");
                // The outline buttons have their own action callbacks instead of the shared
                // EvvotiaAddInCommand.
                xml.Append("<button id=\"EvvotiaShowOutline\" image=\"showoutline\" onAction=\"EvvotiaShowOutlineCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                xml.Append("<button id=\"EvvotiaHideOutline\" image=\"hideoutline\" onAction=\"EvvotiaHideOutlineCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                xml.Append("</menu>");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "EvvotiaAddInGetEvvotiaOutlineDropdownContent",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return xml.ToString();
        }

        public string EvvotiaAddInGetEvvotiaBasketDropdownContent(IRibbonControl control)
        {
            StringBuilder xml = new StringBuilder();
            try
            {
                xml.Append("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\" >");
                xml.Append("<menuSeparator id=\"separator1\"/>");
                xml.Append("<button id=\"EvvotiaKeepHighlighted\" image=\"keep\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                xml.Append("<button id=\"EvvotiaRemoveHighlighted\" image=\"remove\" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"/>");
                xml.Append("</menu>");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "EvvotiaAddInGetEvvotiaBasketDropdownContent",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return xml.ToString();
        }
        
        private void AddButtonXML(StringBuilder xml, string id, string image, string optional)
        {
            xml.Append("<button id=\"" + id + "\"");
            // When the image is null, the attribute is left out entirely, so the button is shown
            // without an icon.
            if (null != image)
                xml.Append(" image=\"" + image + "\"");
            xml.Append(" onAction=\"EvvotiaAddInCommand\" getLabel=\"EvvotiaAddInGetLabel\" getSupertip=\"EvvotiaAddInGetSupertip\"");
            // Optional markup is appended verbatim, so the caller must pass well-formed attribute
            // text.
            if (null != optional)
                xml.Append(" " + optional);
            xml.Append("/>");
        }

        private void AddButtonXML(StringBuilder xml, string id, string image)
        {
            AddButtonXML(xml, id, image, null);
        }

        private void AddVFReportButtonXML(StringBuilder xml, string report, string image)
        {
            // Control ids cannot contain spaces, so they are turned into underscores. The prefix
            // marks the id as a report button, so the report can be found again when the button is
            // pressed.
            AddButtonXML(xml, _vfrPrefix + report.Replace(" ", "_"), image);
        }

        private void AddProcedures(StringBuilder xml, bool dataInSheet, bool specsDB, string dbName)
        {
            // The procedure list is rebuilt and stored on every call, so later lookups see the
            // list from the most recent menu build.
            _procedures = new ProcedureList(dataInSheet, specsDB, dbName);
            if (_procedures.Count > 0)
            {
                // The most-used section is only written when at least one procedure has a non-zero
                // count, which avoids an empty titled separator.
                if (_procedures.Procedures.Any(p => p.Count > 0))
                {
                    xml.Append("<menuSeparator id=\"EvvotiaTop10Separator\" getTitle=\"EvvotiaAddInGetLabel\"/>");
                    // At most ten procedures appear here, those with the highest non-zero counts.
                    // A procedure can appear both here and in the full list.
                    foreach (Procedure procedure in _procedures.Procedures.Where(p => p.Count > 0).OrderByDescending(p => p.Count).Take(10))
                    {
                        var imageIdMso = string.Empty;

                        if (_licensedProcedures != null)
                        {
                            // Procedures found in the licensed list get the licence icon; a null
                            // licensed list means no procedure gets an icon.
                            if (_licensedProcedures.Any(p => p.Item1 == procedure.Id))
                            {
                                imageIdMso = "licence";
                            }
                        }

                        // Commas in the id are swapped for the separator token to make a usable
                        // control id. The top-list prefix keeps this id distinct from the same
                        // procedure's entry in the full list.
                        AddButtonXML(xml, _topProcPrefix + procedure.Id.Replace(",", _procSeparator), string.IsNullOrEmpty(imageIdMso) ? null : imageIdMso);   
                    }
                }
                xml.Append("<menuSeparator id=\"EvvotiaAllProceduresSeparator\" getTitle=\"EvvotiaAddInGetLabel\"/>");
                // The full list is ordered by title and includes procedures with a zero count.
                foreach (Procedure procedure in _procedures.Procedures.OrderBy(p => p.Title))
                {
                    var imageIdMso = string.Empty;

                    if (_licensedProcedures != null)
                    {
                        if (_licensedProcedures.Any(p => p.Item1 == procedure.Id))
                        {
                            imageIdMso = "licence";
                        }
                    }

                    AddButtonXML(xml, _procPrefix + procedure.Id.Replace(",", _procSeparator), string.IsNullOrEmpty(imageIdMso) ? null : imageIdMso);
                }
            }
        }

        private int GetButtonState()
        {
            // ignore all errors
            try
            {
                // Excel's Run returns numeric results as double, so the result is unboxed as
                // double before being narrowed to int. On any failure, the last stored state is
                // returned unchanged.
                _fButtonState = (int)(double)ExcelExecute("g_fnGetButtonState", Type.Missing);
            }
            catch (Exception)
            {
            }
            return _fButtonState;
        }

        #endregion //"EvvotiaAddInMenuXML"

        #region "Evvotia Translations Support Functions"

        /// <summary>
        /// With no arguments, a single Type.Missing is passed, so the macro sees its first
        /// parameter as omitted.
        /// </summary>
        private object Execute(string functionName) => Execute(functionName, new object[] {Type.Missing});

        private object Execute(string functionName, params object[] args)
        {
            try
            {
                // ElementAtOrDefault gives null for positions the caller did not supply. Nulls,
                // including explicitly passed ones, become Type.Missing so that the macro sees
                // them as omitted. Only the first three arguments are forwarded.
                var arg0 = args.ElementAtOrDefault(0);
                var arg1 = args.ElementAtOrDefault(1);
                var arg2 = args.ElementAtOrDefault(2);
                return ExcelExecute(functionName, arg0 == null ? Type.Missing : arg0, arg1 == null ? Type.Missing : arg1, arg2 == null ? Type.Missing : arg2);
            }
            catch (COMException ex)
            {
                // COM failures are logged and the method returns null instead of throwing, so
                // callers must treat null as failure.
                _Log.Error("ExcelExecute failed", ex);
                if (ex.ErrorCode == -2146827284) //the required handler cannot be found in the workbook/add-in, so try sending the keys
                    _applicationObject.SendKeys("{ESC}", false);
                else
                    MessageBox.Show(ex.Message, functionName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return null;
            }
            catch (Exception ex)
            {
                // Any other failure is logged with the function name, shown to the user, and also
                // returns null.
                _Log.Error("ExcelExecute failed  Function name = " + functionName, ex);
                MessageBox.Show(ex.Message, functionName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return null;
            }
        }

        private object ExcelExecute(string functionName, object arg)
        {
            object nothing = Type.Missing;
            // Application.Run takes the macro name plus thirty optional arguments, and every
            // unused slot must be filled with Type.Missing.
            return _applicationObject.Run(functionName, arg, nothing, nothing, nothing, nothing, nothing, nothing,
                                          nothing, nothing, nothing, nothing, nothing, nothing, nothing, nothing, nothing,
                                          nothing, nothing, nothing, nothing, nothing, nothing, nothing, nothing, nothing,
                                          nothing, nothing, nothing, nothing, nothing);
        }

        private object ExcelExecute(string functionName, object arg1, object arg2, object arg3)
        {
            object nothing = Type.Missing;
            // Same as above, but three argument slots carry values and the remaining twenty-seven
            // are Type.Missing.
            return _applicationObject.Run(functionName, arg1, arg2, arg3, nothing, nothing, nothing, nothing, nothing,
                                          nothing, nothing, nothing, nothing, nothing, nothing, nothing, nothing,
                                          nothing, nothing, nothing, nothing, nothing, nothing, nothing, nothing, nothing,
                                          nothing, nothing, nothing, nothing);
        }

        /// <summary>
        /// Deriving from AxHost gives access to its protected static conversions between images and
        /// OLE picture objects.
        /// </summary>
        private class PictureConverter : AxHost
        {
            /// <summary>
            /// The private constructor stops instances from being created; the class is used only
            /// for its static helpers.
            /// </summary>
            private PictureConverter():base(string.Empty){}

            public static stdole.IPictureDisp ImageToPictureDisp(Image image)
            {
                return (stdole.IPictureDisp) GetIPictureDispFromPicture( image );
            }

            public static stdole.IPictureDisp IconToPictureDisp( Icon icon )
            {
                // Icons are first converted to a bitmap, because the OLE conversion takes an
                // Image.
                return ( ImageToPictureDisp( icon.ToBitmap() ) );
            }

            public static Image PictureDispToImage(stdole.IPictureDisp picture)
            {
                return GetPictureFromIPicture( picture );
            }
        }

        #endregion //"Evvotia Translations Support Functions"
    }
}
