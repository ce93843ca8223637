/*
 * Gives a reference link a single child node standing for its whole set of reference-link parts,
 * leaving the per-part nodes to the builder for that set.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Core.UI.VisualNodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
    public class ObjectItemObjectSetBuilder : NodeChildBuilderBase
    {
        /// <summary>
        /// Returns an empty list unless the parent is a reference link with a non-null part set. An
        /// empty part set still yields a node if the factory builds one.
        /// </summary>
        public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
        {
            List<NodeBase> list = new List<NodeBase>();

            QuadriBaseObjectItem objectItem = parent as QuadriBaseObjectItem;
            if (objectItem == null)
            {
                return list;
            }

            QuadriRefLink refLink = parent as QuadriRefLink;
            if (refLink == null)
            {
                return list;
            }

            QuadriRefLinkPartSet refLinkPartSet = refLink.GetRefLinkParts();
            if (refLinkPartSet != null)
            {
                NodeBase nb = factory.Build(refLinkPartSet);
                if (nb != null)
                {
                    list.Add(nb);
                }
            }

            return list;
        }

        public override Type ParentType
        {
            get
            {
                return typeof(QuadriBaseObjectItem);
            }
        }

        /// <summary>
        /// Reports children only for a reference link whose part set is non-null and has at least
        /// one part.
        /// </summary>
        public override bool HasChildren(object parent, NodeFactory factory)
        {
            QuadriRefLink refLink = parent as QuadriRefLink;
            if (refLink == null)
            {
                return false;
            }

            QuadriRefLinkPartSet refLinkPartSet = refLink.GetRefLinkParts();
            if (refLinkPartSet == null || refLinkPartSet.Count == 0)
            {
                return false;
            }

            return true;
        }
    }
}
