/*
 * View model for a dialog that edits a settings object and an array of translation entries. The
 * constructor substitutes an empty settings object for null, gives the transformation report and
 * debug log names defaults when the settings leave them empty, and replaces a null translation
 * array with an empty one. The OK command is enabled only while at least one translation exists
 * and no selected translation lacks a UID.
 */
using System;
using System.Linq;

using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Commands;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Custom.UI
{
    public class BMWFSVAAViewModel : ViewBaseModel<BMWFSVAAViewModel>
    {
        public BMWFSVAASettings Settings { get; set; }

        private string _TransformationLogReportNameValue;
        public string TransformationLogReportNameValue
        {
            get { return _TransformationLogReportNameValue; }
            // Both name setters route every assignment, including the constructor's defaults,
            // through ValidateName, so the stored value is that method's result and not the raw
            // input.
            set { _TransformationLogReportNameValue = ValidateName(value); }
        }

        private string _DebugLogFileNameValue;
        public string DebugLogFileNameValue
        {
            get { return _DebugLogFileNameValue; }
            set { _DebugLogFileNameValue = ValidateName(value); }
        }

        public BMWFSVAATranslation[] Translation { get; set; }

        public BMWFSVAAViewModel(IntPtr parent, BMWFSVAASettings settings, BMWFSVAAVehicleDetails[] vehicle, BMWFSVAAQuery[] query, BMWFSVAAHeader[] header, BMWFSVAATranslation[] translation, string[] sUIDs)
        {
            this.Settings = settings ?? new BMWFSVAASettings();

            if (string.IsNullOrEmpty(this.Settings.psTransformationLogReportName))
            {
                TransformationLogReportNameValue = "TransformationReport";
            }
            else
            {
                TransformationLogReportNameValue = this.Settings.psTransformationLogReportName;
            }

            if (string.IsNullOrEmpty(this.Settings.psDebugLogFileName))
            {
                DebugLogFileNameValue = "DebugLog";
            }
            else
            {
                DebugLogFileNameValue = this.Settings.psDebugLogFileName;
            }

            Translation = (translation != null) ? translation : new BMWFSVAATranslation[0];
        }

        public override bool CanExecuteOkCommand(object parameter)
        {
            // Example: with three translations, one of them selected with a null UID, the filter
            // finds one entry and OK is disabled; giving that entry a UID enables it.
            return Translation.Count() > 0 && Translation.Where(p => p.bSelected == true && p.UID == null).ToList().Count == 0;
        }
    }
}
