/*
 * Builds the object-item children of an object item from two sources. For a feature, these are the
 * features reached through its attributes when associations between features are shown; for a
 * reference link, they are its detailed net elements. A parent that is both gets the feature
 * children first, then the net elements. HasChildren answers from the same two sources.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Core.UI.VisualNodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
    public partial class ObjectItemObjectItemBuilder : NodeChildBuilderBase
    {
        /// <summary>
        /// Non-object items give an empty list, and so do object items that are neither features
        /// nor reference links.
        /// </summary>
        public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
        {
            List<NodeBase> list = new List<NodeBase>();

            QuadriBaseObjectItem objectItem = parent as QuadriBaseObjectItem;
            if (objectItem == null)
            {
                return list;
            }

            QuadriFeatureItem feature = parent as QuadriFeatureItem;
            if (feature != null)
            {
                List<QuadriFeatureItem> childrenFeatures = GetFeatureChildren(feature);
                for (int i = 0; i < childrenFeatures.Count; ++i)
                {
                    NodeBase nb = factory.Build(childrenFeatures[i]);
                    if (nb != null)
                    {
                        list.Add(nb);
                    }
                }
            }

            // A parent that is not a reference link stops here with only its feature children, if
            // any.
            QuadriRefLink refLink = parent as QuadriRefLink;
            if (refLink == null)
            {
                return list;
            }

            QuadriNetElementSet netElementSet = refLink.GetDetailedNetElements();
            if (netElementSet != null)
            {
                for (int i = 0; i < netElementSet.Count; ++i)
                {
                    QuadriNetElementItem netElementItem = netElementSet.GetItem(i);
                    NodeBase nb = factory.Build(netElementItem);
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
                return typeof(QuadriBaseObjectItem);
            }
        }

        /// <summary>
        /// Returns true as soon as either source is non-empty, checking feature children before net
        /// elements.
        /// </summary>
        public override bool HasChildren(object parent, NodeFactory factory)
        {
            QuadriFeatureItem feature = parent as QuadriFeatureItem;
            if (feature != null)
            {
                // Computes the full child list just to test whether it is empty. A feature
                // without association children may still be a reference link with net elements.
                if (GetFeatureChildren(feature).Count > 0)
                {
                    return true;
                }
            }

            QuadriRefLink refLink = parent as QuadriRefLink;
            if (refLink == null)
            {
                return false;
            }

            QuadriNetElementSet netElementSet = refLink.GetDetailedNetElements();
            if (netElementSet == null || netElementSet.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an empty list when associations are hidden. Otherwise each attribute is passed
        /// in order to FeatureChildren along with the one shared result list.
        /// </summary>
        public static List<QuadriFeatureItem> GetFeatureChildren(QuadriFeatureItem feature)
        {
            List<QuadriFeatureItem> childrenList = new List<QuadriFeatureItem>();
            if (!ModelExplorerView.ShowAssociationsBetweenFeatures)
            {
                return childrenList;
            }

            QuadriAttributeSet attributes = feature.Attributes;
            for (int i = 0; i < attributes.Count; i++)
            {
                FeatureChildren(attributes.GetAttributeAt(i), childrenList);
            }

            return childrenList;
        }
    }
}
