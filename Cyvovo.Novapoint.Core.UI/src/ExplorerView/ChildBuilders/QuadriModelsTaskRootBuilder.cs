/*
 * Supplies the single task-root child of a QuadriModel and rebuilds it when the model's tasks
 * reload. While the task model is reloading, the tree state under the first node showing TaskRoot
 * is saved in a per-model TreeStateForNodeBase. Once reloaded, or after any batch update, the
 * task-root child is replaced and any saved state is loaded into the new node and then cleared.
 * State only carries over when Reloading is seen before Reloaded; a Reloaded with nothing saved
 * just rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI;
using Cyvovo.Core.UI.VisualNodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
    public class QuadriModelsTaskRootBuilder : NodeChildBuilderBase
    {
        private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Saved tree state per model; an entry is created on the model's first reload and its
        /// contents are cleared after each restore.
        /// </summary>
        private readonly Dictionary<QuadriModel, TreeStateForNodeBase> m_ModelTaskState = new Dictionary<QuadriModel, TreeStateForNodeBase>();

        /// <summary>
        /// Yields one node for TaskRoot, or an empty list when parent is not a QuadriModel,
        /// TaskRoot is null, or the factory builds no node.
        /// </summary>
        public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
        {
            List<NodeBase> children = new List<NodeBase>();
            QuadriModel quadriModel = parent as QuadriModel;
            NodeBase node;

            if (quadriModel != null && quadriModel.TaskRoot != null)
            {
                node = factory.Build(quadriModel.TaskRoot);
                if (node != null) { children.Add(node); }
            }

            return children;
        }

        public override Type ParentType
        {
            get { return typeof(QuadriModel); }
        }

        /// <summary>
        /// Uses the same condition as BuildAll, except that a factory returning no node can still
        /// leave BuildAll empty while this returns true.
        /// </summary>
        public override bool HasChildren(object parent, NodeFactory factory)
        {
            QuadriModel quadriModel = parent as QuadriModel;
            if (quadriModel == null) return false;
            return quadriModel.TaskRoot != null;
        }

        protected override void RegisterParentEventHandlers(object parent)
        {
            base.RegisterParentEventHandlers(parent);

            // Uses as, so a parent of another type subscribes to nothing.
            QuadriModel quadriModel = parent as QuadriModel;
            if(quadriModel != null)
            {
                quadriModel.TaskModelReloading += new EventHandler(QuadriModel_TaskModelReloading);
                quadriModel.TaskModelReloaded += new EventHandler(QuadriModel_TaskModelReloaded);
                quadriModel.BatchUpdatePerformed += QuadriModel_BatchUpdatePerformed;
            }
        }

        void QuadriModel_TaskModelReloading(object sender, EventArgs e)
        {
            //Save the tree state of the tasks
            try
            {
                QuadriModel model = sender as QuadriModel;
                if (model != null)
                {
                    m_Log.Debug($"QuadriModel_TaskModelReloading [model:{model}]");

                    if (!m_ModelTaskState.ContainsKey(model))
                        m_ModelTaskState[model] = new TreeStateForNodeBase();

                    TreeStateForNodeBase modelStates = m_ModelTaskState[model];
                    // Only the first node found for TaskRoot has its state saved, and the restore
                    // uses the same index.
                    List<NodeBase> taskRootNodes = Factory.FindNodes(model.TaskRoot);
                    modelStates.SaveState(taskRootNodes[0]);

                    m_Log.Debug($"/QuadriModel_TaskModelReloading [model:{model}, treeStates Saved:{modelStates.CurrentTreeState.Count}]");
                }
            }
            catch (InvalidOperationException)
            {
                //This might happened if new items are created by the callback from network, since it won't be ready when trying to access the model
            }
        }

        void QuadriModel_TaskModelReloaded(object sender, EventArgs e)
        {
            QuadriModel model = sender as QuadriModel;
            if (model != null)
            {
                m_Log.Debug($"QuadriModel_TaskModelReloaded [model:{model}]");

                // The child is replaced before the lookup below, so the saved state is loaded into
                // the rebuilt node.
                Factory.BuildAndReplaceChildType(model, model.TaskRoot);

                int stateCount = 0;
                //Restore the tree state of the tasks
                if (m_ModelTaskState.ContainsKey(model))
                {
                    TreeStateForNodeBase modelStates = m_ModelTaskState[model];
                    // A count of zero skips both the lookup and the load, so a batch update with
                    // nothing saved only rebuilds.
                    if (modelStates.CurrentTreeState.Count > 0)
                    {
                        stateCount = modelStates.CurrentTreeState.Count;
                        List<NodeBase> taskRootNodes = Factory.FindNodes(model.TaskRoot);
                        modelStates.LoadState(taskRootNodes[0]);
                        // Clearing stops the same state being applied again on a later batch
                        // update.
                        modelStates.Clear();
                    }
                }

                m_Log.Debug($"/QuadriModel_TaskModelReloaded [model:{model}, CurrentTreeState.Count:{stateCount}]");
            }
        }

        private void QuadriModel_BatchUpdatePerformed(object sender, ObjectModelBatchEventArgs e)
        {
            // A batch update reuses the reload path: it always rebuilds the task root and restores
            // state only if a reload saved some.
            QuadriModel_TaskModelReloaded(sender, EventArgs.Empty);
        }

        protected override void UnregisterParentEventHandlers(object parent)
        {
            base.UnregisterParentEventHandlers(parent);

            // Mirror of the registration; removing with new EventHandler instances matches because
            // delegates compare by target and method.
            QuadriModel quadriModel = parent as QuadriModel;
            if (quadriModel != null)
            {
                quadriModel.TaskModelReloading -= new EventHandler(QuadriModel_TaskModelReloading);
                quadriModel.TaskModelReloaded -= new EventHandler(QuadriModel_TaskModelReloaded);
                quadriModel.BatchUpdatePerformed -= QuadriModel_BatchUpdatePerformed;
            }
        }
    }
}
