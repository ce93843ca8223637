/*
 * Shows one task definition as a node in the explorer tree: the node's Tag holds the
 * QuadriTaskDefinition, and its text, tooltip, image, sort order and permissions are all read from
 * it. The constructor looks up the task type definition by the definition's task type tag and adds
 * that type's image to the shared Images table. It then subscribes to the definition's events.
 * Those events, and changes to the latest execution, mark the children dirty and rebuild them, but
 * only once they have been loaded. Children are built lazily from the last execution's result
 * selections and result queries. The static constructor registers task images and context action
 * ids once for the type, and Dispose removes the event subscriptions.
 */
using C=Cyvovo.Core;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    /// <summary>
    /// Tag must be a QuadriTaskDefinition, because the TaskDefinition property casts it and almost
    /// every member reads through that property.
    /// </summary>
    public class QuadriTaskDefinitionNode : QuadriTaskTypeNode
    {
        /// <summary>
        /// Task type for this task's tasktypetag
        /// </summary>
        public TaskTypeDefinition TaskTypeDefinition;

        /// <summary>
        /// Backing field of IsEditing; while it is true DisplayText carries a suffix and CanCut and
        /// CanRename return false.
        /// </summary>
        private bool m_IsEditing;
        /// <summary>
        /// Second lookup of the task type definition, set in RegisterEvents and read only by
        /// ToolTip.
        /// </summary>
        private TaskTypeDefinition m_TaskTypeDefinition;
        /// <summary>
        /// Execution whose Changed event this node is subscribed to; it stays null until the first
        /// ExecutionAdded event.
        /// </summary>
        private QuadriTaskExecution m_HookedExecution;

        /// <summary>
        /// Constructor.
        /// </summary>
        public QuadriTaskDefinitionNode(object tag, TreeListBase owner)
            : base(tag, owner)
        {
            // The lookup can return null for an unregistered tag, so the image checks below and
            // TaskTypeName use null checks.
            TaskTypeDefinition = Novapoint.TaskPerformerRegistry.FindTaskTypeDefinition(TaskDefinition.TaskTypeTag);
            string name = TaskDefinition.TaskTypeTag;
            // Images is keyed by task type tag and shared by every node of that type, so only the
            // first node of a type adds an image; when the SVG is added here, the Icon branch's
            // Contains check fails, so the SVG wins over the Icon.
            if (TaskTypeDefinition?.SvgImage != null && !Images.Keys.Contains(name))
            {
                var helper = C.UI.Utils.BaseSvgImageHelper.Create();
                // The SVG resource is rasterized at s_ImageSize, so every task image has the same
                // size.
                Images.Add(name, helper.ConvertSvgToBitmap_FromResource(name, TaskTypeDefinition.SvgImage, s_ImageSize.Width, s_ImageSize.Height));
                // Called after each addition to Images, so the new key is announced before any
                // node returns it as ImageKey.
                NotifyImageAdded();
            }
            if (TaskTypeDefinition?.Icon != null && !Images.Keys.Contains(name))
            {
                Images.Add(name, TaskTypeDefinition.Icon);
                NotifyImageAdded();
            }
            // Subscribes only after the image setup; Dispose removes these handlers again.
            RegisterEvents();
        }

        /// <summary>
        /// static constructor
        /// </summary>
        static QuadriTaskDefinitionNode()
        {
            // A static constructor runs once per closed type before first use, so images and
            // actions are registered a single time, not per node.
            RegisterTaskDefinitionImages();
            RegisterActions(typeof(QuadriTaskDefinitionNode));
        }

        /// <summary>
        /// Get sortkey.
        /// </summary>
        public override int SortKey
        {
            get
            {
                // IFC task types get key 2 and all others 0, so with key-based sorting IFC tasks
                // come after the other tasks.
                if (m_IfcTaskTypes.Contains(this.TaskDefinition.TaskTypeTag))
                    return 2;
                else
                    return 0;
            }
        }

        /// <summary>
        /// What kind of sort type this node has.
        /// </summary>
        public override ChildSortType ChildrenSortType
        {
            get
            {
                // IFC tasks order their children by SortKey and then text; all other tasks use
                // text only.
                if (m_IfcTaskTypes.Contains(this.TaskDefinition.TaskTypeTag))
                    return ChildSortType.SortKeyThenText;
                else
                    return ChildSortType.Text;
            }
        }

        /// <summary>
        /// Determines if the node should be expanded when filtered.
        /// </summary>
        public override bool ShouldExpand(TreeListNodeFilter filter)
        {
            // The node expands under a filter only when the filter's task type list contains this
            // node's task type id.
            return filter.TaskTypes.Contains(TaskType.TaskTypeID);
        }

        private void RegisterEvents()
        {
            // Each handler added here holds a reference to this node through the definition's
            // events, so UnRegisterEvents must remove the same three.
            TaskDefinition.Changed += TaskChangedHandler;
            TaskDefinition.ExecutionAdded += task_ExecutionAdded;
            TaskDefinition.ExecutionRemoved += task_ExecutionRemoved;

            // Kept for ToolTip, which returns an empty string while this is null.
            m_TaskTypeDefinition = Novapoint.TaskPerformerRegistry.FindTaskTypeDefinition(TaskDefinition.TaskTypeTag);
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes whatever the disposing flag is, before the base class disposes.
            UnRegisterEvents();
            base.Dispose(disposing);
        }

        private void UnRegisterEvents()
        {
            TaskDefinition.Changed -= TaskChangedHandler;
            TaskDefinition.ExecutionAdded -= task_ExecutionAdded;
            TaskDefinition.ExecutionRemoved -= task_ExecutionRemoved;
            // LastExecution_Changed is hooked only in task_ExecutionAdded, on the execution it
            // keeps in m_HookedExecution.
            if (m_HookedExecution != null)
                m_HookedExecution.Changed -= LastExecution_Changed;
        }

        /// <summary>
        /// Removing an execution can change LastExecution, so the result children are rebuilt.
        /// </summary>
        private void task_ExecutionRemoved(object sender, QuadriTaskExecutionEventArgs e)
        {
            // When ChildrenLoaded() is false nothing is rebuilt here; GetChildren builds the list
            // on demand while m_Children is null.
            if (ChildrenLoaded())
            {
                HasDirtyChildren = true;
                RefreshChildren();
            }
            // Raised in every case, whether or not the children were rebuilt.
            NotifyPropertyChanged();
        }

        private void task_ExecutionAdded(object sender, QuadriTaskExecutionEventArgs e)
        {
            // This moves the subscription from the execution hooked before to the one that was
            // just added, so the result children follow changes to the latest run.
            // UnRegisterEvents removes it.
            if (m_HookedExecution != null)
                m_HookedExecution.Changed -= LastExecution_Changed;
            // Hooks the definition's LastExecution, not the execution carried in the event
            // arguments.
            m_HookedExecution = TaskDefinition.LastExecution;
            m_HookedExecution.Changed += LastExecution_Changed;

            if (ChildrenLoaded())
            {
                HasDirtyChildren = true;
                RefreshChildren();
            }
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Same dirty, rebuild and notify sequence as the add and remove handlers, run when the
        /// hooked latest execution changes.
        /// </summary>
        private void LastExecution_Changed(object sender, System.EventArgs e)
        {
            if (ChildrenLoaded())
            {
                HasDirtyChildren = true;
                RefreshChildren();
            }
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Changes to the definition itself only raise a property change; the children are not
        /// rebuilt.
        /// </summary>
        private void TaskChangedHandler(object sender, EventArgs e)
        {
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Remove all children and make them "clean"
        /// </summary>
        public override void RefreshChildren()
        {
            // A null list means the children were never built, so there is nothing to clear and
            // they stay lazy.
            if (m_Children == null)
                return;

            // Each child is passed to RemoveChild before the list is emptied; the same list
            // instance is then refilled.
            foreach (var child in m_Children)
            {
                RemoveChild(child);
            }
            m_Children.Clear();
            // Rebuilds at once from the current LastExecution, then clears the dirty flag the
            // event handlers set.
            InitializeChildren();
            HasDirtyChildren = false;
            InvalidateInstanceCount();
        }

        /// <summary>
        /// The node's TaskDefinition.
        /// </summary>
        public QuadriTaskDefinition TaskDefinition
        {
            get
            {
                // A Tag of another type makes this cast throw InvalidCastException; a null Tag
                // yields null.
                return (QuadriTaskDefinition)Tag;
            }
        }

        #region QuadriNode members
        /// <summary>
        /// The node's text.
        /// </summary>
        public override string DisplayText
        {
            get
            {
                // The suffix exists only in the displayed text: in edit mode the name is followed
                // by the resource text in parentheses.
                if (!IsEditing)
                    return TaskDefinition.Name;
                else
                    return TaskDefinition.Name + " (" + Resources.TaskDefinitionNode_ExtraText_editing + ")";
            }
            set
            {
                // The setter writes the plain name, so the editing suffix is never stored on the
                // definition.
                TaskDefinition.Name = value;
            }
        }

        /// <summary>
        /// The node's hash code.
        /// </summary>
        public override int HashCode
        {
            get
            {
                // The node's hash follows the wrapped definition, so two nodes over the same
                // definition report the same value.
                return TaskDefinition.GetHashCode();
            }
        }

        /// <summary>
        /// The node's id.
        /// </summary>
        public override int? Id
        {
            get
            {
                // Null when Tag is null, because the cast then yields null and the ?. operator
                // stops there.
                return TaskDefinition?.TaskTypeID;
            }
        }

        /// <summary>
        /// The node's task type name.
        /// </summary>
        public override string TaskTypeName
        {
            get
            {
                // Empty when no task type definition was found for the tag.
                return TaskTypeDefinition == null ? String.Empty : TaskTypeDefinition.Name;
            }
        }

        /// <summary>
        /// The node's timestamp. Currently this shows the last execution's time.
        /// </summary>
        public override DateTime? LastExecution
        {
            get
            {
                // Null when the task has never run.
                return TaskDefinition?.LastExecution?.Time;
            }
        }

        /// <summary>
        /// Fetches all this node's children.
        /// </summary>
        public override BindingList<ExplorerViewNodeBase> GetChildren()
        {
            // The list is built on the first request; later calls return the same instance until
            // RefreshChildren refills it.
            if (m_Children == null)
                InitializeChildren();

            return m_Children;
        }

        /// <summary>
        /// Initializes this node's children. after task performer has run.
        /// </summary>
        protected virtual void InitializeChildren()
        {
            // An existing list is reused, so references held by bindings stay valid across a
            // rebuild.
            if (m_Children == null)
                m_Children = new BindingList<ExplorerViewNodeBase>();

            //Result features
            if(Owner.ViewSettings.ShowResultFeaturesForTasks && m_IfcTaskTypes.Any((type)=> TaskDefinition.TaskTypeTag==type) &&  TaskDefinition.LastExecution!=null)
            {
                // The block above requires the view setting, an IFC task type tag and an existing
                // execution. Each of the five relation selections is read from the execution
                // properties, and the checks run in a fixed order that sets the child order. A
                // selection adds a node only when it exists and its query returns features, as
                // decided in AddNode.
                QuadriSelection filter = TaskDefinition.LastExecution.Properties.GetSelection(IfcContainedInSpatial);
                if (filter != null)
                    AddNode(filter, Resources.ContainedIn);

                filter = TaskDefinition.LastExecution.Properties.GetSelection(IfcReferencedInSpatial);
                if (filter != null)
                    AddNode(filter, Resources.ReferencedIn);

                filter = TaskDefinition.LastExecution.Properties.GetSelection(IfcVoidsElement);
                if (filter != null)
                    AddNode(filter, Resources.Voids);

                filter = TaskDefinition.LastExecution.Properties.GetSelection(IfcAssignsToGroup);
                if (filter != null)
                    AddNode(filter, Resources.AssignsTo);

                filter = TaskDefinition.LastExecution.Properties.GetSelection(IfcAggregatedIn);
                if (filter != null)
                    AddNode(filter, Resources.AggregatedIn);
            }

            // Builds root node only if ShowResultFeaturesForTasks option is true
            if(Owner.ViewSettings.ShowResultFeaturesForTasks && TaskDefinition.LastExecution != null)
            {
                // After the IFC selection nodes, a result features node is added when the last
                // execution has a result query, and a net elements node when it has net element
                // results; both can be present.
                if (TaskDefinition.LastExecution.ResultQuery != null)
                {
                    QuadriResultFeaturesNode resultNode = new QuadriResultFeaturesNode(TaskDefinition, Owner);
                    m_Children.Add(resultNode);
                }

                if (TaskDefinition.LastExecution.HasNetElementResult)
                {
                    QuadriResultNetElementsNode resultNode = new QuadriResultNetElementsNode(TaskDefinition, Owner);
                    m_Children.Add(resultNode);
                }
            }
        }

        /// <summary>
        /// Add nodes
        /// </summary>
        protected void AddNode(QuadriSelection selection, string text)
        {
            // A missing selection adds nothing.
            if (selection == null) return;

            // A selection without a model id is bound to the task's model before querying; this
            // changes the selection object passed in.
            if (selection.ModelId == Guid.Empty)
                selection.ModelId = this.TaskDefinition.Model.ModelId;

            // The query runs in memory, and the child is added only when it returns at least one
            // feature, so empty relations leave no node.
            var data = (Cyvovo.Novapoint.Core.QuadriFeatureSet)C.Application.ApplicationBase.DataManager.RunQueryInMemory(selection);
            if (data != null && data.Count > 0)
            {
                QuadriSelectionFeaturesNode selectionNode = new QuadriSelectionFeaturesNode(selection, Owner, TaskDefinition, text);
                m_Children.Add(selectionNode);
            }
        }

        /// <summary>
        /// Checks if this node can be cut.
        /// </summary>
        public override bool CanCut()
        {
            // Every condition must hold: not the virtual root, not editing, a task type tag, in
            // the active model, and the task type allows moving.
            return !IsVirtualRootFolder && !IsEditing && Tag is ITaskType && IsPartOfActiveModel && TaskType.CanBeMoved();
        }

        /// <summary>
        /// Is it in edit mode.
        /// </summary>
        internal bool IsEditing
        {
            get
            {
                return m_IsEditing;
            }
            set
            {
                // Setting the current value returns early, with no rebuild and no notification.
                if (value == m_IsEditing)
                    return;

                m_IsEditing = value;

                // If we're in edit mode, we can't show result features,
                // so we need to remove the child nodes
                if (m_IsEditing && ChildrenLoaded())
                {
                    HasDirtyChildren = true;
                    RefreshChildren();
                }

                // Raised on every real change, so DisplayText with or without the editing suffix
                // is read again. Leaving edit mode does not rebuild the children here.
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Validates if one can drop into the node. Returns if it is not allowed.
        /// </summary>
        public override bool CanDrop(ExplorerViewNodeBase nodeToBeDropped)
        {
            // Read-only tasks refuse every drop. Otherwise the dropped node's Tag must be an
            // ITaskType and this node's Tag an ITaskFolder, and that folder decides through
            // CanMoveInto.
            if (!TaskDefinition.ReadOnly)
            {
                if (nodeToBeDropped?.Tag is ITaskType tasktype)
                {
                    if (Tag is ITaskFolder folder)
                    {
                        return folder.CanMoveInto(tasktype);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if this node can be renamed.
        /// </summary>
        public override bool CanRename()
        {
            // Renaming also needs the parent folder to allow this task type tag with Copy
            // permission, and no tool may be active in the application.
            return !IsVirtualRootFolder
                   && !TaskType.ReadOnly
                   && !IsEditing
                   && TaskType.ParentFolder.IsChildAllowTo(TaskDefinition.TaskTypeTag, ChildPermission.Copy)
                   && IsPartOfActiveModel
                   && C.Application.ApplicationBase.Instance.ToolManager.ActiveTool == null;
        }

        /// <summary>
        /// The node's tooltip text.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                // Empty for the virtual root folder or when no task type definition was found.
                return m_TaskTypeDefinition == null || IsVirtualRootFolder ? String.Empty : CreateToolTip(m_TaskTypeDefinition);
            }
        }

        private string CreateToolTip(TaskTypeDefinition taskTypeDefinition)
        {
            // The tooltip is built in order: task name, a task type line with a new or updated
            // marker, a blank line, an out-of-date line, the last run time, developer details,
            // then the reservation status.
            QuadriTaskDefinition taskDef = TaskDefinition;

            StringBuilder sb = new StringBuilder();

            // An empty name adds no line, so the type line becomes the first line.
            if (taskDef.Name != string.Empty)
            {
                sb.AppendLine(taskDef.Name);
            }

            // A task type without a name gets the generic task line instead of the type, marker
            // and version lines.
            if (taskTypeDefinition.Name != string.Empty)
            {
                // New or updated notification
                sb.Append(string.Format(Resources.TaskDefinitionNodeToolTipDesignTask, taskTypeDefinition.Name));
                // The marker appears only for nodes that come from the server, and IsNew takes
                // precedence over IsUpdated.
                if (this.IsFromServer)
                {
                    if (taskDef.IsNew)
                    {
                        sb.Append(Resources.ToolTip_new_);
                    }
                    else if (taskDef.IsUpdated)
                    {
                        sb.Append(Resources.ToolTip_updated_);
                    }
                }

                // The first call ends the type line and the second adds a blank line before the
                // version information.
                sb.AppendLine();
                sb.AppendLine();

                // Out of date notification
                TaskVersionState versionState = TaskDefinition.GetTaskVersionState();
                // Only an Old version state adds the update line, and only when a serializer can
                // be created to supply the task's stored version, which is shown next to the
                // type's current version.
                if (versionState == TaskVersionState.Old)
                {
                    GenericTaskSerializer serializer = GenericTaskSerializer.TryCreateAndInitialize(TaskDefinition);
                    if (serializer != null)
                        sb.AppendLine(string.Format(Resources.TaskUpdateNeededTooltip, serializer.Version, taskTypeDefinition.CurrentVersion));
                }
            }
            else
            {
                sb.AppendLine(Resources.TaskDefinitionNodeToolTipTask);
            }
            if (taskDef.LastExecution != null)
            {
                // The time is formatted with the current UI culture.
                sb.AppendLine(string.Format(Resources.TaskDefinitionNodeToolTipLastExecution, taskDef.LastExecution.Time.ToString(CultureInfo.CurrentCulture)));
                if (Novapoint.ShowDeveloperInfo)
                {
                    sb.AppendLine();
                    // Developer mode adds the execution count and then one execution name per
                    // line.
                    sb.AppendLine("Debug: Number of task executions: " + taskDef.Executions.Count.ToString());
                    sb.AppendLine(string.Join(Environment.NewLine, taskDef.Executions.Select(te => te.Name)));
                }
            }

            // Reservation status
            if (taskDef.ReservationStatus.Replace("\n","").Replace("\r","")!=string.Empty)
            {
                // Added only when the status holds characters other than CR and LF, so a status of
                // only line breaks adds nothing; a kept status is added unchanged, with its own
                // line breaks.
                sb.AppendLine(taskDef.ReservationStatus);
            }

            return sb.ToString();
        }

        protected static void RegisterActions(Type qtType)
        {
            // Each call registers one action id for the given type, in call order; "-" entries are
            // registered in the same way as the others.
            RegisterActionId(qtType, @"Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.NewSummaryTask");
            RegisterActionId(qtType, @"Cyvovo.Novapoint.Tools.ProjectDocumentTool");
            RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.PerformTask:Open", true);
            RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.PerformTask:Edit");
            RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.PerformTask:Build");
            RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.RunTasksAsBatch", false, true);
            RegisterActionId(qtType, "-");

            RegisterActionId(qtType, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.ReserveAction", false, true);
            RegisterActionId(qtType, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.ReserveSelectedItemsOnlyAction", false, true);
            RegisterActionId(qtType, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.ReleaseAction", false, true);
            RegisterActionId(qtType, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.ReleaseSelectedItemsOnlyAction", false, true);
            RegisterActionId(qtType, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.ShareSelectedAction", false, true);
            RegisterActionId(qtType, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.ShareAndReleaseSelectedAction", false, true);
            RegisterActionId(qtType, "-");

            RegisterActionId(qtType, @"Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.RenameTreeNode");
            RegisterActionId(qtType, @"Cyvovo.Core.UI.EditActions.Delete", false, true);
            RegisterActionId(qtType, @"Cyvovo.Core.UI.EditActions.Cut", false, true);
            RegisterActionId(qtType, @"Cyvovo.Core.UI.EditActions.Paste");

            RegisterActionId(qtType, @"Cyvovo.Novapoint.Tasks.SaveTaskTemplateHelper.SaveTaskAsTemplate");

            RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.SelectTaskResult", false, true);
            RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.SelectTaskInput", false, true);
            RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.CopyConversionFiles");
            RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.PasteConversionFiles", false, true);
            RegisterActionId(qtType, @"-", false, true);
            RegisterActionId(qtType, ActionIdWindow3D, false, true);
            RegisterActionId(qtType, ActionIdWindow2D, false, true);
            RegisterActionId(qtType, ActionIdWindowHTMLReport, false, true);
            RegisterActionId(qtType, @"Cyvovo.Novapoint.Core.PresentationTools.SavePresentation.AsViewpoint");

            RegisterActionId(qtType, "-");
            RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.ShowPredecessors");
            RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.ShowSuccessors");
            RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.MakeDependencyGraph");
            RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.MakeResultFeaturesAssociationsGraph");
            // ShowDeveloperInfo is read when this method runs, so when it is called from the
            // static constructor the developer-only ids are decided once per type.
            if (Novapoint.ShowDeveloperInfo) RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.ShowPredecessorsThatRequiresUpdgrade");
            RegisterActionId(qtType, @"-");
            RegisterActionId(qtType, @"Cyvovo.Novapoint.ProcessTemplateHelper.Insert");
            RegisterActionId(qtType, @"Cyvovo.Novapoint.ProcessTemplateHelper.Save");
            RegisterActionId(qtType, @"-");
            RegisterActionId(qtType, @"-");

            RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.CheckForOutdatedTasks", false, true);
            RegisterActionId(qtType, @"Cyvovo.Novapoint.BinderActions.ValidateTasks", false, true);
            RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.CleanupTaskResult", false, true);

            RegisterActionId(qtType, @"Cyvovo.Novapoint.QuadriModelActions.ShowObjectAsJson");
            RegisterActionId(qtType, @"Novapoint.Core.UI.PropertyPresentation.PropertyView.ShowProperties");

            RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.UpgradeTask", false, true);
            RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.UpgradeCorridorTask", false, true);
            RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.UpgradeNonAlignmentTask", false, true);

            // Developer-only actions, added after the regular ones.
            if (Novapoint.ShowDeveloperInfo)
            {
                RegisterActionId(qtType, "-");
                RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.OpenContainingFolder");
                RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.ShowTaskAsXml");
                RegisterActionId(qtType, @"Cyvovo.Novapoint.Core.PresentationTools.PlanPresentationTool:DebugBuildDrawingTest");
                RegisterActionId(qtType, @"Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugReloadModel");
                RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.DebugAnalyzeDependencies");
                RegisterActionId(qtType, @"Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugSelectShareDependencies", false, true);
                RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.DebugCleanupSelfSuccessors", false, true);
                RegisterActionId(qtType, @"Cyvovo.Novapoint.QuadriModelActions.EditGDTasksAsJson");
                RegisterActionId(qtType, @"Cyvovo.Novapoint.QuadriModelActions.EditDataSetAsJson");
                RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.DebugRemoveFeatureResultQuery");
                RegisterActionId(qtType, @"Cyvovo.Novapoint.TaskActions.DebugRemoveNetElementResultQuery");
            }
        }
                
        /// <summary>
        /// The node's image key.
        /// </summary>
        public override string ImageKey
        {
            get
            {
                // The task type tag is also the image key set by the constructor; an outdated task
                // gets a combined key instead.
                string defName = TaskDefinition.TaskTypeTag;
                if(TaskDefinition.GetTaskVersionState() == TaskVersionState.Old)
                    return AddOverlayImage(defName, ImageTaskNeedUpgrade);
                else
                    return defName;
            }
        }

        private string AddOverlayImage(string imageKey, string overlayImage)
        {
            // The combined key is the base key followed by the overlay key, so the merged bitmap
            // is built once per pair and then shared from Images.
            string key = imageKey + overlayImage;
            if(!Images.Keys.Contains(key))
            {
                // The result can be null when the base image is missing, and that null is stored
                // under the key.
                var newImage = FindCombinedImageFromKey(imageKey, overlayImage);
                Images.Add(key, newImage);
                NotifyImageAdded();
            }
            return key;
        }

        private static Image FindCombinedImageFromKey(string imageKey, string overlayImageKey)
        {
            // A null key yields no image.
            if (imageKey == null) return null;

            Image image = null;
            Image overlayImage = null;
            // The base image comes from the shared Images table; if it is absent the method
            // returns null.
            if (Images.Keys.Contains(imageKey)) image = Images[imageKey];

            if (image != null)
            {
                // The canvas has the base image's size, and the overlay keeps its own size.
                Bitmap newImage = new Bitmap(image.Width, image.Height);
                // The Graphics object is disposed by using, but the bitmap is returned so the
                // caller can store it in Images.
                using (Graphics gr = Graphics.FromImage(newImage))
                {
                    gr.Clear(Color.Transparent);
                    int posX = 0;
                    gr.DrawImage(image, new Rectangle(posX, 0, image.Width, image.Height));

                    // A missing overlay leaves a plain copy of the base image.
                    if (Images.Keys.Contains(overlayImageKey)) overlayImage = Images[overlayImageKey];
                    if(overlayImage != null)
                    {
                        // The overlay is aligned to the top-right corner: a 16 pixel wide base
                        // with an 8 pixel wide overlay draws it at x = 8, y = 0.
                        posX = newImage.Width - overlayImage.Width;
                        gr.DrawImage(overlayImage, new Rectangle(posX, 0, overlayImage.Width, overlayImage.Height));
                    }
                }
                return newImage;
            }
            else
                return null;
        }
        #endregion
    }
}
