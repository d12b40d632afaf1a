/*
 * Contract for the printing page model. The six header and footer texts are settable strings, and
 * the header and footer numbers and style codes come from three methods returning string lists,
 * each with a selected string for header and footer. The style printing codes and the footer
 * licence are read-only.
 */
using System.Collections.Generic;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// The printing page: headers and footers and their printing codes.
    /// </summary>
    public interface IPrintingSettings : ISettingsBase
    {
        string CentreFooter { get; set; }
        string CentreHeader { get; set; }
        List<string> GetAllFooterNumbers();
        List<string> GetAllHeaderNumbers();
        List<string> GetAllStyleCodes();
        string GetFooterLabelDesc { get; set; }
        string GetFooterLicence { get; }
        string GetFooterStylePrintingCode { get; }
        string GetHeaderLabelDesc { get; set; }
        string GetHeaderStylePrintingCode { get; }
        string LeftFooter { get; set; }
        string LeftHeader { get; set; }
        string RightFooter { get; set; }
        string RightHeader { get; set; }
        string SelectedFooterNumber { get; set; }
        string SelectedFooterStyleCode { get; set; }
        string SelectedHeaderNumber { get; set; }
        string SelectedHeaderStyleCode { get; set; }
    }
}
