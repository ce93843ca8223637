/*
 * Fills a node whose parent object pairs a feature type with a ready-made feature set, building
 * one child node per feature in that set rather than querying the project. The set is taken as
 * given, with no proxy or association filtering when building. Like the plain feature-type
 * builder, it keeps a reference count of registrations: data-manager handlers are attached on the
 * first registration and detached after the last. Those handlers refresh, remove or add feature
 * nodes as the data manager reports changes.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.VisualNodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
    internal class FeatureTypesFeatureBuilderWithFeatureSet : NodeChildBuilderBase
    {
        /// <summary>
        /// Turns each item of the tuple's second element into a node and skips items for which the
        /// factory returns null. The first element, the feature type, is not used here.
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

            // ParentType declares this tuple type, so the parent is expected to be one, and Item2
            // must be a non-null set.
            Tuple<QuadriFeatureTypeItem, QuadriFeatureSet> resultTuple = parent as Tuple<QuadriFeatureTypeItem, QuadriFeatureSet>;
            for (int i = 0; i < resultTuple.Item2.Count; ++i)
            {
                NodeBase nb = Factory.Build(resultTuple.Item2.GetItem(i));
                if (nb != null)
                {
                    list.Add(nb);
                }
            }

            // Keeps the tuple, and with it the set, reachable until all nodes are built.
            GC.KeepAlive(resultTuple);

            return list;
        }

        public override Type ParentType
        {
            get
            {
                return typeof(Tuple<QuadriFeatureTypeItem, QuadriFeatureSet>);
            }
        }

        /// <summary>
        /// Reports children for every parent without looking at the set; the actual list comes only
        /// from BuildAll.
        /// </summary>
        public override bool HasChildren(object parent, NodeFactory factory)
        {
            return true;
        }

        /// <summary>
        /// Number of live registrations on this instance; the global handlers are attached when it
        /// leaves zero and removed when it returns to zero.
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
        /// Refreshes every node already showing an updated feature; non-feature objects are
        /// ignored.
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
        /// Removes every node of a removed feature from its parent node, in whichever subtree it
        /// appears.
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
                                // A node with no parent is not in the tree; it is skipped and any
                                // later matches in the list are still removed.
                                continue;
                            }
                            parentNode.Children.Remove(child);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a node under the feature's type unless one already sits directly beneath a node
        /// tagged with that type. Unlike the plain feature-type builder, there is no check for a
        /// "Has" association parent. Only proxy features are held back, and only while developer
        /// info is off.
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

                    if ((Novapoint.ShowDeveloperInfo || !feature.IsProxy))
                    {
                        Factory.BuildAndAddChild(feature.FeatureType, feature);
                    }
                }
            }
        }
    }
}
