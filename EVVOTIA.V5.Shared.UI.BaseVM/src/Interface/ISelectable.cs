namespace EVVOTIA.V5.Shared.UI.BaseVM.Interface
{
    /// <summary>
    /// An item with a (tri-state) check box.
    /// </summary>
    public interface ISelectable
    {
        bool? IsSelected { get; set; }
    }
}
