/*
 * Extends the relationship node view model with selection state for a warning view. Setting a flag
 * raises change notifications. Two derived string properties return "Visible" or "Hidden" for a
 * pair of icons: at most one of them is visible, and both are hidden when HideSelectUnselectIcon
 * is set. For option nodes, the node's option is wrapped in an OptionViewModel at construction.
 * For other nodes, optionViewModel stays null.
 */
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI.OptionViewer.Warning
{
    public class RelationshipNodeViewModel : OptionViewer.RelationshipNodeViewModel
    {
        private bool _isSelected;
        private bool _isSelectedForBuildUnbuild;
        private bool _hideSelectUnselectIcon;

        private OptionViewModel _optionViewModel;
        public OptionViewModel optionViewModel { get { return _optionViewModel; }}

        public bool IsSelected
        {
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
            get { return _isSelected; }
        }

        public bool IsSelectedForBuildUnbuild
        {
            get { return _isSelectedForBuildUnbuild; }
            // The derived visibility properties read this flag, so they are notified as well;
            // without those calls, bound icons would keep their old state.
            set { _isSelectedForBuildUnbuild = value;
            OnPropertyChanged("IsSelectedForBuildUnbuild");
            OnPropertyChanged("IsSelectedForBuildingUnbuilding");
            OnPropertyChanged("IsNotSelectedForBuildingUnbuilding");
            }
        }

        public bool HideSelectUnselectIcon
        {
            get { return _hideSelectUnselectIcon; }
            set
            {
                _hideSelectUnselectIcon = value;
                OnPropertyChanged("HideSelectUnselectIcon");
                OnPropertyChanged("IsSelectedForBuildingUnbuilding");
                OnPropertyChanged("IsNotSelectedForBuildingUnbuilding");
            }
        }

        public string IsSelectedForBuildingUnbuilding
        {
            get
            {
                // Example: with IsSelectedForBuildUnbuild true and the icon not hidden, this gives
                // "Visible" and the property below gives "Hidden".
                if (HideSelectUnselectIcon || !IsSelectedForBuildUnbuild)
                    return "Hidden";
                return "Visible";
            }
        }
        
        public string IsNotSelectedForBuildingUnbuilding
        {
            get
            {
                if (HideSelectUnselectIcon || IsSelectedForBuildUnbuild)
                    return "Hidden";
                return "Visible";
            }
        }
        public RelationshipNodeViewModel()
        {
        }


        public RelationshipNodeViewModel(IRelationshipNode relationShipNode)
            : base(relationShipNode)
        {
            var option = GetOption();
            // GetOption returns null for nodes that are not option nodes, so no OptionViewModel is
            // created for them.
            if (option!=null)
                _optionViewModel = new OptionViewModel(GetOption());

        }

        public IOption GetOption()
        {
            var relationShipNode = _relationShipNode as IRelationshipOptionNode;
            return relationShipNode == null ? null : relationShipNode.Option;
        }
    }
}
