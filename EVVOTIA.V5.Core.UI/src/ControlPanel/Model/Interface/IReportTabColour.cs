/*
 * Contract holding the tab colour entries in a read-only bindable list, with one settable selected
 * entry and the inherited load and save.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using System.Collections.Generic;
using System.ComponentModel;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// The colours of the report tabs.
    /// </summary>
    public interface IReportTabColour : ISettingsBase
    {
        BindingList<ReportTabColourData> ReportTabColourDataList { get; }
        ReportTabColourData SelectedReportTabColourData { get; set; }
    }
}
