/*
 * Backs a consent view for an email notification service: a bound consent flag, connection-test
 * and configuration commands enabled only while consent is given, and a privacy-policy command.
 * Check persists the flag through the application's context and sends a message tagged with the
 * user's licence number. The actions share preparation steps: the licence lookup tries the
 * licence-update client first and then the data-update service, and proxy validation may apply
 * stored proxy credentials to the process and to the embedded browser before network calls.
 * Failures are logged and shown to the user as numbered notifications.
 */
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.Styles.ViewModel;
using EVVOTIA.V5.Shared.UI.Styles.Views;
using EVVOTIA.V5.V5Monitor.Shared;
using EVVOTIA.V5.V5Monitor.Shared.Helper;
using EVVOTIA.V5.V5Monitor.Shared.Proxy;
using EVVOTIA.V5.V5Monitor.Shared.Service;
using EVVOTIA.V5.V5Monitor.UI.Helper;
using EVVOTIA.V5.V5Monitor.UI.Licence;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace EVVOTIA.V5.V5Monitor.UI.ViewModel
{
    public class UpdEmailNotificationSvcConsentViewModel : Notifier
    {
        #region Private variables
        //log
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        // WCF Message Ids
        const int NotificationSvcConsentedMessageId = 61122;
        /// <summary>
        /// Paired with the consented id above; SendNotification picks between the two from the
        /// consent flag.
        /// </summary>
        const int NotificationSvcNotConsentedMessageId = 61123;
        /// <summary>
        /// Used both as the message sent to the service after a successful test and as the
        /// notification shown to the user.
        /// </summary>
        const int NotificationSvcConnectionSucceedMessageId = 61124;
        const int NotificationSvcConnectionFailedMessageId = 61125;

        //Button commands
        private DelegateCommand _checkCommand;
        private ICommand _testConnectCommand;
        private ICommand _configCommand;
        
        //Private notification consented variable
        private bool _isNotificationConsented;

        #endregion

        #region public variables
        public DelegateCommand ShowPrivacyPolicyCommand { get; private set; }
        public DelegateCommand CheckCommand
        {
            // Created on first access and cached, so every binding gets the same command instance.
            get { return _checkCommand ?? (_checkCommand = new DelegateCommand(Check)); }
        }
        public ICommand TestConnectCommand
        {
            get
            {
                // Enabled only while IsNotificationConsented is true, checked whenever the command
                // system asks.
                return _testConnectCommand ?? (_testConnectCommand = new RelayCommand<object>(TestEmailNotificationServiceConnection, (o) =>
                {
                    return IsNotificationConsented;
                }));
            }
        }
        public ICommand ConfigCommand
        {
            get
            {
                return _configCommand ?? (_configCommand = new RelayCommand<object>(OpenEmailNotificationConfigPage, o =>
                {
                    return IsNotificationConsented;
                }));
            }
        }
        public bool IsNotificationConsented
        {
            get
            {
                return _isNotificationConsented;
            }
            set
            {
                _isNotificationConsented = value;
                // Setting the flag only records and announces it; persisting it and notifying the
                // service happen in Check.
                OnPropertyChanged("IsNotificationConsented");
            }
        }
        
        #endregion

        #region Public methods
        /// <summary>
        /// Method to process IsNotificationConsented True/False and send WCF to Monitor service to persist IsNotificationConsented
        /// setting, send notification.
        /// </summary>
        /// <param name="state"></param>
        public void Check(object state)
        {
            // Without an App instance there is no context, so neither persistence nor the message
            // happens.
            App app = Application.Current as App;
            if (app != null)
            {
                // Order differs by branch: on consent the setting is saved before the message is
                // sent, while on withdrawal the message is sent first, when the stored setting
                // still holds the earlier value.
                if (IsNotificationConsented)
                {
                    // Persist email notification consented setting
                    app.Context.SetNotificationConsentSetting(IsNotificationConsented);
                    SendNotification(IsNotificationConsented);
                }
                else
                {
                    // Send notification
                    SendNotification(IsNotificationConsented);
                    // Persist email notification not consented setting
                    app.Context.SetNotificationConsentSetting(IsNotificationConsented);
                }
            }
        }

        /// <summary>
        /// Method to Send notification to EVVOTIA V5 DataSync (V5 Monitor service) about events related to user consent 
        /// </summary>
        /// <param name="IsNotificationConsented">IsNotificationConsented</param>
        private void SendNotification(bool IsNotificationConsented)
        {
            // Without a licence the message cannot be tagged, so nothing is sent, though Check
            // still persists the consent setting.
            UserLicence licence = GetLicence();
            if (licence == null)
            {
                Log.Error("No EVVOTIA V5 Licence found");
                return;
            }
            // Example: consent true sends id 61122, false sends 61123.
            var messageId = IsNotificationConsented ? NotificationSvcConsentedMessageId : NotificationSvcNotConsentedMessageId;
            V5Monitor.Shared.Client.Send(messageId, null, NotificationType.Success, NotificationSource.UpdEmailNotificationSvcConsent, string.Empty, licence.LicenceNo);
        }
        #endregion

        #region constructors
        public UpdEmailNotificationSvcConsentViewModel()
        {
            // The command ignores its argument and passes fixed keys to ShowTutorial for the
            // privacy policy.
            ShowPrivacyPolicyCommand = new DelegateCommand((items) =>
                StylesManager.ShowTutorial(null, "KeyPrivacyPolicy", "PrivacyPolicy"));
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Method to open Email Notification Configuration Page.
        /// </summary>
        /// <param name="obj"></param>
        private void OpenEmailNotificationConfigPage(object obj)
        {
            //Get Installation Id
            string enUSInstId = GetInstallationId();
            //Check if installed id doesn't exist
            if (string.IsNullOrEmpty(enUSInstId))
            {
                // Checks run in order: installation id, configured url, licence, then token
                // request; each failure shows its own message id and stops before the page opens.
                Log.Info("Installation Id is not available. Cannot open Email Notification Configuration Page");
                StylesManager.ShowNotification<Window>(null, 61152);
                return;
            }
            //Get Email Notification Configuration Page Url
            string emailNotificationConfigUrl = ConfigurationManager.AppSettings["EmailNotificationConfigurationUrl"];
            //Check if configuration url doesn't exist
            if (string.IsNullOrEmpty(emailNotificationConfigUrl))
            {
                Log.Info(@"Configuration - EmailNotificationConfigurationUrl is not available. Cannot open Email Notification Configuration Page");
                StylesManager.ShowNotification<Window>(null, 61153);
                return;
            }
            //Get licence
            UserLicence licence = GetLicence();
            if (licence == null)
            {
                Log.Error("No EVVOTIA V5 Licence found");
                StylesManager.ShowNotification<Window>(null, 61131);
                return;
            }
            //Get AD token
            string ADAccessToken = GetADToken(licence);
            if (ADAccessToken == null)
            {
                Log.Error("Failed to get AD token to access EVVOTIA Notification service");
                StylesManager.ShowNotification<Window>(null, 61154);
                return;
            }
            //Initialising view model for display in window
            V5ChromiumBrowserViewModel res = new V5ChromiumBrowserViewModel();
            // Example: a configured value "base/" with installation id "abc" gives
            // "base/abc/configuration"; no separator is added, so the setting has to end with a
            // slash.
            res.V5EnvironmentUrl = emailNotificationConfigUrl + enUSInstId + "/configuration";
            // The access token travels with the url in the browser view model, and the page opens
            // as a modal dialog.
            res.V5AccessToken = ADAccessToken;
            //Show the Email Notification Config Page
            StylesManager.Show<V5ChromiumBrowserViewModel, V5ChromiumBrowser>(null, res, showDialog: true);
        }
        /// <summary>
        /// Method to test the connection to the email notification service
        /// </summary>
        /// <param name="obj"></param>
        private void TestEmailNotificationServiceConnection(object obj)
        {
            bool success = false;
            App app = Application.Current as App;
            // With no App the liveness check is skipped, but GetLicence then fails on the missing
            // context, so the test stops at the licence message.
            if (app != null && !app.Context.isAlive())
            {
                Log.Error("V5 Monitor Service is not started.");
                StylesManager.ShowNotification<Window>(null, 212, new[] { "" });
                return;
            }

            if (!ValidateProxy())
            {
                Log.Error("Proxy authentication failed. Please check that Proxy username and password are correct.");
                StylesManager.ShowNotification<Window>(null, 52400, new[] { "" });
                return;
            }

            UserLicence licence = GetLicence();
            if (licence == null)
            {
                Log.Error("No EVVOTIA V5 Licence found");
                StylesManager.ShowNotification<Window>(null, 61131);
                return;
            }


            List<Uri> failedAPIUrlList = new List<Uri>();
            string failedAPIMsg = string.Empty;

            if (app != null)
            {
                // Returns the endpoints that could not be reached; only an empty list takes the
                // success path below.
                failedAPIUrlList = app.Context.TestAPIConnectivity();
            }

            if (failedAPIUrlList.Count > 0)
            {
                Log.Error("Connection cannot be established with stats/notification urls");
                foreach (Uri url in failedAPIUrlList)
                {
                    // Each failed url goes on its own line; two failures give "u1\r\nu2\r\n",
                    // passed as the single message parameter.
                    failedAPIMsg += url + "\r\n";
                }
                StylesManager.ShowNotification<Window>(null, NotificationSvcConnectionFailedMessageId, new[] { failedAPIMsg });
            }
            else
            {
                // Sending WCF message to service for logging
                if (licence != null && licence.LicenceNo != 0)
                {
                    // A null licence already returned above, so only the zero-number test matters
                    // here; a licence number of 0 skips both the message and any user feedback.
                    success = V5Monitor.Shared.Client.SendWCF(NotificationSvcConnectionSucceedMessageId, null, NotificationType.Success, NotificationSource.UpdEmailNotificationSvcConsent, string.Empty, licence.LicenceNo);
                    if (success)
                    {
                        StylesManager.ShowNotification<Window>(null, NotificationSvcConnectionSucceedMessageId);
                    }
                    else
                    {
                        // On this path no url failed, so failedAPIMsg is still empty and the
                        // failure notice shows no list; the failure is then also reported to the
                        // service.
                        StylesManager.ShowNotification<Window>(null, NotificationSvcConnectionFailedMessageId, new[] { failedAPIMsg });
                        // If connection failed, Sending WCF message to service for logging
                        success = V5Monitor.Shared.Client.SendWCF(NotificationSvcConnectionFailedMessageId, null, NotificationType.Failure, NotificationSource.UpdEmailNotificationSvcConsent, string.Empty, licence.LicenceNo);
                    }
                }
            }
        }

        /// <summary>
        /// Method to Get the Installation Id
        /// </summary>
        /// <returns>Installation Id string</returns>
        private static string GetInstallationId()
        {
            // Empty rather than null when no App exists, which the caller's IsNullOrEmpty check
            // treats the same way.
            string enUSInstId = string.Empty;
            App app = Application.Current as App;
            if (app != null)
            {
                enUSInstId = app.Context.GetInstallationId();
            }
            return enUSInstId;
        }

        /// <summary>
        /// Method to get ADToken.
        /// </summary>
        /// <param name="licence">Licence</param>
        /// <returns>AD token</returns>
        private string GetADToken(UserLicence licence)
        {
            try
            {
                LicenceProvider licenceProvider = new LicenceProvider();
                licenceProvider.Licence = licence;
                string v5LicenceUrl = ConfigurationManager.AppSettings["V5LicenceUrl"];
                // A failed proxy check only warns here; the token request still goes ahead.
                if (!ValidateProxy())
                {
                    Log.Error("Proxy authentication failed. Please check that Proxy username and password are correct.");
                    StylesManager.ShowNotification<Window>(null, 52400, new[] { "" });
                }
                DocServiceProxy svc = new DocServiceProxy(v5LicenceUrl, licence);
                // Runs the async token request on a pool thread and blocks on Result until it
                // finishes; a faulted task throws an AggregateException, which the catch below
                // logs.
                Token token = Task.Run(() => svc.GetADAccessToken()).Result;
                // A connection failure is reported but does not return; the token check below
                // decides the result.
                if(!svc.ConnectedToDocService)
                {
                    Log.Error("Unable to connect to Doc Service.");
                    StylesManager.ShowNotification<Window>(null, 61119, new[] { v5LicenceUrl });
                }
                if (token != null)
                {
                    string ADToken = token.AccessToken;
                    return ADToken;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get AD token", ex);
            }
            return null;
        }

        /// <summary>
        /// Method to Check if proxy authentication required & if valid 
        /// Code to check the connectivity
        /// validate the proxy credentials
        /// </summary>
        private bool ValidateProxy()
        {
            try
            {
                // A fixed external address serves only as the probe target for deciding whether
                // the proxy demands credentials.
                string dsName = "https://www.vendor.example";

                if (ProxyHelper.IsProxyCredentialsRequired(dsName))
                {
                    Log.Info("Detected Proxy credentials required");
                    // Two credential sources are tried in turn, first the data-update proxy
                    // settings, then the current user's V5 settings; after each is applied the
                    // probe repeats, and on success the same host, port and credentials go into
                    // CefSharp's global proxy for the embedded browser.
                    var sourceSettings = new DUNetworkProxySettings();
                    var userProxyConfiguration = sourceSettings.GetProxyConfiguration();

                    ProxyHelper.ApplyProxySettings(userProxyConfiguration);
                    if (!ProxyHelper.IsProxyCredentialsRequired(dsName))
                    {
                        // Host example: "http=proxy" becomes "HTTP=PROXY" after upper-casing and
                        // then "PROXY" once the prefix is removed.
                        CefSharp.CefSharpSettings.Proxy = new CefSharp.ProxyOptions(userProxyConfiguration.ProxyHost.ToUpper().Replace("HTTP=", "").Replace("HTTPS=", ""), userProxyConfiguration.ProxyPort.ToString(), userProxyConfiguration.ProxyUserName, userProxyConfiguration.ProxyPassword, "");
                        Log.Info("Proxy settings successfully applied");
                        return true;
                    }

                    var sourceSettings2 = new V5NetworkProxySettings();

                    userProxyConfiguration = sourceSettings2.GetCurrentUserProxyConfiguration();

                    ProxyHelper.ApplyProxySettings(userProxyConfiguration);

                    if (!ProxyHelper.IsProxyCredentialsRequired(dsName))
                    {
                        CefSharp.CefSharpSettings.Proxy = new CefSharp.ProxyOptions(userProxyConfiguration.ProxyHost.ToUpper().Replace("HTTP=", "").Replace("HTTPS=", ""), userProxyConfiguration.ProxyPort.ToString(), userProxyConfiguration.ProxyUserName, userProxyConfiguration.ProxyPassword, "");
                        Log.Info("Proxy settings successfully applied");
                        return true;
                    }
                }
                else
                {
                    // When the probe demands no credentials, validation passes without touching
                    // any settings.
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception thrown during the proxy validation", ex);
            }
            // Reached when both sources leave credentials still required or when anything throws.
            return false;
        }

        /// <summary>
        /// Method to get Licence
        /// </summary>
        /// <returns></returns>
        private UserLicence GetLicence()
        {
            App app = Application.Current as App;
            UserLicence licence = null;
            try
            {
                // With no App this dereference throws, and the catch below turns that into a null
                // licence.
                bool isV5Installed = app.Context.IsV5Installed();
                if (isV5Installed)
                {
                    //Get License from Licence Update service 
                    var proxy = new V5ClientProxy();
                    licence = proxy.GetLicence();
                }
                // The data-update service is asked only when the V5 client is not installed or
                // returned no licence.
                if (licence == null)
                {
                    //Get License from Data Update service 
                    bool isDUInstalled = app.Context.IsDUInstalled();
                    if (isDUInstalled)
                    {
                        var proxy = new DataUpdateProxy();
                        licence = proxy.GetLicence();
                    }
                }
                return licence;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get V5 licence", ex);
            }
            return null;
        }
        #endregion
    }
}
