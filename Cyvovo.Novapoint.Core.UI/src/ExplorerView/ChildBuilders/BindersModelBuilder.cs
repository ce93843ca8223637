/*
 * Builds explorer-tree child nodes for a Binder, one per model the factory can build, and keeps
 * them in step with the binder through its ModelAdded and ModelRemoved events. BuildAll and
 * HasChildren give an empty list or false for any parent that is not a Binder. The event handlers
 * use the sending binder as parent and add or tear down a single child through Factory, so each
 * RegisterParentEventHandlers call needs a matching UnregisterParentEventHandlers call to detach
 * them.
 */
namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
    using log4net;
    using Novapoint.Core;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Cyvovo.Core.Model;
    using Cyvovo.Core.UI.VisualNodes;
    using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;

    public class BindersModelBuilder : NodeChildBuilderBase
    {
        /// <summary>
        /// Returns an empty list, never null, when the parent is not a Binder; models for which
        /// factory.Build returns null are skipped, so the result can be shorter than binder.Models.
        /// </summary>
        public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
        {
            List<NodeBase> nodes = new List<NodeBase>();

            var binder = parent as Binder;

            if (binder == null)
                return nodes;

            foreach (var model in binder.Models)
            {
                 var node = factory.Build(model);
                if (node != null)
                {
                    nodes.Add(node);
                }
            }

            return nodes;
        }

        public override Type ParentType
        {
            get
            {
                return typeof(Binder);
            }
        }

        /// <summary>
        /// Answers without building any node: true as soon as the factory has a builder for one
        /// model, false for a null factory, a non-Binder parent or a binder with no models.
        /// </summary>
        public override bool HasChildren(object parent, NodeFactory factory)
        {
            var binder = parent as Binder;
            if (binder != null && factory != null)
            {
                foreach (var model in binder.Models)
                {

                    var builderModel = factory.FindBuilder(model);

                    if (builderModel != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The base registration runs first; the same instance methods are removed in
        /// UnregisterParentEventHandlers, so a missing unregister leaves the binder holding this
        /// builder.
        /// </summary>
        protected override void RegisterParentEventHandlers(object parent)
        {
            base.RegisterParentEventHandlers(parent);
            var binder = parent as Binder;
            if (binder != null)
            {
                binder.ModelAdded += this.ModelAdded;
                binder.ModelRemoved += this.ModelRemoved;

            }
        }

        protected override void UnregisterParentEventHandlers(object parent)
        {
            base.UnregisterParentEventHandlers(parent);
            var binder = parent as Binder;
            if (binder != null)
            {
                binder.ModelAdded -= this.ModelAdded;
                binder.ModelRemoved -= this.ModelRemoved;
            }
        }



        /// <summary>
        /// The logger is named after the declaring type, found by reflection from the static
        /// initializer.
        /// </summary>
        private static readonly ILog m_Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Takes the parent from the event sender rather than a stored field, so one builder
        /// instance serves every binder it is registered on; a null model or a non-Binder sender is
        /// ignored.
        /// </summary>
        private void ModelAdded(object sender, ModelSetEventArgs e)
        {
            IModel m = e.Model;
            Binder binder = sender as Binder;
            if (binder != null && m != null)
            {
                Factory.BuildAndAddChild(binder, m);
                m_Log.DebugFormat("Model Added {0}", m.Name);
            }
        }

        /// <summary>
        /// Mirrors ModelAdded: the child node for the model is torn down under the sending binder,
        /// and null models or non-Binder senders are ignored.
        /// </summary>
        private void ModelRemoved(object sender, ModelSetEventArgs e)
        {
            IModel m = e.Model;
            Binder binder = sender as Binder;
            if (binder != null && m != null)
            {
                Factory.TearDownAndRemoveChild(binder, m);
                m_Log.DebugFormat("Model Removed {0}", m.Name);
            }
        }
    }
}
