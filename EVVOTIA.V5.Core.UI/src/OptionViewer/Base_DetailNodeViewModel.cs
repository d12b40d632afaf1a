/*
 * Supplies change notification plus two empty virtual hooks, ClearType and SetType, for subclasses
 * to override.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

namespace EVVOTIA.V5.Core.UI.OptionViewer
{
    public class Base_DetailNodeViewModel : Notifier
    {
        internal virtual void ClearType()
        { }

        internal virtual void SetType(NodeType currentNodeType)
        { }
    }
}
