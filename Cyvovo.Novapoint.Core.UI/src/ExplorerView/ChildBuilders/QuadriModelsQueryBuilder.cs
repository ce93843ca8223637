/*
 * Supplies the explorer-tree children of a QuadriModel: one query node for all of the model's
 * features and one for all of its net elements, both built through the NodeFactory. Once parent
 * handlers are registered, permanent add, remove and update events and every batch update call
 * UpdateQueriesOnModel, which rebuilds the feature query node and adds any query node that is
 * missing. When a model reload starts, the children of each feature or net-element query node
 * under the model's nodes are torn down. Passes slower than 50 ms are logged as warnings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using log4net;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
    public class QuadriModelsQueryBuilder : NodeChildBuilderBase
    {
        /// <summary>
        /// Shared by all instances and used only for the timing warnings.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns an empty list when parent is null or not a QuadriModel. Otherwise the feature
        /// query comes first and the net-element query second, and a query the factory builds no
        /// node for is left out, so the list holds zero, one or two nodes.
        /// </summary>
        public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
        {
            List<NodeBase> children = new List<NodeBase>();
            QuadriModel quadriModel = parent as QuadriModel;
            if (quadriModel == null) { return children; }

            // Both queries are keyed by the model's ModelId with SelectAll set, the same shape
            // UpdateQueriesOnModel creates when it adds a missing query.
            QuadriFeatureQuery quadriFeatureQuery = new QuadriFeatureQuery(quadriModel.ModelId) { SelectAll = true };
            QuadriNetElementQuery quadriNetElementQuery = new QuadriNetElementQuery(quadriModel.ModelId) { SelectAll = true };
            foreach(IQuery quadriQuery in new IQuery[]{quadriFeatureQuery, quadriNetElementQuery})
            {
                NodeBase node = factory.Build(quadriQuery);
                if(node != null)
                {
                    children.Add(node);
                }
            }
            
            return children;
        }

        public override Type ParentType
        {
            get { return typeof(QuadriModel); }
        }

        /// <summary>
        /// Always true without looking at parent, so a model is reported as having children even
        /// when BuildAll would return none.
        /// </summary>
        public override bool HasChildren(object parent, NodeFactory factory)
        {
            return true;
        }

        /// <summary>
        /// The direct cast throws InvalidCastException for a parent of another type. Add and remove
        /// events share one handler.
        /// </summary>
        protected override void RegisterParentEventHandlers(object parent)
        {
            base.RegisterParentEventHandlers(parent);

            QuadriModel quadriModel = (QuadriModel)parent;
            quadriModel.ObjectsAdded += new EventHandler<ObjectModelEventArgs>(QuadriModelObjectsAddedOrRemoved);
            quadriModel.ObjectsRemoved += new EventHandler<ObjectModelEventArgs>(QuadriModelObjectsAddedOrRemoved);
            quadriModel.BatchUpdatePerformed += new EventHandler<ObjectModelBatchEventArgs>(QuadriModelBatchUpdatePerformed);
            quadriModel.ReloadModelStarting += new EventHandler<ModelEventArgs>(QuadriModelReloadModelStarting);
            quadriModel.ReloadModelPerformed += new EventHandler<ModelEventArgs>(QuadriModelReloadModelPerformed);
            quadriModel.ObjectsUpdated += new EventHandler<ObjectModelEventArgs>(QuadriModelObjectsUpdated);
        }

        /// <summary>
        /// Each -= with a new delegate still removes the one added, because delegates compare equal
        /// by target and method. The list must stay in step with RegisterParentEventHandlers, or
        /// the model keeps calling into this builder.
        /// </summary>
        protected override void UnregisterParentEventHandlers(object parent)
        {
            base.UnregisterParentEventHandlers(parent);

            QuadriModel quadriModel = (QuadriModel)parent;
            quadriModel.ObjectsAdded -= new EventHandler<ObjectModelEventArgs>(QuadriModelObjectsAddedOrRemoved);
            quadriModel.ObjectsRemoved -= new EventHandler<ObjectModelEventArgs>(QuadriModelObjectsAddedOrRemoved);
            quadriModel.BatchUpdatePerformed -= new EventHandler<ObjectModelBatchEventArgs>(QuadriModelBatchUpdatePerformed);
            quadriModel.ReloadModelStarting -= new EventHandler<ModelEventArgs>(QuadriModelReloadModelStarting);
            quadriModel.ReloadModelPerformed -= new EventHandler<ModelEventArgs>(QuadriModelReloadModelPerformed);
            quadriModel.ObjectsUpdated -= new EventHandler<ObjectModelEventArgs>(QuadriModelObjectsUpdated);
        }

        /// <summary>
        /// Walks every tree node that shows qm and sorts its QueryNode children by the type of
        /// their Tag. If a feature query is present, the factory rebuilds and replaces that child
        /// type under qm from the query object taken from the tree; otherwise a new select-all
        /// feature query is added. A missing net-element query is added the same way, but an
        /// existing one is left untouched. Example: a node holding only a net-element query gets a
        /// new feature query and nothing else.
        /// </summary>
        private void UpdateQueriesOnModel(QuadriModel qm)
        {
            // Timing covers the whole pass, including the FindNodes lookup.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            List<NodeBase> nodes = Factory.FindNodes(qm);
            if(nodes == null) { return; }
            QuadriFeatureQuery quadriFeatureQuery = null;
            // These flags are reset per parent node, so each node gets the query nodes it lacks.
            bool foundQuadriFeatureQuery = false;
            bool foundNetElementQuery = false;
            foreach (NodeBase parentNode in nodes)
            {
                foundQuadriFeatureQuery = false;
                foundNetElementQuery = false;
                // The Tag of each QueryNode holds the query object it was built from, which is
                // what the type tests below rely on.
                NodeBase[] queryNodes = parentNode.Children.FindAllNodesOfType(typeof(QueryNode));
                foreach(NodeBase queryNode in queryNodes)
                {
                    if (queryNode.Tag is QuadriFeatureQuery)
                    {
                        foundQuadriFeatureQuery = true;
                        quadriFeatureQuery = (QuadriFeatureQuery)queryNode.Tag;
                    }
                    else if (queryNode.Tag is QuadriNetElementQuery)
                    {
                        foundNetElementQuery = true;
                    }
                }
                if (foundQuadriFeatureQuery)
                {
                    Factory.BuildAndReplaceChildType(qm, quadriFeatureQuery);
                }
                else
                {
                    QuadriFeatureQuery quadriFeatureQuery2 = new QuadriFeatureQuery(qm.ModelId) { SelectAll = true };
                    Factory.BuildAndAddChild(qm, quadriFeatureQuery2);
                }
                if (!foundNetElementQuery)
                {
                    QuadriNetElementQuery netElementQuery = new QuadriNetElementQuery(qm.ModelId) { SelectAll = true };
                    Factory.BuildAndAddChild(qm, netElementQuery);
                }
            }
            sw.Stop();
            // Only passes over 50 ms are logged; faster ones leave no trace.
            if (sw.ElapsedMilliseconds > 50)
            {
                m_log.WarnFormat("ModelExplorer.QuadriModelsQueryBuilder.UpdateQueriesOnModel {0} ms!", sw.ElapsedMilliseconds);
            }
        }

        private void QuadriModelBatchUpdatePerformed(object sender, ObjectModelBatchEventArgs e)
        {
            // Every batch update triggers a full pass, with no PermanentChange check, unlike the
            // single-object events.
            UpdateQueriesOnModel(sender as QuadriModel);
        }

        private void QuadriModelObjectsAddedOrRemoved(object sender, ObjectModelEventArgs e)
        {
            // Only permanent changes rebuild the query nodes; other changes are ignored here.
            if (e.PermanentChange)
            {
                UpdateQueriesOnModel(sender as QuadriModel);
            }
        }

        private void QuadriModelObjectsUpdated(object sender, ObjectModelEventArgs e)
        {
            if (e.PermanentChange)
            {
                UpdateQueriesOnModel(sender as QuadriModel);
            }
        }

        /// <summary>
        /// Collects each QueryNode child of each node showing the model, keeps those tagged with a
        /// feature or net-element query, and passes each to TearDownAndRemoveAllChildren. Query
        /// nodes with other tags are left alone. Nothing is done when FindNodes gives null.
        /// </summary>
        private void QuadriModelReloadModelStarting(object sender, ModelEventArgs e)
        {
            QuadriModel qm = sender as QuadriModel;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            List<NodeBase> modelNodes = Factory.FindNodes(qm);
            if (modelNodes == null) { return; }
            // Both LINQ queries are lazy and are only evaluated while the foreach below enumerates
            // them.
            var queryNodes = from parentNode in modelNodes from node in parentNode.Children.FindAllNodesOfType(typeof (QueryNode)) select new { parentNode, node };
            var nodesToRemove = from queryNode in queryNodes where queryNode.node.Tag is QuadriFeatureQuery || queryNode.node.Tag is QuadriNetElementQuery select queryNode.node;
            foreach (NodeBase _node in nodesToRemove)
            {
                Factory.TearDownAndRemoveAllChildren(_node);
            }
            sw.Stop();
            if (sw.ElapsedMilliseconds > 50)
            {
                m_log.WarnFormat("ModelExplorer.QuadriModelsQueryBuilder.QuadriModelReloadModelStarting {0} ms!", sw.ElapsedMilliseconds);
            }
        }

        private void QuadriModelReloadModelPerformed(object sender, ModelEventArgs e)
        {
        }
    }
}
