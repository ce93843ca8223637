/*
 * Base for task type nodes. The label is read from the task type while it is alive and cached, so
 * the last known text remains after it stops being alive. A task type with no parent folder is a
 * virtual root: unless its model comes from a server, it shows a fixed label, and it can never be
 * renamed.
 */
using Cyvovo.Core;
using Cyvovo.Core.Application;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes
{
    public abstract class TaskTypeNodeBase : ExplorerNodeBase
    {
        protected TaskTypeNodeBase(QuadriTaskType tag, ModelExplorerControl parent) : base(tag, parent) { }

        private string m_TextCache;
        public QuadriTaskType TaskType { get { return (QuadriTaskType)Tag; } }

        public override string Text
        {
            get
            {
                // Before the first read while alive the cache is null, so an empty string is
                // returned.
                if (TaskType.IsAlive)
                    m_TextCache = IsVirtualRootFolder && !IsFromServer ? Resources.Node_TasksName : TaskType.Name;
                return m_TextCache ?? string.Empty;
            }
            set
            {
                // Renaming a virtual root is silently ignored.
                if (!IsVirtualRootFolder)
                    TaskType.Name = value;
            }
        }

        public override ChildSortType ChildrenSortType => ChildSortType.ByName;
        protected bool IsVirtualRootFolder => TaskType.ParentFolder == null;

        /// <summary>
        /// A task type with no model counts as not from a server.
        /// </summary>
        protected bool IsFromServer => TaskType.Model?.IsFromServer() ?? false;
        protected bool IsPartOfActiveModel => TaskType.Model == ApplicationBase.DataManager.ActiveModel;
    }
}
