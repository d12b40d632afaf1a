/*
 * Contract for the output page model. The two separators and the compare marker are single chars,
 * the data output, item description and orientation choices are settable strings beside two
 * read-only string lists, and the rest are flags plus a RefreshChoice.
 */
using System.Collections.Generic;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// The output page: orientation, descriptions, separators, highlighting and refresh.
    /// </summary>
    public interface IOutputSettings : ISettingsBase
    {
        char CompareCharacter { get; set; }
        bool CreateARefreshHistory { get; set; }
        string DataOutputDesc { get; set; }
        string DataOutputLabelDesc { get; }
        /// <summary>
        /// These are properties despite the Get prefix, and they are read-only, as are both label
        /// descriptions and SetControls.
        /// </summary>
        List<string> GetListOfDataOutput { get; }
        List<string> GetOrientations { get; }
        bool HighlightDiffInVehicles { get; set; }
        string ItemDataOutputLabelDesc { get; }
        string ItemDescnsDesc { get; set; }
        char KeyAttributeSeparatorCharacter { get; set; }
        bool MergeAttributes { get; set; }
        string OrientationDesc { get; set; }
        RefreshChoice RefreshChoice { get; set; }
        bool RetainBuiltOptionAfterRefreshInReplaceMode { get; set; }
        char SeparatorCharacter { get; set; }
        bool SetControls { get; }
        bool ShowMeWhereVehiclesAreSimilar { get; set; }
        bool UpdateStylesInOldWorkbook { get; set; }
    }
}
