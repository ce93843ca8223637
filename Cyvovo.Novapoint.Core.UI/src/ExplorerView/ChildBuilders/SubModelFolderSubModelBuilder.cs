/*
 * Builds one child node per QuadriSubModel when the parent object is a List<QuadriSubModel>,
 * keeping the list's order and dropping sub-models the factory builds no node for.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Cyvovo.Core.UI.VisualNodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
    public class SubModelFolderSubModelBuilder : NodeChildBuilderBase
    {
        #region Overrides of NodeBuilderBase

        /// <summary>
        /// A null parent or one of another type yields an empty list.
        /// </summary>
        public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
        {
            List<NodeBase> children = new List<NodeBase>();
            List<QuadriSubModel> subModels = parent as List<QuadriSubModel>;
            if (subModels == null) { return children; }
            foreach (QuadriSubModel subModel in subModels)
            {
                NodeBase node = factory.Build(subModel);
                if (node != null) { children.Add(node); }
            }
            return children;
        }

        public override Type ParentType
        {
            get { return typeof(List<QuadriSubModel>); }
        }

        /// <summary>
        /// Returns false for a list parent that is missing, a null factory or an empty list;
        /// otherwise the answer comes from factory.FindBuilder over the sub-models, with true
        /// meaning a builder was found.
        /// </summary>
        public override bool HasChildren(object parent, NodeFactory factory)
        {
            List<QuadriSubModel> subModels = parent as List<QuadriSubModel>;
            if (subModels == null || factory == null) { return false; }

            if(subModels.Count == 0)
            {
                return false;
            }

            NodeBuilderBase builder = null;

            foreach(QuadriSubModel subModel in subModels)
            {
                builder = factory.FindBuilder(subModel);
            }

            if(builder == null)
                return false;

            return true;
        }
        #endregion
    }
}
