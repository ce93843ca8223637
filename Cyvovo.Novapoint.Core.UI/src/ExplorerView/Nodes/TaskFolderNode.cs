/*
 * Shows a task folder in the model explorer with the summary-task icon, a badge for its server
 * state, and an optional "(n)" count of its task definitions. The count is computed lazily and
 * cached. The folder's Changed event and its model's TaskModelChanged event clear the cache and
 * request a redraw. Those subscriptions are made in RegisterEventHandlers and removed in
 * UnregisterEventHandlers. Copying is never offered, while cut, paste and drop defer to the
 * folder's own move rules.
 */
using System;
using System.Drawing;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;
using Cyvovo.Novapoint.Core.UI;
using Cyvovo.Novapoint.Core;
using Cyvovo.Core.UI.VisualNodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes
{
    public class TaskFolderNode : TaskTypeNodeBase
    {
        public const string IK_SUMMARY_TASK = "SummaryTask";
        /// <summary>
        /// -1 marks the cached count as stale. Any other value is reused by GetTaskInstanceCount
        /// until a change event resets it.
        /// </summary>
        private const int UNKNOWN_TASK_INSTANCE_COUNT = -1;
        private int m_CurrentTaskInstanceCount = UNKNOWN_TASK_INSTANCE_COUNT;

        public TaskFolderNode(QuadriTaskFolder taskFolder, ModelExplorerControl parent) : base(taskFolder, parent)
        {
        }

        /// <summary>
        /// The count appears only for a live folder with counters enabled. For example, 7
        /// definitions shows "(7)"; otherwise the text is empty.
        /// </summary>
        public override string ExtraText { get {
                var count = string.Empty;
                if (TaskFolder.IsAlive && ShowCountersForNodes)
                    count = string.Format("({0})", GetTaskInstanceCount());

                return count;
            } }
        public override bool AutoExpand
        {
            // Null-propagation makes a missing folder or model compare unequal to ModelFolder, so
            // only the virtual root or a ModelFolder-category model auto-expands.
            get { return IsVirtualRootFolder || (TaskFolder?.Model?.Category == QuadriModelCategory.ModelFolder); } // auto expand Referenced model only if it is a folder and not a category
        }

        public override string ToolTip
        {
            get
            {
                // Server folders append a new or updated marker, checked in that order, and then
                // always the reservation status. Local folders show only the base text.
                string returnString = string.Format(Resources.TaskFolderNodeToolTip, Environment.NewLine);
                if (IsFromServer)
                {
                    if (TaskFolder.IsNew)
                    {
                        returnString += Resources.ToolTip_new_;
                    }
                    else if (TaskFolder.IsUpdated)
                    {
                        returnString += Resources.ToolTip_updated_;
                    }

                    returnString += TaskFolder.ReservationStatus;
                }

                return returnString;
            }
        }

        public override bool CanRename()
        {
            // Renaming requires a writable folder that is not under a composite parent, is not the
            // virtual root, and belongs to the active model.
            return TaskFolder != null && !TaskFolder.ReadOnly && !TaskFolder.IsParentComposite && !IsVirtualRootFolder && IsPartOfActiveModel;
        }

        public override bool CanCopy()
        {
            return false;
        }

        public override bool CanCut()
        {
            return TaskFolder != null && IsPartOfActiveModel && TaskFolder.CanBeMoved();
        }

        public override void Cut()
        {
            // Cutting only greys the branch as visual feedback; moving the folder is not done
            // here.
            BranchForeColor = System.Drawing.SystemColors.GrayText;
        }

        public override bool CanPaste(NodeBase nodeToBePasted)
        {
            var returnValue = false;
            // Only nodes tagged with a task type can be pasted, and the folder decides if the move
            // is allowed. A null node or any other tag gives false. CanDrop applies the same rule.
            var task = nodeToBePasted?.Tag as QuadriTaskType;
            if (task != null)
            {
                returnValue = TaskFolder.CanMoveInto(task);
            }
            return returnValue;
        }

        public override bool CanPasteFromClipboard()
        {
            return TaskFolder.CanPasteFromClipboard();
        }

        public override void PasteFromClipboard()
        {
            TaskFolder.PasteFromClipboard();
        }

        public override bool CanDrop(NodeBase nodeToBeDropped)
        {
            return CanPaste(nodeToBeDropped);
        }

        public override RenderHint RenderHint => RenderHint.Default;

        public override void RegisterImages()
        {
            RegisterSummaryTaskImage();
        }

        public override string ImageKey
        {
            get
            {
                return IK_SUMMARY_TASK;
            }
        }

        public override string SecondaryImageKey
        {
            get
            {
                // The checks run in order and the first match wins. A read-only folder with a
                // locking user gets TaskDefinition_Locked. A writable folder with TaskTypeID 0
                // matches neither of the last two checks and gets no badge.
                if (!TaskFolder.IsAlive)
                    return string.Empty;

                if (IsFromServer)
                {
                    // This getter also sets OverrideParentForeColor: to whether the folder is in
                    // the active model for server folders, and to false otherwise.
                    OverrideParentForeColor = IsPartOfActiveModel;

                    if (TaskFolder.IsNew)
                        return "TaskFolder_Added";

                    if (TaskFolder.IsUpdated)
                        return "TaskFolder_Modified";

                    if (TaskFolder.ReadOnly && string.IsNullOrEmpty(TaskFolder.LockedByUser))
                        return "TaskFolder_ReadOnly";

                    if (TaskFolder.ReadOnly && !string.IsNullOrEmpty(TaskFolder.LockedByUser))
                        return "TaskDefinition_Locked";

                    if (!TaskFolder.ReadOnly && TaskFolder.TaskTypeID > 0)
                        return "TaskFolder_Reserved";

                    if (!TaskFolder.ReadOnly && TaskFolder.TaskTypeID < 0)
                        return "TaskFolder_Added";
                }
                else
                    OverrideParentForeColor = false;

                return string.Empty;
            }
        }

        public static void RegisterSummaryTaskImage()
        {
            // The summary image is loaded once into the static field and reused by every later
            // registration. The four status keys are re-registered on each call.
            RegisterImageKey(IK_SUMMARY_TASK, m_SummaryTaskImage ?? (m_SummaryTaskImage = ConfigurationResources.summary_task_16));
            RegisterImageKey("TaskFolder_ReadOnly", ConfigurationResources.StatusReadOnly);
            RegisterImageKey("TaskFolder_Reserved", ConfigurationResources.StatusReserved);
            RegisterImageKey("TaskFolder_Added", ConfigurationResources.StatusAdded);
            RegisterImageKey("TaskFolder_Modified", ConfigurationResources.StatusModified);
        }

        private void InvalidateTaskInstanceCount()
        {
            m_CurrentTaskInstanceCount = UNKNOWN_TASK_INSTANCE_COUNT;
        }

        private int GetTaskInstanceCount()
        {
            // Recounts only when the cache is stale. With no folder, the stale -1 is returned
            // unchanged.
            if (TaskFolder != null && m_CurrentTaskInstanceCount == UNKNOWN_TASK_INSTANCE_COUNT)
            {
                m_CurrentTaskInstanceCount = TaskFolder.CountDefinitions();
            }

            return m_CurrentTaskInstanceCount;
        }

        protected override void RegisterEventHandlers(object tag)
        {
            base.RegisterEventHandlers(tag);
            var taskFolder = tag as QuadriTaskFolder;
            if (taskFolder == null)
            {
                return;
            }

            // Folder changes and model-wide task changes both clear the cached count. The model
            // event is subscribed only if the model exists at registration time.
            taskFolder.Changed += TaskChangedHandler;

            if (taskFolder.Model != null)
            {
                taskFolder.Model.TaskModelChanged += ModelTaskModelChanged;
            }
        }

        protected override void UnregisterEventHandlers(object tag)
        {
            base.UnregisterEventHandlers(tag);
            var taskFolder = tag as QuadriTaskFolder;
            if (taskFolder == null)
            {
                return;
            }

            taskFolder.Changed -= TaskChangedHandler;

            // A disposed folder or a missing model skips the model unsubscription. The folder's
            // Changed handler is always removed first.
            if ((taskFolder.IsDisposed() == false) && (taskFolder.Model != null))
            {
                taskFolder.Model.TaskModelChanged -= ModelTaskModelChanged;
            }
        }

        /// <summary>
        /// Tag is cast directly, so a Tag of any other type throws, while a null Tag yields null.
        /// </summary>
        private QuadriTaskFolder TaskFolder => (QuadriTaskFolder)Tag;

        private void TaskChangedHandler(object sender, EventArgs e)
        {
            // The cache must be invalidated before NotifyChanged so that the redraw recounts the
            // definitions.
            InvalidateTaskInstanceCount();
            NotifyChanged();
        }

        private void ModelTaskModelChanged(object sender, EventArgs e)
        {
            InvalidateTaskInstanceCount();
            NotifyChanged();
        }

        private static Image m_SummaryTaskImage;
    }
}
