/*
 * Contract for a page model over SchemaInformation entries. GetItemSelectionList and
 * GetOutputSelectionList return the two bindable lists, Add takes entries with an index while
 * Remove takes entries alone, and the four Move methods each take one entry.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using System.Collections.Generic;
using System.ComponentModel;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// The report header page: the specification items that go into the header, in order.
    /// </summary>
    public interface IReportHeaderSettings : ISettingsBase
    {
        void AddSpecificationsDataToOutput(IEnumerable<SchemaInformation> specs, int index);
        BindingList<SchemaInformation> GetItemSelectionList();
        BindingList<SchemaInformation> GetOutputSelectionList();
        void MoveBottomCommandData(SchemaInformation schmInfo);
        void MoveDownCommandData(SchemaInformation schmInfo);
        void MoveTopCommandData(SchemaInformation schmInfo);
        void MoveUpCommandData(SchemaInformation schmInfo);
        void RemoveSpecificationsDataFromOutput(IEnumerable<SchemaInformation> specs);
        /// <summary>
        /// A plain string list with a setter, beside the bindable lists.
        /// </summary>
        List<string> SelectedItemsList { get; set; }
        SchemaInformation SelectedOPSchemaInfo { get; set; }
    }
}
