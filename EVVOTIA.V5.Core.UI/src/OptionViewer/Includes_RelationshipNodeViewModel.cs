using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM;

namespace EVVOTIA.V5.Core.UI.OptionViewer
{
    /// <summary>
    /// Relationship node view model.
    /// </summary>
    public class Includes_RelationshipNodeViewModel : RelationshipNodeViewModel
    {
        private bool _showAttributes;
        /// <summary>
        /// Are there any attributes which can be enabled.
        /// </summary>
        public bool ShowAttributes
        {
            get { return _showAttributes; }
            set
            {
                _showAttributes = value;
                OnPropertyChanged(nameof(ShowAttributes));

                // The flag is only passed on when Detail is a CompriseViewModel; any other Detail
                // keeps its own setting.
                if (Detail is CompriseViewModel)
                {
                    ((CompriseViewModel)Detail).ShowAttributes = _showAttributes;
                }

                // Raised after Detail is updated, so bound views re-read CompriseItems with the
                // new attribute state. The string literal won't follow a rename.
                OnPropertyChanged("CompriseItems");
            }
        }

        #region Constructors
        /// <summary>
        /// Constructor with no arguments.
        /// </summary>
        public Includes_RelationshipNodeViewModel() : base() { }

        /// <summary>
        /// Constructor with 2 parameters.
        /// </summary>
        /// <param name="relationShipNode"></param>
        /// <param name="relationshipType"></param>
        public Includes_RelationshipNodeViewModel(IRelationshipNode relationShipNode, RelationshipType relationshipType) : base(relationShipNode, relationshipType) { }
        #endregion
    }
}
