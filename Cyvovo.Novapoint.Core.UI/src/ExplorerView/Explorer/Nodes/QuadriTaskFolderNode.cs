/*
 * Shows a task folder, held in the node's Tag, as a tree node whose children are built lazily from
 * the folder's sub task types. Add and remove events from the folder then update only a child list
 * that already exists. A null m_Children means the list has not been built yet. Folder and model
 * changes clear a cached definition count, which is recomputed the next time Counter is read.
 * Event handlers are hooked in the constructor and unhooked in Dispose. The icon and the context
 * action ids are registered in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Cyvovo.Core.Application;
using Cyvovo.Core.UI.Images;
using Cyvovo.Core.UI.Utils;
using Cyvovo.Novapoint.Core;


namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    public class QuadriTaskFolderNode : QuadriTaskTypeNode
    {
        #region Constants

        /// <summary>
        /// Key for this node's icon in the shared Images dictionary; the static constructor fills
        /// it and ImageKey returns it.
        /// </summary>
        public const string ImageSummaryTask = "SummaryTask";

        #endregion

        #region Properties

        /// <summary>
        /// Casts Tag on every read, so a Tag of another type throws here and in every member that
        /// uses TaskFolder.
        /// </summary>
        public QuadriTaskFolder TaskFolder
        {
            get { return (QuadriTaskFolder)Tag; }
        }

        /// <summary>
        /// A virtual root folder always auto-expands; any other folder does only when its model's
        /// category is LandXml, and the property pattern yields false when TaskFolder or its Model
        /// is null.
        /// </summary>
        public override bool AutoExpand => !IsVirtualRootFolder
                    ? TaskFolder is { Model.Category: QuadriModelCategory.LandXml } : true;

        #region Override members from ExplorerViewNodeBase

        public override bool IsAlive()
        {
            return TaskFolder.IsAlive;
        }

        /// <summary>
        /// Setting the text renames the folder itself; CanRename decides when the tree offers that.
        /// </summary>
        public override string DisplayText
        {
            get
            {
                return TaskFolder.Name;
            }
            set
            {
                TaskFolder.Name = value;
            }
        }

        #endregion
        #endregion

        #region ExplorerViewNodeBase members

        #region Construction and Destruction

        /// <summary>
        /// RegisterEvents reads TaskFolder, so the tag must already be a QuadriTaskFolder when the
        /// base constructor returns.
        /// </summary>
        public QuadriTaskFolderNode(object tag, TreeListBase owner)
            : base(tag, owner)
        {
            RegisterEvents();
        }

        protected override void Dispose(bool disposing)
        {
            // Unhooking before base disposal stops folder and model events from reaching a node
            // that has been disposed.
            UnRegisterEvents();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs once for the type; Images is checked first so the icon key is added only if it is
        /// not already there.
        /// </summary>
        static QuadriTaskFolderNode()
        {
            RegisterImages();

            if (!Images.Keys.Contains(ImageSummaryTask))
            {
                var baseSvgImageHelper = BaseSvgImageHelper.Create();
                // Renders the SVG resource as a 16 by 16 bitmap.
                Images.Add(ImageSummaryTask, baseSvgImageHelper.ConvertSvgToBitmap_FromResource(nameof(ConfigurationResources.ExplorerTaskProcess_svg), ConfigurationResources.ExplorerTaskProcess_svg, 16, 16));
                NotifyImageAdded();
            }

            RegisterActions();
        }

        private void RegisterEvents()
        {
            TaskFolder.SubTaskTypeAdded += TaskFolder_SubTaskTypeAdded;
            TaskFolder.SubTaskTypeRemoved += TaskFolder_SubTaskTypeRemoved;
            TaskFolder.Changed += TaskFolder_Changed;

            // The model handler is attached only when a model exists; UnRegisterEvents repeats the
            // same check on the model seen at that time.
            if (TaskFolder.Model != null)
            {
                TaskFolder.Model.TaskModelChanged += ModelTaskModelChanged;
            }
        }

        private void UnRegisterEvents()
        {
            TaskFolder.SubTaskTypeAdded -= TaskFolder_SubTaskTypeAdded;
            TaskFolder.SubTaskTypeRemoved -= TaskFolder_SubTaskTypeRemoved;
            TaskFolder.Changed -= TaskFolder_Changed;

            if (TaskFolder.Model != null)
            {
                TaskFolder.Model.TaskModelChanged -= ModelTaskModelChanged;
            }
        }

        /// <summary>
        /// A model change can alter the folder's definition count, so the cache is cleared and
        /// listeners re-read Counter.
        /// </summary>
        private void ModelTaskModelChanged(object sender, EventArgs e)
        {
            InvalidateInstanceCount();
            NotifyPropertyChanged();
        }

        private void TaskFolder_Changed(object sender, EventArgs e)
        {
            InvalidateInstanceCount();
            NotifyPropertyChanged();
        }

        /// <summary>
        /// If the children were never built there is nothing to remove; GetChildren will later
        /// build the list from the folder's current sub task types.
        /// </summary>
        private void TaskFolder_SubTaskTypeRemoved(object sender, QuadriTaskTypeEventArgs e)
        {
            if (m_Children == null)
                return;

            ITaskFolder taskFolder = sender as ITaskFolder;
            ITaskType taskType = e.AffectedTaskType;

            ExplorerViewNodeBase foundNode = null;
            if (taskFolder != null && taskType != null)
            {
                // find the removed item - we don't need to search  views, since the views are recursive, we just have to remove this inst
                foreach (ExplorerViewNodeBase inst in m_Children)
                {
                    // Matches by the child's Tag and stops at the first match, so at most one node
                    // is removed per event.
                    if (inst.Tag.Equals(taskType))
                    {
                        foundNode = inst;
                        break;
                    }
                }

                if (foundNode != null)
                {
                    // The node is dropped from the local list and the count is refreshed before
                    // the base class is told of the removal.
                    m_Children.Remove(foundNode);
                    InvalidateInstanceCount();
                    NotifyPropertyChanged();
                    base.RemoveChild(foundNode);
                }
            }
        }


        public override bool ShouldExpand(TreeListNodeFilter filter)
        {
            // The folder expands under a filter only when the filter's task type set holds this
            // node's task type id.
            return filter.TaskTypes.Contains(TaskType.TaskTypeID);
        }


        /// <summary>
        /// Like removal, adding only matters when children were already built; AddChildInternal
        /// leaves a missing child list to the next GetChildren call.
        /// </summary>
        private void TaskFolder_SubTaskTypeAdded(object sender, QuadriTaskTypeEventArgs e)
        {
            ITaskFolder taskFolder = sender as ITaskFolder;
            ITaskType taskType = e.AffectedTaskType;

            if (taskFolder != null && taskType != null)
            {
                // If the children are already built, this adds a node for the new type; the count
                // is cleared either way.
                AddChildInternal(taskType);

                InvalidateInstanceCount();
                NotifyPropertyChanged();
            }
        }

        public override int HashCode
        {
            // Hash comes from the wrapped folder, so two nodes over the same folder give the same
            // value.
            get { return TaskFolder.GetHashCode(); }
        }

        /// <summary>
        /// Type tests run in order, so an object matching several of these types gets the node of
        /// the first match; an object of none of them is ignored. Contains on the node list
        /// prevents adding a node that compares equal to one already present.
        /// </summary>
        private void AddChildInternal(object child)
        {
            if (m_Children == null)
                return;

            if (child is QuadriTaskFolder)
            {
                QuadriTaskFolderNode newChild = new QuadriTaskFolderNode(child, Owner);
                if (!m_Children.Contains(newChild)) m_Children.Add(newChild);
            }
            else if (child is QuadriCompositeTaskDefinition)
            {
                QuadriCompositeTaskDefinitionNode newChild = new QuadriCompositeTaskDefinitionNode(child, Owner);
                if (!m_Children.Contains(newChild)) m_Children.Add(newChild);
            }
            else if (child is QuadriTaskDefinition)
            {
                QuadriTaskDefinitionNode newChild = new QuadriTaskDefinitionNode(child, Owner);
                if (!m_Children.Contains(newChild)) m_Children.Add(newChild);
            }
            else if (child is QuadriTaskType)
            {
                QuadriTaskTypeNode newChild = new QuadriTaskTypeNode(child, Owner);
                if (!m_Children.Contains(newChild)) m_Children.Add(newChild);
            }
        }

        #endregion

        #region GetChildren and refresh children

        /// <summary>
        /// Built once; after that the list changes only through the sub task type events and
        /// removal. A null folder or null SubTaskTypes leaves an empty list.
        /// </summary>
        public override System.ComponentModel.BindingList<ExplorerViewNodeBase> GetChildren()
        {
            // lazy evaluation of children
            if (m_Children == null)
            {
                // The list must exist before AddChildInternal runs, because it returns without
                // adding anything while m_Children is null.
                m_Children = new System.ComponentModel.BindingList<ExplorerViewNodeBase>();
                if (TaskFolder != null && TaskFolder.SubTaskTypes != null)
                {


                    foreach (ITaskType tType in TaskFolder.SubTaskTypes)
                    {
                        AddChildInternal(tType);
                    }

                }
            }

            return m_Children;
        }

        #endregion

        /// <summary>
        /// Reference comparison: the node counts as active only when its folder's model is the
        /// DataManager's active model.
        /// </summary>
        public override bool IsPartOfActiveModel => TaskFolder.Model == ApplicationBase.DataManager.ActiveModel;

        #region Allowed commands

        public override bool CanCut()
        {
            // Cutting needs the folder to be in the active model and to report that it can be
            // moved.
            return TaskFolder != null && IsPartOfActiveModel && TaskFolder.CanBeMoved();
        }

        public override bool CanDrop(ExplorerViewNodeBase nodeToBeDropped)
        {
            // Only nodes whose Tag is a QuadriTaskType can be dropped, and only into a folder that
            // is not read-only and accepts that type.
            return !TaskFolder.ReadOnly && nodeToBeDropped?.Tag is QuadriTaskType taskType && TaskFolder.CanMoveInto(taskType);
        }

        public override bool CanRename()
        {
            // Rename is refused for read-only folders, folders under a composite parent, the
            // virtual root and folders outside the active model.
            return TaskFolder != null && !TaskFolder.ReadOnly && !TaskFolder.IsParentComposite && !IsVirtualRootFolder && IsPartOfActiveModel;
        }

        #endregion
        #endregion

        #region Declared members

        #region ToolTip
        /// <summary>
        /// Builds the tooltip in this order: the name (skipped when it is empty), the folder label,
        /// a blank line, and the merge text with a new or updated marker when the node comes from
        /// the server. Then it adds the reservation status.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                StringBuilder toolTip = new StringBuilder();

                if (TaskFolder.Name != string.Empty)
                {
                    toolTip.AppendLine(TaskFolder.Name);
                }

                toolTip.AppendLine(Resources.TaskFolderNodeToolTipTaskFolder);

                // Line shift
                toolTip.AppendLine();

                // New Merge
                toolTip.Append(Resources.TaskFolderNodeToolTip);
                if (IsFromServer)
                {
                    if (TaskFolder.IsNew)
                    {
                        toolTip.Append(Resources.ToolTip_new_);
                    }
                    else if (TaskFolder.IsUpdated)
                    {
                        toolTip.Append(Resources.ToolTip_updated_);
                    }
                }

                toolTip.AppendLine();

                // Reservation
                if (TaskFolder.ReservationStatus.Replace("\n", "").Replace("\r", "") != string.Empty)
                {
                    toolTip.AppendLine(TaskFolder.ReservationStatus);
                }

                return toolTip.ToString();
            }
        }
        #endregion

        #region RegisterActions

        /// <summary>
        /// Registered once from the static constructor, so the developer-only actions appear only
        /// if ShowDeveloperInfo is already true when the type is first used.
        /// </summary>
        private static void RegisterActions()
        {
            Type t = typeof(QuadriTaskFolderNode);
            RegisterActionId(t, "Cyvovo.Novapoint.TaskActions.RunTasksAsBatch", supportsMultiSelect: true);

            RegisterActionId(t, "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.NewSummaryTask");
            RegisterActionId(t, "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.RenameTreeNode");

            RegisterActionId(t, "Cyvovo.Core.UI.EditActions.Delete", supportsMultiSelect: true);
            RegisterActionId(t, "Cyvovo.Core.UI.EditActions.Cut", supportsMultiSelect: true);
            RegisterActionId(t, "Cyvovo.Core.UI.EditActions.Paste");

            RegisterActionId(t, "Cyvovo.Novapoint.TaskActions.SelectTaskResult", supportsMultiSelect: true);
            RegisterActionId(t, "Cyvovo.Novapoint.TaskActions.SelectTaskInput", supportsMultiSelect: true);

            RegisterActionId(t, "-");
            RegisterActionId(t, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.ReserveAction", supportsMultiSelect: true);
            RegisterActionId(t, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.ReserveSelectedItemsOnlyAction", supportsMultiSelect: true);
            RegisterActionId(t, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.ReleaseAction", supportsMultiSelect: true);
            RegisterActionId(t, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.ReleaseSelectedItemsOnlyAction", supportsMultiSelect: true);
            RegisterActionId(t, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.ShareSelectedAction", supportsMultiSelect: true);
            RegisterActionId(t, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.ShareAndReleaseSelectedAction", supportsMultiSelect: true);

            RegisterActionId(t, "-");
            RegisterActionId(t, "Cyvovo.Novapoint.ProcessTemplateHelper.Insert");
            RegisterActionId(t, "Cyvovo.Novapoint.ProcessTemplateHelper.Save");

            RegisterActionId(t, "-", supportsMultiSelect: true);
            RegisterActionId(t, ActionIdWindow3D, supportsMultiSelect: true);
            RegisterActionId(t, ActionIdWindow2D, supportsMultiSelect: true);
            RegisterActionId(t, ActionIdWindowHTMLReport, supportsMultiSelect: true);


            RegisterActionId(t, "-");
            RegisterActionId(t, "Cyvovo.Novapoint.TaskActions.CheckForOutdatedTasks", supportsMultiSelect: true);
            RegisterActionId(t, "Cyvovo.Novapoint.BinderActions.ValidateTasks", supportsMultiSelect: true);
            RegisterActionId(t, "Cyvovo.Novapoint.QuadriModelActions.ShowObjectAsJson");

            RegisterActionId(t, "Novapoint.Core.UI.PropertyPresentation.PropertyView.ShowProperties");

            RegisterActionId(t, "Cyvovo.Novapoint.TaskActions.UpgradeCorridorTask", supportsMultiSelect: true);
            RegisterActionId(t, "Cyvovo.Novapoint.TaskActions.UpgradeNonAlignmentTask", supportsMultiSelect: true);


            if (Novapoint.ShowDeveloperInfo)
            {
                RegisterActionId(t, "-");
                RegisterActionId(t, "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugReloadModel");
                RegisterActionId(t, "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugOpenFolderWindowsExplorer");
                RegisterActionId(t, "Cyvovo.Novapoint.TaskActions.DebugAnalyzeDependencies");
                RegisterActionId(t, "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugSelectShareDependencies", supportsMultiSelect: true);
                RegisterActionId(t, "Cyvovo.Novapoint.TaskActions.DebugCleanupSelfSuccessors", supportsMultiSelect: true);
                RegisterActionId(t, "Cyvovo.Novapoint.QuadriModelActions.EditGDTasksAsJson");
                RegisterActionId(t, "Cyvovo.Novapoint.QuadriModelActions.EditDataSetAsJson");
            }
        }

        #endregion

        #region TaskTypeInstanceCount

        /// <summary>
        /// Counter reads the cached definition count and computes it again only after an
        /// invalidation.
        /// </summary>
        public override int? Counter => GetTaskInstanceCount();

        public override void InvalidateInstanceCount()
        {
            // Resetting to the sentinel makes the next Counter read call CountDefinitions again.
            m_CurrentTaskInstanceCount = UNKNOWN_TASK_INSTANCE_COUNT;
        }

        /// <summary>
        /// With a null folder the sentinel -1 is returned unchanged. A CountDefinitions result of
        /// -1 would also be recounted on every read.
        /// </summary>
        private int GetTaskInstanceCount()
        {
            if (TaskFolder != null)
            {
                if (m_CurrentTaskInstanceCount == UNKNOWN_TASK_INSTANCE_COUNT)
                    m_CurrentTaskInstanceCount = TaskFolder.CountDefinitions();
            }
            return m_CurrentTaskInstanceCount;
        }

        /// <summary>
        /// -1 marks the count as not yet computed; valid counts are zero or more.
        /// </summary>
        private const int UNKNOWN_TASK_INSTANCE_COUNT = -1;
        private int m_CurrentTaskInstanceCount = UNKNOWN_TASK_INSTANCE_COUNT;

        public override string ImageKey => ImageSummaryTask;

        #endregion

        #endregion
    }
}
