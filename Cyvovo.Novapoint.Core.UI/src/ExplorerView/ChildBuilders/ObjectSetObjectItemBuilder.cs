/*
 * Expands a set of reference-link parts into one node per part, in set order; other object sets
 * get no children from this builder.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Core.UI.VisualNodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
    public class ObjectSetObjectItemBuilder : NodeChildBuilderBase
    {
        /// <summary>
        /// Both casts must succeed, so a base object set that is not a part set returns an empty
        /// list. Parts the factory cannot build are skipped, so the result can be shorter than the
        /// set.
        /// </summary>
        public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
        {
            List<NodeBase> list = new List<NodeBase>();

            QuadriBaseObjectSet baseObjectSet = parent as QuadriBaseObjectSet;
            if (baseObjectSet == null)
            {
                return list;
            }

            QuadriRefLinkPartSet refLinkPartSet = parent as QuadriRefLinkPartSet;
            if (refLinkPartSet == null)
            {
                return list;
            }

            if (refLinkPartSet != null)
            {
                for (int i = 0; i < refLinkPartSet.Count; ++i)
                {
                    QuadriRefLinkPart rlp = refLinkPartSet.GetItem(i);
                    NodeBase nb = factory.Build(rlp);
                    if (nb != null)
                    {
                        list.Add(nb);
                    }
                }
            }

            return list;
        }

        public override Type ParentType
        {
            get
            {
                return typeof(QuadriBaseObjectSet);
            }
        }

        /// <summary>
        /// Reports children only for a part set with at least one part, without building any node.
        /// </summary>
        public override bool HasChildren(object parent, NodeFactory factory)
        {
            QuadriRefLinkPartSet refLinkPartSet = parent as QuadriRefLinkPartSet;
            if (refLinkPartSet == null)
            {
                return false;
            }

            if (refLinkPartSet.Count == 0)
            {
                return false;
            }

            return true;
        }
    }
}
