/*
 * Contract for a page model that works with VersionInformation entries in two bindable lists, one
 * from GetItemSelectionList and one from GetOutputSelectionList. The Add and Remove methods take
 * any number of entries, and Add takes an index as well, while each Move method takes a single
 * entry.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using System.Collections.Generic;
using System.ComponentModel;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// The choose page: the version details that go into the output, in order.
    /// </summary>
    public interface IChooseVersionSettings : ISettingsBase
    {
        void AddSpecificationsDataToOutput(IEnumerable<VersionInformation> specs, int index);
        BindingList<VersionInformation> GetItemSelectionList();
        BindingList<VersionInformation> GetOutputSelectionList();
        bool IsEnabled { get; }
        void MoveBottomCommandData(VersionInformation schmInfo);
        void MoveDownCommandData(VersionInformation schmInfo);
        void MoveTopCommandData(VersionInformation schmInfo);
        void MoveUpCommandData(VersionInformation schmInfo);
        void RemoveSpecificationsDataFromOutput(IEnumerable<VersionInformation> specs);
        VersionInformation SelectedOPChooseInfo { get; set; }
    }
}
