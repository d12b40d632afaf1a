/*
 * Handles the add-in's ribbon commands that open dialogs, start helper executables or configured
 * web pages, and build or unbuild vehicle options. Most dialog commands follow one path. First,
 * SetContextAndPrepareDialog runs a lambda under a wait cursor; the lambda checks WorkbookContext
 * and captures the current vehicle, item or option into locals. Next, IsCurrentDatabaseAvailable
 * tells the user if the database is unusable. Finally, a parameter object is filled and passed to
 * CoreDialogsHelper with a RefreshData callback that updates the workbook afterwards. The Excel
 * window handle from _applicationObject owns the dialogs and numbered notifications, and viewer
 * preferences are read from and written back to _EVVOTIASettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Core.UI;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.Styles.UtiHelper;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Core.UI.ErrorHandling;
using EVVOTIA.V5.Core.Api;
using static EVVOTIA.V5.Core.Api.NativeMethods;
using EVVOTIA.V5.Core.UI.ExcelHelper;
using log4net;
using Microsoft.Win32;
using EVVOTIA.V5.V5Monitor.Shared;
using EVVOTIA.V5.V5Monitor.Shared.UI;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.Messaging;
using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.Shared.Licencing;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace TalriVo
{
    public partial class Connect : Office.IRibbonExtensibility
    {	
        #region Private methods

        /// <summary>
        /// Formats the localized KeyUpdatingTheWorkbookForXVehicle text with the vehicle count as
        /// argument 0, so a count of 3 puts "3" into the message shown under the given title.
        /// </summary>
        private WaitingDialogOptions GetWaitingHandleOptions_WorkbookIsBeingRefreshedForXVehicle(string title, int numberOfVehicle)
        {
            return WaitingDialogOptions.GetForSimpleWaiting(
                title,
                string.Format(LanguageManager.GetLanguageString("KeyUpdatingTheWorkbookForXVehicle"), numberOfVehicle));
        }

        private void RunSystemDiagnostic()
        {
            try
            {
                const string TOOL_NAME = @"EVVOTIA.V5.DiagnosticTool.UI.exe";

                // Builds the tool path from the 32-bit common program files folder plus a fixed
                // subfolder. If that environment variable is not defined,
                // ExpandEnvironmentVariables leaves the text unchanged, File.Exists returns false
                // and only the log records it.
                var toolPath = Environment.ExpandEnvironmentVariables(@"%COMMONPROGRAMFILES(x86)%") +
                               @"\EVVOTIA\V5 Monitor\" + TOOL_NAME;

                if (File.Exists(toolPath))
                {
                    // Process.Start returns without waiting, so the tool runs on its own while
                    // Excel continues.
                    Process.Start(toolPath);
                }
                else
                {
                    _Log.ErrorFormat("Cannot find {0}.", toolPath);
                }
            }
            catch (Exception ex)
            {
                // Only an exception from building the path or starting the process reaches this
                // point, and only then is notification 57 shown over the Excel window; a missing
                // file is logged without telling the user.
                _Log.Error("Failed to run system diagnostic. " + ex.Message, ex);

                StylesManager.ShowNotification((IntPtr)_applicationObject.Hwnd, 57);
            }
        }

        private void ShowNotifications(bool wltpOnly = false)
        {
            try
            {
                // Reads the notification list from the monitor service on this machine at the
                // configured port; ExportNotifications calls the same method with true as the last
                // argument.
                List<Notification> notifications = Client.GetNotification("localhost", V5Settings.ListenV5MonitorServicePort, false);

                // With wltpOnly set, only notifications whose Sender is
                // NotificationSource.EvvotiaExcel are kept, copied into a new list.
                if (wltpOnly)
                {
                    notifications = notifications.Where(n => n.Sender == NotificationSource.EvvotiaExcel).ToList();
                }

                if (notifications == null)
                {
                    _Log.Error("No notification returned");
                    StylesManager.ShowNotification((IntPtr)_applicationObject.Hwnd, 59);
                }

                // The view model is loaded with the list, then the notification window is shown
                // with the Excel window as owner.
                var viewModel = new NotificationViewModel();
                viewModel.Load(notifications);
                StylesManager.Show<NotificationViewModel, NotificationWindow>((IntPtr)_applicationObject.Hwnd, viewModel, true, false);
            }
            catch (Exception ex)
            {
                _Log.Error("Failed to show notifications. " + ex.Message, ex);

                StylesManager.ShowNotification((IntPtr)_applicationObject.Hwnd, 59);
            }
        }

        /// <summary>
        /// Starts the licence update tool from the configured install folder and re-evaluates the
        /// licence once it exits; the method itself returns as soon as the process has started.
        /// </summary>
        private void InstallLicence()
        {
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = System.IO.Path.Combine(_EVVOTIASettings.EvvotiaPath, "EVVOTIA.V5.LicenceUpdate.exe");
                process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                // Without EnableRaisingEvents the Exited handler below never runs, so the licence
                // would not be re-checked after the update.
                process.EnableRaisingEvents = true;

                // The handler runs after the tool exits, on a thread other than the caller's and
                // after the outer try has returned, which is why it has its own try/catch. It
                // reloads the licence and stores the result in _licenceIsValid. Only when the
                // licence is valid does it reinitialise the user licence provider and the XLL and
                // call InvalidateRibbon.
                process.Exited += new EventHandler((sender, e) =>
                {
                    try
                    {
                        // sender is cast with as, so the exit code is logged only when the sender
                        // really is a Process.
                        var exitedProcess = sender as Process;
                        if (exitedProcess != null)
                        {
                            _Log.DebugFormat("{0} exited with exit code {1}", "EVVOTIA.V5.LicenceUpdate.exe", exitedProcess.ExitCode);
                        }
                        _licenceManager.Refresh();
                        _licenceIsValid = _licenceManager.IsLicenceValid();

                        if (_licenceIsValid)
                        {
                            _userLicenceProvider.Init(true);
                            InitialiseXll();
                            InvalidateRibbon();
                        }
                    }
                    catch (Exception ex)
                    {
                        _Log.Error("Failed to initialise after licence update", ex);
                    }
                });

                process.Start();
            }
            catch (Exception ex)
            {
                _Log.Error("Failed to run EVVOTIA.V5.LicenceUpdate.exe. " + ex.Message, ex);
            }
        }

        private void RequestLicence()
        {
            try
            {
                // Reads the request address from the EVVOTIA Support section, with the last
                // argument as default. It is opened through the shell only when
                // ProxyHelper.ValidateURL accepts it; otherwise it is only logged.
                string requestLicenceUrl = _EVVOTIASettings.Query<string>(SourceSettings.Evvotia, "EVVOTIA Support", "RequestLicenceURL", "https://licence.vendor.example/request");
                if (ProxyHelper.ValidateURL(requestLicenceUrl))
                {
                    Process.Start(requestLicenceUrl);
                }
                else
                {
                    _Log.ErrorFormat("Invalid Request Licence URL {0}. ", requestLicenceUrl);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Failed to Request licence. " + ex.Message, ex);
            }
        }

        private void ManualValidateLicence()
        {
            try
            {
                // Same pattern as RequestLicence, using the ValidateLicenceURL key; a rejected
                // value is only logged and the user sees nothing.
                string validateLicenceUrl = _EVVOTIASettings.Query<string>(SourceSettings.Evvotia, "EVVOTIA Support", "ValidateLicenceURL", "https://licence.vendor.example/validate");
                if (ProxyHelper.ValidateURL(validateLicenceUrl))
                {
                    Process.Start(validateLicenceUrl);
                }
                else
                {
                    _Log.ErrorFormat("Invalid Validate Licence URL {0}. ", validateLicenceUrl);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Failed to Manual Validate licence. " + ex.Message, ex);
            }
        }

        private void ExportNotifications()
        {
            var fileDialog = new Microsoft.Win32.SaveFileDialog();
            fileDialog.DefaultExt = ".csv";
            fileDialog.Filter = LanguageManager.GetLanguageString("KeyCSVFilterLabel");

            // The WPF SaveFileDialog returns a nullable bool, so only an explicit true, meaning
            // the user confirmed a file name, goes on; cancelling skips fetching entirely.
            if (fileDialog.ShowDialog() == true)
            {
                // A null list and a false result from ExportToCSV both lead to notification 203;
                // UISettings.ISOLanguage is passed to the export.
                var notifications = Client.GetNotification("localhost", V5Settings.ListenV5MonitorServicePort, true);
                if (notifications == null) { _Log.Error("No notification returned"); }
                if (notifications == null || !Client.ExportToCSV(notifications, fileDialog.FileName, UISettings.ISOLanguage))
                {
                    StylesManager.ShowNotification((IntPtr)_applicationObject.Hwnd, 203);
                }
            }
        }

        /// <summary>
        /// Opens the option viewer for the current vehicle and persists the viewer's display
        /// preferences. The preparation leaves vehicle null when the database is unusable, the
        /// query is unique, or the query lacks options and incentives. In that last case the user
        /// is offered to enable them and rerun the query, but the viewer is not opened in this
        /// call, so the command has to be run again.
        /// </summary>
        private void Open_OptionViewer()
        {
            IVehicle vehicle = null;
            IItemValue itemValue = null;
            string isoCurrencyCode = string.Empty;
            List<PriceDataType> pricesToDisplay = null;

            SetContextAndPrepareDialog(() =>
            {
                if (!WorkbookContext.IsDatabaseUsable || IsCurrentQueryUnique())
                    return;

                if (!IsQueryIncludingOptionsAndIncentives())
                {
                    IncludeOptionsAndIncentivesAndRunQuery(_OPTIONVIEWER_REQUIRES_INCLUDINGOPTIONS_MESSAGEID);
                }
                else
                {
                    vehicle = GetCurrentVehicle(false);
                    itemValue = GetCurrentItem(vehicle);
                    isoCurrencyCode = GetISOCurrencyCode();
                    pricesToDisplay = GetPriceTypeToDisplay();
                }
            });

            // IsCurrentDatabaseAvailable is what tells the user about an unusable database; a null
            // vehicle from any other early exit returns silently.
            if (!IsCurrentDatabaseAvailable() || vehicle == null)
                return;

            // Preferences are reloaded from user settings on each call, so the dialog starts with
            // the last saved state; UseAdditionalOptionName lives in the User section rather than
            // OptionViewer.
            GroupOptions = _EVVOTIASettings.Query<bool>(SourceSettings.User, "OptionViewer", "GroupOptions", false);
            ShowAttributes = _EVVOTIASettings.Query<bool>(SourceSettings.User, "OptionViewer", "ShowAttributes", false);
            UseAdditionalOptionNames = _EVVOTIASettings.Query<bool>(SourceSettings.User, "User", "UseAdditionalOptionName", false);
            ShowCTOptions = _EVVOTIASettings.Query<bool>(SourceSettings.User, "OptionViewer", "ShowColourAndTrimOptions", false);

            var parameters = new OptionViewerParameters
            {
                Owner = (IntPtr)_applicationObject.Hwnd,
                Vehicle = vehicle,
                ItemValue = itemValue,
                ISOCurrencyCode = isoCurrencyCode,
                RefreshData = () =>
                {
                    // Runs when the viewer asks for a refresh. For a vehicle flagged
                    // InVehicleDatabase, it sends notification 61115 with the vehicle UID to the
                    // monitor service and adds the same localized text as a note for
                    // vehicle.Index. It then refreshes the whole workbook.
                    if (vehicle.Status.HasFlag(VehicleStatus.InVehicleDatabase))
                    {
                        Client.Send(
                            61115,
                            new object[] { vehicle.UID },
                            NotificationType.Info,
                            NotificationSource.EvvotiaExcel);

                        var NotificationManager = new NotificationManager();
                        var notificationText = NotificationManager.GetNotificationText(61115, UISettings.ISOLanguage, vehicle.UID);
                        g_fnAddNote(vehicle.Index, notificationText);
                    }

                    ExecuteRefreshWorkbook(true);
                },
                PriceTypesToDisplay = pricesToDisplay,
                GroupOptions = GroupOptions,
                ShowAttributes = ShowAttributes,
                UseAdditionalOptionNames = UseAdditionalOptionNames,
                ShowCTOptions = ShowCTOptions,
                WorksheetOptionsOnly = WorksheetOptionsOnly
            };

            // The dialog writes changed preferences back into parameters, so they are copied into
            // the fields after ShowOptionViewer returns. WorksheetOptionsOnly is kept in its field
            // for later calls but, unlike the other four, is not saved to settings.
            new CoreDialogsHelper().ShowOptionViewer(parameters);
            GroupOptions = parameters.GroupOptions;
            ShowAttributes = parameters.ShowAttributes;
            UseAdditionalOptionNames = parameters.UseAdditionalOptionNames;
            ShowCTOptions = parameters.ShowCTOptions;
            WorksheetOptionsOnly = parameters.WorksheetOptionsOnly;

            _EVVOTIASettings.Set<bool>(SourceSettings.User, "OptionViewer", "GroupOptions", GroupOptions);
            _EVVOTIASettings.Set<bool>(SourceSettings.User, "OptionViewer", "ShowAttributes", ShowAttributes);
            _EVVOTIASettings.Set<bool>(SourceSettings.User, "User", "UseAdditionalOptionName", UseAdditionalOptionNames);
            _EVVOTIASettings.Set<bool>(SourceSettings.User, "OptionViewer", "ShowColourAndTrimOptions", ShowCTOptions);
        }

        private bool IsCurrentQueryUnique()
        {
            // Stays false when there is no context or no query, so callers treat a missing query
            // as not unique and continue.
            var result = false;
            if (WorkbookContext != null && WorkbookContext.Query != null)
            {
                result = WorkbookContext.Query.IsUnique;
            }

            return result;
        }

        private bool IsQueryIncludingOptionsAndIncentives()
        {
            // Reads Query without a null check, so it expects WorkbookContext and its Query to be
            // set; callers reach it only after checking IsDatabaseUsable and IsCurrentQueryUnique.
            return WorkbookContext.Query.EnableOptionsIncentives;
        }

        private void IncludeOptionsAndIncentivesAndRunQuery(int messageID)
        {
            // The question has no owner window; any answer other than Yes leaves the query
            // unchanged and nothing is run.
            var answer = StylesManager.ShowNotification(IntPtr.Zero, messageID);
            if (answer == MessageBoxResult.Yes)
            {
                // The flag is set on the existing query before it is rerun, so the refreshed
                // workbook includes options and incentives; the output is vertical when
                // GetButtonState maps to OutputDirection.Vertical.
                WorkbookContext.Query.EnableOptionsIncentives = true;
                RunAndRefreshWorkBook(
                    WorkbookContext.Query,
                    null,
                    LanguageManager.GetLanguageString("KeyQuerybyconditions"),
                    GetEvvotiaOutputMode(GetButtonState()) == OutputDirection.Vertical,
                    false);
            }
        }

        /// <summary>
        /// Collects the options the worksheet marks for building or unbuilding, groups them per
        /// vehicle, and hands them to the build or unbuild dialog. A waiting message is shown first
        /// and closed before each return that follows: no query result, no selection string,
        /// nothing to process, or after the dialog.
        /// </summary>
        private void Run_BuildOrUnbuildOption(bool build)
        {
            Cursor.Current = Cursors.WaitCursor;

            string title = LanguageManager.GetLanguageString("KeyOptionManager");
            string secondaryText;
            if (build)
            {
                secondaryText = LanguageManager.GetLanguageString("KeyPleaseWaitOptionsBuilt");
                WaitingDialogHandler.DisplaySimpleMessage(GetWaitingHandleOptions(title, secondaryText));
            }
            else
            {
                secondaryText = LanguageManager.GetLanguageString("KeyPleaseWaitOptionsUnbuilt");
                WaitingDialogHandler.DisplaySimpleMessage(GetWaitingHandleOptions(title, secondaryText));
            }

            var queryResult = GetCurrentQueryResult();

            if (queryResult == null)
            {
                WaitingDialogHandler.Close();
                return;
            }

            // Execute calls the named workbook function; a null result means there is nothing
            // selected and the command stops.
            var selectedOptions = Execute(build ? "g_fnOptionsForAdd" : "g_fnOptionsForRemove");
            if (selectedOptions == null)
            {
                WaitingDialogHandler.Close();
                return;
            }

            var vehicleAndOptions = new KeyValuePair<IVehicle, List<IOption>>();
            var vehiclesToBuildOrUnbuild = new List<KeyValuePair<IVehicle, List<IOption>>>();
            List<IOption> vehicleOptions = null;

            ExecuteSafely.Catch(() =>
            {
                // The result is a '|'-separated list of 'vehicleIndex,optionId,type' entries. For
                // example, "2,15,A|1,7,B|2,9,A" groups, after the stable sort below, into vehicle
                // 1 with [7] and vehicle 2 with [15, 9], subject to the build-state filter. An
                // entry whose vehicle index does not parse sorts as 0 and is skipped later.
                var vehicleOptionsArray = selectedOptions.ToString().Split('|');
                // Entries are sorted by their vehicle index, keeping their order within one
                // vehicle. The loop below starts a new group every time the vehicle index differs
                // from the previous entry's index.
                var orderedVehicleOptions = vehicleOptionsArray.OrderBy(sO => int.TryParse(sO.Split(',')[0], out var index) ? index : 0).ToList();

                orderedVehicleOptions.ForEach(vO =>
                {
                    var vehicleOptionArray = vO.Split(',');

                    // Entries without exactly three fields, or whose first two fields are not
                    // integers, are ignored.
                    if (vehicleOptionArray.Count() == 3)
                    {
                        var vehicleIndex = 0;
                        var optionIndex = 0;
                        var optionType = vehicleOptionArray[2];

                        if (int.TryParse(vehicleOptionArray[0], out vehicleIndex) && int.TryParse(vehicleOptionArray[1], out optionIndex))
                        {
                            // A new group starts only when the index differs from the previous
                            // entry's, which depends on the sort above. The vehicle's option list
                            // is loaded once per group and reused for the following entries of
                            // that vehicle.
                            if (vehicleAndOptions.Key == null || vehicleAndOptions.Key.Index != vehicleIndex)
                            {
                                var vehicle = queryResult.Vehicles.FirstOrDefault(x => x.Index == vehicleIndex);
                                // Returning from the ForEach lambda skips just this entry. The
                                // previous group stays current, so further entries for the same
                                // unknown index are looked up again and skipped too.
                                if (vehicle == null)
                                    return;

                                vehicleAndOptions = new KeyValuePair<IVehicle, List<IOption>>(vehicle, new List<IOption>());
                                vehiclesToBuildOrUnbuild.Add(vehicleAndOptions);

                                vehicleOptions = vehicleAndOptions.Key.GetOptions().ToList();
                            }
                            IOption option = null;
                            option = vehicleOptions.FirstOrDefault(x => x.Id == optionIndex);
                            if (option != null)
                            {
                                // Build keeps options not yet BUILT and unbuild keeps options not
                                // NotBuilt, so options already in the target state are dropped. A
                                // vehicle whose entries are all dropped stays in the list with an
                                // empty option list.
                                if (build && option.BuildState != OptionBuildState.BUILT
                                    || !build && option.BuildState != OptionBuildState.NotBuilt)
                                {
                                    vehicleAndOptions.Value.Add(option);
                                }
                            }
                        }
                    }
                });
            });

            // This counts vehicles, not options, so it stops only when no entry matched a vehicle
            // of the query result.
            if (vehiclesToBuildOrUnbuild.Count == 0)
            {
                WaitingDialogHandler.Close();
                return;
            }

            // veh is the current vehicle, looked up separately from the selected entries. It may
            // be null, and it serves as the dialog's Vehicle and for the refresh note.
            var veh = GetCurrentVehicle(false);

            if (build)
            {
                //Show build dialog
                var parameters = new OptionBuilderParameters
                {
                    Owner = (IntPtr)_applicationObject.Hwnd,
                    RefreshData = () =>
                    {
                        // After the dialog changes options, a vehicle flagged InVehicleDatabase
                        // gets notification 61115 sent and the same text added as a note;
                        // RefreshUDV(true) then runs. Unlike the option viewer callback, this one
                        // checks for a null vehicle.
                        if (veh != null && veh.Status.HasFlag(VehicleStatus.InVehicleDatabase))
                        {
                            Client.Send(
                                61115,
                                new object[] { veh.UID },
                                NotificationType.Info,
                                NotificationSource.EvvotiaExcel);

                            var NotificationManager = new NotificationManager();
                            var notificationText = NotificationManager.GetNotificationText(61115, UISettings.ISOLanguage, veh.UID);
                            g_fnAddNote(veh.Index, notificationText);
                        }

                        RefreshUDV(true);
                    },
                    VehiclesToBuildOrUnbuild = vehiclesToBuildOrUnbuild,
                    Vehicle = veh
                };

                // BuildOptions is called on the type itself, while the other dialogs here go
                // through a new CoreDialogsHelper instance.
                CoreDialogsHelper.BuildOptions(parameters);
            }
            else
            {
                //Show unbuild dialog
                var parameters = new OptionBuilderParameters
                {
                    Owner = (IntPtr)_applicationObject.Hwnd,
                    RefreshData = () =>
                    {
                        if (veh != null && veh.Status.HasFlag(VehicleStatus.InVehicleDatabase))
                        {
                            Client.Send(
                                    61115,
                                    new object[] { veh.UID },
                                    NotificationType.Info,
                                    NotificationSource.EvvotiaExcel);

                            var NotificationManager = new NotificationManager();
                            var notificationText = NotificationManager.GetNotificationText(61115, UISettings.ISOLanguage, veh.UID);
                            g_fnAddNote(veh.Index, notificationText);
                        }

                        RefreshUDV(true);
                    },
                    VehiclesToBuildOrUnbuild = vehiclesToBuildOrUnbuild,
                    Vehicle = veh
                };

                // Same parameters as the build branch; only the dialog that is called differs.
                CoreDialogsHelper.UnBuildOptions(parameters);
            }

            // Reached only after the dialog call returns, so the waiting message and wait cursor
            // last until then.
            WaitingDialogHandler.Close();
            Cursor.Current = Cursors.Default;
        }

        private void Open_SegmentManager()
        {
            // A null preparation only sets and resets the wait cursor; the database check follows.
            SetContextAndPrepareDialog(null);

            if (!IsCurrentDatabaseAvailable())
            {
                return;
            }
            var context = WorkbookContext;
            var coreDialogsHelper = new CoreDialogsHelper();

            // Each call creates a new DatabaseManager and a SegmentManager for the current
            // session; Conditions stays null when the workbook has no query.
            var parameters = new SegmentManagerParameters
            {
                Owner = (IntPtr)_applicationObject.Hwnd,
                DBManager = new DatabaseManager(),
                Database = context.Database,
                SessionMgr = context.SessionManager,
                Session = context.Session,
                SegmentMgr = new SegmentManager(context.Session),
                Conditions = context.Query == null ? null : context.Query.Conditions
            };

            coreDialogsHelper.ShowSegmentManager(parameters);
        }

        private void ShowAboutV5()
        {
            new CoreDialogsHelper().ShowAboutV5((IntPtr)_applicationObject.Hwnd);
        }

        private void ShowHelp()
        {
            // Opens the tutorial window owned by the Excel window, passing "Help" as its second
            // text argument.
            StylesManager.ShowTutorial((IntPtr)_applicationObject.Hwnd, "", "Help", true);
        }

        private void SearchForKnowledgeArticle()
        {
            try
            {
                // Same read, validate and open pattern as the licence commands, using the
                // SupportURL key.
                string supportUrl = _EVVOTIASettings.Query<string>(SourceSettings.Evvotia, "EVVOTIA Support", "SupportURL", "https://support.vendor.example/");
                if (ProxyHelper.ValidateURL(supportUrl))
                {
                    Process.Start(supportUrl);
                }
                else
                {
                    _Log.ErrorFormat("Invalid EVVOTIA Support URL {0}. ", supportUrl);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Failed to Search for a Knowledge Article. " + ex.Message, ex);
            }
        }

        private void OpenSupportCase()
        {
            try
            {
                // Uses the CreateCaseURL key; a value that fails validation is only logged.
                string createCaseUrl = _EVVOTIASettings.Query<string>(SourceSettings.Evvotia, "EVVOTIA Support", "CreateCaseURL", "https://support.vendor.example/en-US/support/create-case/");
                if (ProxyHelper.ValidateURL(createCaseUrl))
                {
                    Process.Start(createCaseUrl);
                }
                else
                {
                    _Log.ErrorFormat("Invalid EVVOTIA Support Create Case URL {0}. ", createCaseUrl);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Failed to Open a Support Case. " + ex.Message, ex);
            }
        }

        private void SetContextAndPrepareDialog(Action preparation)
        {
            // The preparation runs synchronously between the two cursor changes, so a lambda that
            // stores results in the caller's locals has filled them by the time this returns.
            Cursor.Current = Cursors.WaitCursor;

            if (preparation != null)
            {
                preparation();
            }

            Cursor.Current = Cursors.Default;
        }

        private bool IsCurrentDatabaseAvailable()
        {
            var result = true;

            // Besides returning false, this resets the cursor and shows notification 61045 with
            // Environment.NewLine as its argument, so callers do not show their own message for an
            // unusable database.
            if (!WorkbookContext.IsDatabaseUsable)
            {
                result = false;
                Cursor.Current = Cursors.Default;
                StylesManager.ShowNotification(IntPtr.Zero, 61045, new object[] { Environment.NewLine });
            }

            return result;
        }

        /// <summary>
        /// Returns true only when the database is usable, the query is not unique, and the query
        /// already includes options and incentives. When they are missing the user may rerun the
        /// query with them enabled, but this call still returns false.
        /// </summary>
        private bool CheckIncludesOptions()
        {
            var includesOptions = false;
            SetContextAndPrepareDialog(() =>
            {
                if (!WorkbookContext.IsDatabaseUsable || IsCurrentQueryUnique())
                    return;

                if (!IsQueryIncludingOptionsAndIncentives())
                {
                    IncludeOptionsAndIncentivesAndRunQuery(_FUNCTIONALITY_REQUIRES_INCLUDINGOPTIONS_MESSAGEID);
                }
                else
                {
                    includesOptions = true;
                }
            });
            return includesOptions;
        }

        private void Open_UDVCommit()
        {
            IVehicle vehicle = null;
            SetContextAndPrepareDialog(() =>
            {
                if (!WorkbookContext.IsDatabaseUsable)
                    return;

                // Requires a selection whose key Id is 109 in the current query. Without it,
                // notification 61150 is shown and vehicle stays null, so the method returns after
                // the availability check. Unlike the other commands, a unique query is not
                // rejected here.
                var hasValidSelection = WorkbookContext.Query.Selections
                    .ToEnumerable()
                    .Any(s => s.Key.Id == 109);

                if (!hasValidSelection)
                {
                    StylesManager.ShowNotification((IntPtr)_applicationObject.Hwnd, 61150);
                    return;
                }

                if (!IsQueryIncludingOptionsAndIncentives())
                {
                    IncludeOptionsAndIncentivesAndRunQuery(_FUNCTIONALITY_REQUIRES_INCLUDINGOPTIONS_MESSAGEID);
                }
                else
                {
                    vehicle = GetCurrentVehicle(false);
                }
            });

            if (!IsCurrentDatabaseAvailable() || vehicle == null)
                return;

            var options = vehicle.GetOptions();
            // Commit is refused while any option of the vehicle is BUILT; a null option list
            // counts as none built.
            if (options != null
                && options.ToList().Any(o => o.BuildState == OptionBuildState.BUILT))
            {
                StylesManager.ShowNotification(IntPtr.Zero, 61151);
                return;
            }

            // When ValidateForCommit fails, the commit dialog is shown with RefreshSelectedUDV as
            // its refresh callback. Otherwise the vehicle is committed directly and the selection
            // refreshed.
            if (!vehicle.ValidateForCommit())
            {
                var coreDialogsHelper = new CoreDialogsHelper();
                var parameters = new BaseParameters
                {
                    Owner = (IntPtr)_applicationObject.Hwnd,
                    Vehicle = vehicle,
                    ItemValue = null,
                    RefreshData = RefreshSelectedUDV,
                };

                coreDialogsHelper.ShowUDVCommit(parameters);
            }
            else
            {
                vehicle.Commit();
                RefreshSelectedUDV();
            }
        }

        /// <summary>
        /// Opens the UDV manager for the current vehicle in the given mode. Only OptionFitting
        /// looks up a current option. In that mode a missing option shows 61050, and a BUILT option
        /// shows 61128 with its code.
        /// </summary>
        private void Open_UDVManager(OpenMode openMode)
        {
            IVehicle vehicle = null;
            IItemValue itemValue = null;
            IOption theOption = null;
            var optionNotFound = false;
            var builtOption = false;

            SetContextAndPrepareDialog(() =>
            {
                if (!WorkbookContext.IsDatabaseUsable || IsCurrentQueryUnique())
                    return;

                // Enable Incentives and Options only for UDV with selected option
                if (openMode == OpenMode.OptionFitting)
                {
                    if (!IsQueryIncludingOptionsAndIncentives())
                    {
                        IncludeOptionsAndIncentivesAndRunQuery(_FUNCTIONALITY_REQUIRES_INCLUDINGOPTIONS_MESSAGEID);
                    }
                }

                // Unlike the option viewer, the vehicle and item are read even after the user was
                // just asked to include options and incentives, so the dialog may still open in
                // the same call.
                vehicle = GetCurrentVehicle(false);
                itemValue = GetCurrentItem(vehicle);

                if (openMode == OpenMode.OptionFitting)
                {
                    theOption = GetCurrentOption(itemValue);
                    if (theOption != null)
                    {
                        builtOption = theOption.BuildState == OptionBuildState.BUILT;
                    }
                    else
                    {
                        optionNotFound = true;
                    }
                }
            });

            if (!IsCurrentDatabaseAvailable() || vehicle == null)
                return;

            if (optionNotFound)
            {
                StylesManager.ShowNotification((IntPtr)_applicationObject.Hwnd, 61050);
                return;
            }

            // builtOption can only be true when theOption was found, so its Code is available for
            // the message.
            if (builtOption && openMode != OpenMode.NewVehicle)
            {
                StylesManager.ShowNotification((IntPtr)_applicationObject.Hwnd, 61128, new object[] { theOption.Code });
                return;
            }

            // SelectedId stays 0 when no schema element is selected for the vehicle.
            var selectedItemId = 0;

            var schemaElement = GetSelectedSchemaElement(vehicle);
            if (schemaElement != null)
            {
                selectedItemId = schemaElement.Id;
            }

            var coreDialogsHelper = new CoreDialogsHelper();
            var parameters = new UDVParameters
            {
                Owner = (IntPtr)_applicationObject.Hwnd,
                Vehicle = vehicle,
                ItemValue = itemValue,
                OpenMode = openMode,
                Option = theOption,
                RefreshData = () =>
                {
                    // After the dialog's changes, the UDV is refreshed and focus is returned to
                    // the Excel application.
                    RefreshUDV();
                    ExcelUtils.SetFocus(_applicationObject);
                },
                SelectedId = selectedItemId
            };

            coreDialogsHelper.ShowUDVManager(parameters);
        }

        #endregion
    }
}
