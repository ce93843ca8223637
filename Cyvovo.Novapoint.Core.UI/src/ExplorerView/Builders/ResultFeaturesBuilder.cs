/*
 * Builds a ResultFeaturesNode from a pair of task definition and ExtraNodeType, and keeps the node
 * only when it shows at least one instance.
 */
using System;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Core.Model;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Builders
{
    public class ResultFeaturesBuilder : ExplorerNodeBuilderBase
    {
        public ResultFeaturesBuilder(ModelExplorerControl parent) : base(parent)
        {
        }

        #region Public Methods and Operators

        public override NodeBase Build(object obj, NodeFactory factory)
        {
            if (CanBuildObject(obj))
            {
                ResultFeaturesNode node = new ResultFeaturesNode(obj as Tuple<QuadriTaskDefinition, ExtraNodeType>, ParentControl);
                // When InstanceCount is 0, the node is disposed and null is returned, so a result
                // with nothing to show adds no child.
                if (node.InstanceCount == 0) 
                {
                    node.Dispose();
                    node = null;
                }
                return node;
            }
            return null;
        }

        public override bool CanBuildObject(object obj)
        {
           // Any tuple of this exact generic type is accepted; no search filter applies here,
           // unlike the task and feature type builders.
           if (obj is Tuple<QuadriTaskDefinition, ExtraNodeType>)
           {
              return true;
           }
           return false;
        }

        #endregion Public Methods and Operators

        #region Public Properties

        public override Type ObjectType
        {
            get
            {
                return typeof(Tuple<QuadriTaskDefinition, ExtraNodeType >);
            }
        }

        #endregion Public Properties
    }
}
