/*
 * Shows a task execution as an explorer node with its name and a fixed icon; copy, cut and paste
 * are all refused. The node subscribes to the execution's Changed event and passes each change on
 * to the tree through NotifyChanged. Registration calls the base first and then attaches the
 * handler. Unregistration detaches the handler first and then calls the base, mirroring that
 * order.
 */
using System;
using Cyvovo.Core.UI.VisualNodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes
{
    /// <summary>
    /// The explorer node representing a <see cref="QuadriTaskExecution"/>.
    /// </summary>
    public class TaskExecutionNode : ExplorerNodeBase
    {
        private readonly QuadriTaskExecution m_Task;

        /// <summary>
        /// Created once and reused, so that the instance attached to Changed is the same one later
        /// detached.
        /// </summary>
        private EventHandler m_TaskChangedHandler;

        /// <summary>
        /// Creates a new instance of the <see cref="TaskExecutionNode"/> class.
        /// </summary>
        public TaskExecutionNode(QuadriTaskExecution task, ModelExplorerControl parent)
            : base(task, parent)
        {
            m_Task = task;
        }

        /// <summary>
        /// Gets the name of the <see cref="QuadriTaskExecution"/>.
        /// </summary>
        public override string Text
        {
            get
            {
                // A null task shows an empty label.
                if (m_Task == null)
                {
                    return string.Empty;
                }

                return m_Task.Name;
            }
            // Assignments are ignored; the label always follows the task's Name.
            set { }
        }

        public override string ToolTip
        {
            get { return m_Task.Name; }
        }

        public override RenderHint RenderHint
        {
            get { return RenderHint.None; }
        }

        public override void RegisterImages()
        {
            RegisterImageKey("TaskExecution", 
                Cyvovo.Novapoint.Core.UI.ExplorerView.Resources.TaskExecution);
        }

        public override bool CanCopy()
        {
            return false;
        }

        public override bool CanCut()
        {
            return false;
        }

        public override bool CanPaste(NodeBase nodeToBePasted)
        {
            // No node may be pasted onto a task execution.
            return false;
        }

        public override string ImageKey
        {
            get { return "TaskExecution"; }
        }

        protected override void RegisterEventHandlers(object tag)
        {
            base.RegisterEventHandlers(tag);

            QuadriTaskExecution execution = tag as QuadriTaskExecution;
            // A tag of any other type is skipped, and no subscription is made for it.
            if (execution != null)
            {
                if (m_TaskChangedHandler == null)
                {
                    m_TaskChangedHandler = TaskChangedHandler;
                }

                execution.Changed += m_TaskChangedHandler;
            }
        }

        protected override void UnregisterEventHandlers(object tag)
        {
            QuadriTaskExecution execution = tag as QuadriTaskExecution;
            if (execution != null)
            {
                // If the handler was never created, nothing was attached, so there is nothing to
                // remove.
                if (m_TaskChangedHandler != null)
                {
                    execution.Changed -= m_TaskChangedHandler;
                }
            }

            base.UnregisterEventHandlers(tag);
        }

        private void TaskChangedHandler(object sender, EventArgs e)
        {
            NotifyChanged();
        }
    }
}
