/*
 * Wraps a relationship tree node for display and builds a detail view model that depends on the
 * node's concrete kind. The node constructors run InitialiseDetail, which sets NodeType from an
 * operator parent before any detail is built, because the details receive that value. Option nodes
 * get an Option_DetailNodeViewModel with the node type as text. Item-value nodes get a
 * CompriseViewModel that carries the node's Not flag. Other nodes, and the parameterless
 * constructor, leave Detail null.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

namespace EVVOTIA.V5.Core.UI.OptionViewer
{
    public class RelationshipNodeViewModel : Notifier
    {
        protected IRelationshipNode _relationShipNode;
        /// <summary>
        /// Stays Include unless the two-argument constructor supplies a type.
        /// </summary>
        protected RelationshipType _relationShipType = RelationshipType.Include;

        public NodeType? NodeType { get; internal set; }
        public Base_DetailNodeViewModel Detail { get; set; }

        private int _depth;
        public int Depth
        {
            get { return _depth; }
            set { _depth = value; }
        }


        private int _branch;
        public int Branch
        {
            get { return _branch; }
            set { _branch = value; }
        }

        public RelationshipNodeViewModel()
        {
        }

        public RelationshipNodeViewModel(IRelationshipNode relationShipNode)
        {
            _relationShipNode = relationShipNode;
            InitialiseDetail();
        }

        public RelationshipNodeViewModel(IRelationshipNode relationShipNode, RelationshipType relationshipType)
        {
            _relationShipType = relationshipType;
            _relationShipNode = relationShipNode;
            InitialiseDetail();
        }

        private void InitialiseDetail()
        {
            SetNodeType();

            if (_relationShipNode is IRelationshipOptionNode)
            {
                // Type is empty text when the parent is not an operator node.
                Detail = new Option_DetailNodeViewModel(_relationShipNode as IRelationshipOptionNode) { Type = NodeType.HasValue ? NodeType.Value.ToString() : string.Empty };
            }
            else if (_relationShipNode is IRelationshipItemValueNode)
            {
                var node =_relationShipNode as IRelationshipItemValueNode;
                Detail = new CompriseViewModel(node.ItemValue, node.Not, NodeType);
            }
        }

        private void SetNodeType()
        {
            // A root node, or one whose parent is not an operator node, leaves NodeType null.
            // _relationShipNode must already be set, since Parent is read on it.
            if (_relationShipNode.Parent is IRelationshipOperatorNode)
            {
                NodeType = ((IRelationshipOperatorNode)(_relationShipNode.Parent)).NodeType;
            }
        }


    }
}
