/*
 * Fills a feature-type node in the model explorer with one node per feature of that type, and
 * keeps those nodes in step with the global data manager. GetFeaturesToPresent picks the features:
 * all of them in developer mode, otherwise only non-proxy ones. When associations between features
 * are shown, it keeps only features with no "Has" association parent, since those appear beneath
 * their parent feature instead. HasChildren and BuildAll share that selection, so the expansion
 * state matches the built children. The data-manager handlers are attached once for all parents
 * this builder serves, and they refresh, remove or add feature nodes as objects change.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.VisualNodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
    internal class FeatureTypesFeatureBuilder : NodeChildBuilderBase
    {
        /// <summary>
        /// Builds the child nodes for one feature-type item. It throws if either argument is null
        /// and returns an empty list when the project returns no feature set. Items the factory
        /// builds no node for are skipped.
        /// </summary>
        public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }

            List<NodeBase> list = new List<NodeBase>();

            // The cast assumes the parent is a feature-type item, matching ParentType; any other
            // non-null object throws an InvalidCastException.
            QuadriFeatureSet set = GetFeaturesToPresent((QuadriFeatureTypeItem)parent);
            if (set != null)
            {
                for (int i = 0; i < set.Count; ++i)
                {
                    NodeBase nb = Factory.Build(set.GetItem(i));
                    if (nb != null)
                    {
                        list.Add(nb);
                    }
                }
                // Keeps the set reachable until every item has been turned into a node.
                GC.KeepAlive(set);
            }

            return list;
        }

        /// <summary>
        /// Returns the features shown under a feature type, or null when the project has no set for
        /// that type. Example: with developer info off and associations shown, a type holding a
        /// proxy feature, a feature with a "Has" parent and a plain feature yields a set with only
        /// the plain feature.
        /// </summary>
        public static QuadriFeatureSet GetFeaturesToPresent(QuadriFeatureTypeItem ft)
        {
            QuadriFeatureSet featureSet = ft.Project.GetFeaturesByType(ft.FeatureTypeId, true);

            if (featureSet != null)
            {
                return GetFeaturesAtTopLevel(Novapoint.ShowDeveloperInfo ? featureSet : featureSet.GetNonProxyFeatures());
            }

            // Here featureSet is null; callers check the result for null.
            return featureSet;
        }

        /// <summary>
        /// When associations are hidden, the input set is returned as is. Otherwise a new, empty
        /// set from the same project collects only the features whose "Has" parent set is null or
        /// empty, in their original order.
        /// </summary>
        private static QuadriFeatureSet GetFeaturesAtTopLevel(QuadriFeatureSet featureSet)
        {
            if (!ModelExplorerView.ShowAssociationsBetweenFeatures)
            {
                return featureSet;
            }

            QuadriFeatureSet set = featureSet.Project.GetEmptyFeatureSet();
            for (int i = 0; i < featureSet.Count; ++i)
            {
                QuadriFeatureItem feature = featureSet.GetItem(i);
                QuadriFeatureSet parentSet = feature.GetAssociationParents(QuadriAffiliationType.Has);

                if (parentSet == null || parentSet.Count == 0)
                {
                    set.AddItem(feature);
                }
            }

            return set;
        }

        public override Type ParentType
        {
            get
            {
                return typeof(QuadriFeatureTypeItem);
            }
        }

        /// <summary>
        /// Uses the same selection as BuildAll, so a type whose only features are proxies reports
        /// no children unless developer info is on. A parent of another type gives false instead of
        /// an exception.
        /// </summary>
        public override bool HasChildren(object parent, NodeFactory factory)
        {
            QuadriFeatureTypeItem ft = parent as QuadriFeatureTypeItem;
            if (ft == null)
            {
                return false;
            }

            QuadriFeatureSet set = GetFeaturesToPresent(ft);
            return set != null && set.Count > 0;
        }

        /// <summary>
        /// Counts the parents registered through this builder instance, so the global handlers are
        /// attached on the first registration and detached after the last one. Example: two
        /// registrations give 2 with one set of handlers; one unregister leaves 1 and the handlers
        /// stay; the second brings the count to 0 and removes them.
        /// </summary>
        private int m_RegisterCount = 0;

        protected override void RegisterParentEventHandlers(object parent)
        {
            base.RegisterParentEventHandlers(parent);
            if (m_RegisterCount == 0)
            {
                IDataManager dataManager = ApplicationBase.DataManager;
                dataManager.ObjectsUpdated += DataManager_ObjectsUpdated;
                dataManager.ObjectsAdded += DataManager_ObjectsAdded;
                dataManager.ObjectsRemoved += DataManager_ObjectsRemoved;
            }
            m_RegisterCount++;
        }

        protected override void UnregisterParentEventHandlers(object parent)
        {
            base.UnregisterParentEventHandlers(parent);

            // Calls must pair with earlier registrations: the handlers come off only when the
            // count returns exactly to zero.
            m_RegisterCount--;
            if (m_RegisterCount == 0)
            {
                IDataManager dataManager = ApplicationBase.DataManager;
                dataManager.ObjectsUpdated -= DataManager_ObjectsUpdated;
                dataManager.ObjectsAdded -= DataManager_ObjectsAdded;
                dataManager.ObjectsRemoved -= DataManager_ObjectsRemoved;
            }
        }

        /// <summary>
        /// Refreshes every existing node for each updated feature, wherever it sits in the tree;
        /// objects that are not features are ignored.
        /// </summary>
        private void DataManager_ObjectsUpdated(object sender, ObjectModelEventArgs e)
        {
            foreach (IObjectBase iObj in e.ObjectCollection)
            {
                QuadriFeatureItem feature = iObj as QuadriFeatureItem;
                if (feature != null)
                {
                    List<NodeBase> nodes = Factory.FindNodes(feature);
                    if (nodes != null)
                    {
                        foreach (NodeBase node in nodes)
                        {
                            node.Refresh();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches every node showing a removed feature from its parent, so the feature disappears
        /// both under its feature type and under any association parent.
        /// </summary>
        private void DataManager_ObjectsRemoved(object sender, ObjectModelEventArgs e)
        {
            foreach (IObjectBase iObj in e.ObjectCollection)
            {
                QuadriFeatureItem feature = iObj as QuadriFeatureItem;
                if (feature != null)
                {
                    List<NodeBase> nodes = Factory.FindNodes(feature);
                    if (nodes != null)
                    {
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            NodeBase child = nodes[i];

                            NodeBase parentNode = child.Parent;
                            if (parentNode == null)
                            {
                                // Skips a node that is already detached; the remaining matches
                                // are still removed.
                                continue;
                            }
                            parentNode.Children.Remove(child);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a node for a newly added feature under its feature-type node unless such a node
        /// already exists. It applies the same proxy and association rules as GetFeaturesToPresent.
        /// </summary>
        private void DataManager_ObjectsAdded(object sender, ObjectModelEventArgs e)
        {
            foreach (IObjectBase iObj in e.ObjectCollection)
            {
                QuadriFeatureItem feature = iObj as QuadriFeatureItem;
                if (feature != null)
                {
                    List<NodeBase> nodes = Factory.FindNodes(feature);
                    if (nodes != null)
                    {
                        bool nodeFoundWithCorrectFeatureTypeParent = false;
                        foreach (NodeBase child in nodes)
                        {
                            // Skips the add if the feature already sits under its feature-type
                            // node. A node found only under an association parent does not count,
                            // so a top-level node is added as well, unless the check below finds a
                            // "Has" parent.
                            if (child.Parent != null && object.Equals(feature.FeatureType, child.Parent.Tag))
                            {
                                nodeFoundWithCorrectFeatureTypeParent = true;
                            }
                        }

                        if (nodeFoundWithCorrectFeatureTypeParent)
                        {
                            continue;
                        }
                    }

                    // As in GetFeaturesAtTopLevel, a feature with a "Has" association parent is
                    // listed only under that parent while associations are shown.
                    QuadriFeatureSet parentSet = ModelExplorerView.ShowAssociationsBetweenFeatures ? feature.GetAssociationParents(QuadriAffiliationType.Has) : null;
                    // Example: with developer info off, a proxy feature is never added. With
                    // developer info on, the proxy is added as long as it has no "Has" parent
                    // while associations are shown.
                    if ((Novapoint.ShowDeveloperInfo || !feature.IsProxy) && (parentSet == null || parentSet.Count == 0))
                    {
                        Factory.BuildAndAddChild(feature.FeatureType, feature);
                    }
                }
            }
        }
    }
}
