using System;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes
{
    /// <summary>
    /// Base class for all nodes in the ModelExplorerControl.
    /// </summary>
    public abstract class ExplorerNodeBase : NodeBase
    {
        // The ModelExplorerControl instance, which is registered
        // when the node is created.
        private ModelExplorerControl m_parent;

        /// <summary>
        /// Constructor for use by derived classes.
        /// </summary>
        /// <param name="data">
        /// The object represented by the node instance.
        /// </param>
        /// <param name="parent">The control that shows the node.</param>
        protected ExplorerNodeBase(Object data, ModelExplorerControl parent)
            : base(data)
        {
            // Stored so that nodes can read display settings from the control that shows them.
            m_parent = parent;
        }

        /// <summary>
        /// Whether or not to show the counters for the nodes.
        /// </summary>
        protected Boolean ShowCountersForNodes { get { return m_parent.ShowCountersForNodes; } }
    }
}
