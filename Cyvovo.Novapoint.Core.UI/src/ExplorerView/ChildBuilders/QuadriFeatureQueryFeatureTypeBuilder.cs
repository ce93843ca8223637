/*
 * Builds feature-type children under a QuadriFeatureQuery, one per feature type of the query's
 * model that has instances, and updates them from data-manager events subscribed by the base
 * class. When objects are removed, feature-type nodes under a query node whose model lost features
 * recalculate their instance count and are torn down once it reaches zero. When objects are added,
 * existing nodes for their feature types have their counts invalidated, and a feature type with no
 * node yet gets one built under the first query registered for its model.
 */
namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Cyvovo.Core.Model;
    using Cyvovo.Core.UI.VisualNodes;
    using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;

    internal partial class QuadriFeatureQueryFeatureTypeBuilder : QueriesItemBuilderBase
    {
        /// <summary>
        /// A parent that is not a QuadriFeatureQuery fails the cast; CanHandleParent keeps such
        /// parents away. The model is looked up by the query's ModelId, an unknown model yields an
        /// empty list, and feature types with InstanceCount 0 get no node.
        /// </summary>
        public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            List<NodeBase> Return = new List<NodeBase>();

            var query = (QuadriFeatureQuery)parent;
            var model = (QuadriModel)Cyvovo.Core.Application.ApplicationBase.DataManager.FindModel(query.ModelId);
            if (model != null)
            {
                foreach (var ft in model.Project.FeatureTypes.Values)
                {
                    if (ft.InstanceCount > 0)
                    {
                        var ChildNode = factory.Build(ft);
                        if (ChildNode != null)
                        {
                            Return.Add(ChildNode);
                        }
                    }
                }
            }

            return Return;
        }

        public override Type ParentType
        {
            get
            {
                return typeof(QuadriFeatureQuery);
            }
        }

        /// <summary>
        /// Narrows the base check to QuadriFeatureQuery parents, matching the cast in BuildAll.
        /// </summary>
        public override bool CanHandleParent(object parent)
        {
            return base.CanHandleParent(parent) && parent is QuadriFeatureQuery;
        }

        #region Private

        /// <summary>
        /// True when the node's tag is a QuadriBase that is disposed or whose project is disposed;
        /// any other tag, null included, gives false.
        /// </summary>
        private bool IsNeedToRebuild(NodeBase ftNode)
        {
            var ft = ftNode.Tag as QuadriBase;
            if (ft != null)
            {
                if (ft.IsDisposed())
                {
                    return true;
                }
                else if (ft.Project.IsDisposed())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks a ToArray snapshot of the factory's nodes because children are torn down during
        /// the loop. The &amp;&amp; chain short-circuits, so RecalculateInstanceCount runs only for
        /// feature-type nodes under a QueryNode whose model lost features, and only a node whose
        /// count is then zero is removed.
        /// </summary>
        protected override void DataManager_ObjectsRemoved(object sender, ObjectModelEventArgs e)
        {
            var removedModels = GetModelsOfFeatures(e.ObjectCollection);

            foreach (var n in Factory.AllNodes.ToArray())
            {
                var ftNode = n as Nodes.QuadriFeatureTypeNode;
                if (ftNode != null
                    && ftNode.Parent is QueryNode
                    && removedModels.Contains(ftNode.FeatureType.Model)
                    && ftNode.RecalculateInstanceCount()
                    && ftNode.InstanceCount == 0)
                {
                    // remove the feature types without instance
                    var query = this.FindQueryForModel(ftNode.FeatureType.Model);
                    if (query != null)
                    {
                        Factory.TearDownAndRemoveChild(query, ftNode.Tag);
                    }
                }
            }
        }

        /// <summary>
        /// Only the feature-type keys are used here; the per-type counts are ignored.
        /// </summary>
        protected override void DataManager_ObjectsAdded(object sender, ObjectModelEventArgs e)
        {            
            foreach (var ft in GetFeatureTypesOfFeatures(e.ObjectCollection).Keys)
            {
                var nodesOfType = Factory.FindNodes(ft);
                if (nodesOfType != null)
                {
                    foreach (var node in nodesOfType)
                    {
                        (node as Novapoint.Core.UI.ExplorerView.Nodes.QuadriFeatureTypeNode).InvalidateInstanceCount();
                    }
                }
                else
                {
                    // the added item belongs to a FeatureTypeItem which is newly created,
                    // the corresponding query node will be already built,
                    // add a child to the query node to create a FeatureType node 
                    var query = this.FindQueryForModel(ft.Model);
                    if (query != null)
                    {
                        Factory.BuildAndAddChild(query, ft);
                    }
                }
            }
        }

        /// <summary>
        /// get Models of the features
        /// </summary>
        internal static ICollection<QuadriModel> GetModelsOfFeatures(IEnumerable<IObjectBase> features)
        {
            // The dictionary acts as a set: each model is stored once with a dummy value of 1 and
            // the keys are returned; items that are not QuadriFeatureItem are ignored, and empty
            // input gives an empty collection.
            Dictionary<QuadriModel, int> models = new Dictionary<QuadriModel, int>();
            foreach (var feature in features)
            {
                var item = feature as QuadriFeatureItem;
                if (item != null)
                {
                    models[item.Model] = 1;
                }
            }

            return models.Keys;
        }


        /// <summary>
        /// Counts features per feature type, skipping non-feature items; for example, items of
        /// types A, A, B give {A: 2, B: 1}.
        /// </summary>
        internal static Dictionary<QuadriFeatureTypeItem, int> GetFeatureTypesOfFeatures(IEnumerable<IObjectBase> features)
        {
            Dictionary<QuadriFeatureTypeItem, int> featureTypes = new Dictionary<QuadriFeatureTypeItem, int>();
            foreach (var feature in features)
            {
                var item = feature as QuadriFeatureItem;
                if (item != null)
                {
                    int count = 0;

                    var featureType = item.FeatureType;
                    // TryGetValue leaves count at 0 for a type not seen yet, so the first feature
                    // stores 1.
                    featureTypes.TryGetValue(featureType, out count);
                    count++;

                    featureTypes[featureType] = count;
                }
            }

            return featureTypes;
        }

        #endregion
    }
}
