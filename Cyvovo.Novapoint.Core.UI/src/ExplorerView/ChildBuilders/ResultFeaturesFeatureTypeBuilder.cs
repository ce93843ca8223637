/*
 * Builds, for a task-definition node, one child per feature type found in the definition's last
 * execution result. BuildAll runs the result query in memory, groups the resulting feature ids by
 * type, and for each feature type of the result model that has ids it builds a node from that type
 * paired with a new feature set holding just those features. One builder serves many parents, so a
 * counter makes it subscribe to the data manager's update, add and remove events for the first
 * parent and unsubscribe after the last. Those handlers refresh, remove or add feature nodes
 * located through the factory.
 */
using log4net;
using System;
using System.Collections.Generic;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Builders;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
    class ResultFeaturesFeatureTypeBuilder : NodeChildBuilderBase
    {
        /// <summary>
        /// Number of parents currently registered; 0 means the DataManager handlers are detached.
        /// </summary>
        private int m_RegisterCount;

        #region Overrides of NodeBuilderBase

        /// <summary>
        /// parent must be the Tuple named in ParentType, or the cast throws. Children follow the
        /// order of the model project's FeatureTypes values, not the result set's order, and types
        /// with no features in the result get no node. Example: ids grouped as {7: [1, 2], 9: [5]}
        /// give two nodes, one whose set holds features 1 and 2 and one holding feature 5, provided
        /// types 7 and 9 exist in the project.
        /// </summary>
        public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
        {
            if (parent == null) { throw new ArgumentNullException("parent"); }
            if(factory == null) { throw new ArgumentNullException("factory"); }

            List<NodeBase> children = new List<NodeBase>();

            QuadriFeatureQuery resultQuery = ((Tuple<QuadriTaskDefinition, ExtraNodeType>)parent).Item1.LastExecution.ResultQuery;
            if(resultQuery != null)
            {
                // The list stays empty if there is no result query, the run gives no
                // QuadriFeatureSet, or the model is not found as a QuadriModel.
                IObjectSet resultSet = ApplicationBase.DataManager.RunQueryInMemory(resultQuery);
                QuadriFeatureSet resultFeatureSet = resultSet as QuadriFeatureSet;
                if(resultFeatureSet != null)
                {
                    Dictionary<int, List<int>> fsFeatureIdsByTypeList = resultFeatureSet.GetFeatureIdsByTypeList();
                    QuadriModel resultModel = ApplicationBase.DataManager.FindModel(resultFeatureSet.Model.ModelId) as QuadriModel;
                    if(resultModel != null)
                    {
                        foreach (QuadriFeatureTypeItem modelFeatureType in resultModel.Project.FeatureTypes.Values)
                        {
                            if (fsFeatureIdsByTypeList.ContainsKey(modelFeatureType.FeatureTypeId))
                            {
                                // Each type gets its own empty set from the result set's project,
                                // so the child nodes do not share a feature set.
                                QuadriFeatureSet newFeatureSet = resultFeatureSet.Project.GetEmptyFeatureSet();
                                List<Int32> fsFeatureIds;
                                if (fsFeatureIdsByTypeList.TryGetValue(modelFeatureType.FeatureTypeId, out fsFeatureIds))
                                {
                                    foreach (Int32 fsFeatureId in fsFeatureIds)
                                    {
                                        QuadriFeatureItem foundItem = resultFeatureSet.GetItemFromID(fsFeatureId);
                                        newFeatureSet.AddItem(foundItem);
                                    }
                                }
                                Tuple<QuadriFeatureTypeItem, QuadriFeatureSet> defTag = new Tuple<QuadriFeatureTypeItem, QuadriFeatureSet>(modelFeatureType, newFeatureSet);
                                NodeBase viewFeatureNode = factory.Build(defTag);
                                if (viewFeatureNode != null) { children.Add(viewFeatureNode); }
                            }
                        }
                    }
                }
            }

            return children;
        }

        public override Type ParentType
        {
            get { return typeof(Tuple<QuadriTaskDefinition, ExtraNodeType>); }
        }

        /// <summary>
        /// Always true, even when the task has no result query or no matching features.
        /// </summary>
        public override bool HasChildren(object parent, NodeFactory factory)
        {
            return true;
        }

        /// <summary>
        /// Only the first registration attaches the handlers, so each event reaches this builder
        /// once however many parents are registered.
        /// </summary>
        protected override void RegisterParentEventHandlers(object parent)
        {
            base.RegisterParentEventHandlers(parent);

            if (m_RegisterCount == 0)
            {
                IDataManager dataManager = ApplicationBase.DataManager;
                dataManager.ObjectsUpdated += new EventHandler<ObjectModelEventArgs>(DataManager_ObjectsUpdated);
                dataManager.ObjectsAdded += new EventHandler<ObjectModelEventArgs>(DataManager_ObjectsAdded);
                dataManager.ObjectsRemoved += new EventHandler<ObjectModelEventArgs>(DataManager_ObjectsRemoved);
            }
            m_RegisterCount++;
        }

        /// <summary>
        /// Calls must pair with RegisterParentEventHandlers; the handlers are detached when the
        /// count returns to 0.
        /// </summary>
        protected override void UnregisterParentEventHandlers(object parent)
        {
            base.UnregisterParentEventHandlers(parent);

            m_RegisterCount--;
            if (m_RegisterCount == 0)
            {
                IDataManager dataManager = ApplicationBase.DataManager;
                dataManager.ObjectsUpdated -= new EventHandler<ObjectModelEventArgs>(DataManager_ObjectsUpdated);
                dataManager.ObjectsAdded -= new EventHandler<ObjectModelEventArgs>(DataManager_ObjectsAdded);
                dataManager.ObjectsRemoved -= new EventHandler<ObjectModelEventArgs>(DataManager_ObjectsRemoved);
            }
        }

        /// <summary>
        /// Only QuadriFeatureItem objects are handled, and each node showing the feature is
        /// refreshed in place rather than rebuilt.
        /// </summary>
        private void DataManager_ObjectsUpdated(object sender, ObjectModelEventArgs e)
        {
            foreach (IObjectBase objectBase in e.ObjectCollection)
            {
                QuadriFeatureItem feature = objectBase as QuadriFeatureItem;
                if (feature != null)
                {
                    LogManager.GetLogger(GetType()).DebugFormat("FeatureTypesFeatureBuilderWithFeatureSet, Feature updated {0}", feature);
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
        /// Removes the feature's node from its parent at every place it appears in the tree.
        /// </summary>
        private void DataManager_ObjectsRemoved(object sender, ObjectModelEventArgs e)
        {
            foreach (IObjectBase objectBase in e.ObjectCollection)
            {
                QuadriFeatureItem feature = objectBase as QuadriFeatureItem;
                if (feature != null)
                {
                    LogManager.GetLogger(GetType()).DebugFormat("FeatureTypesFeatureBuilderWithFeatureSet, Feature removed {0}", feature.FeatureId);
                    List<NodeBase> nodes = Factory.FindNodes(feature);
                    if (nodes != null)
                    {
                        // Skips a node found with no parent; later nodes in the list are still
                        // removed from the tree.
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            NodeBase parentNode = nodes[i].Parent;
                            if (parentNode == null) { continue; }
                            parentNode.Children.Remove(nodes[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A feature is skipped if a node for it already sits under a parent whose Tag equals the
        /// feature's FeatureType, so adding the same feature twice does not duplicate it. Otherwise
        /// a node is built under the feature type, except that proxy features appear only when
        /// ShowDeveloperInfo is set.
        /// </summary>
        private void DataManager_ObjectsAdded(object sender, ObjectModelEventArgs e)
        {
            foreach (IObjectBase objectBase in e.ObjectCollection)
            {
                QuadriFeatureItem feature = objectBase as QuadriFeatureItem;
                if (feature != null)
                {
                    List<NodeBase> nodes = Factory.FindNodes(feature);
                    if (nodes != null)
                    {
                        bool featureExistAsChild = false;
                        foreach (NodeBase featureNode in nodes)
                        {
                            if (featureNode.Parent != null)
                            {
                                if (Object.Equals(feature.FeatureType, featureNode.Parent.Tag))
                                {
                                    featureExistAsChild = true;
                                }
                            }
                        }
                        // continue moves on to the next object in the event, not out of the whole
                        // loop.
                        if (featureExistAsChild == true) { continue; }
                    }

                    // Configuration preference for developer
                    if (Novapoint.ShowDeveloperInfo || !feature.IsProxy)
                    {
                        // The feature type object is the parent here, matching the parent Tag
                        // compared above.
                        Factory.BuildAndAddChild(feature.FeatureType, feature);
                    }
                }
            }
        }
        #endregion
    }
}
