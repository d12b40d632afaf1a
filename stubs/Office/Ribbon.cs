// Stands in for the ribbon interfaces of Office's shared library (assembly Office, namespace
// Microsoft.Office.Core; Office is a host program, not served). The host asks an add-in that
// implements IRibbonExtensibility for its ribbon XML, hands its onLoad callback an IRibbonUI, and
// passes the IRibbonControl that was clicked to the callbacks the XML names.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string ribbonId);
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public interface IRibbonUI
    {
        /// <summary>The host asks again for every control's labels, states and contents.</summary>
        void Invalidate();

        /// <summary>The same for one control.</summary>
        void InvalidateControl(string controlId);
    }
}
