/*
 * Shows a task definition as a node in the explorer tree. It decides whether the node may be
 * renamed, cut, pasted into or dropped on, builds its tooltip, and picks its main image key and
 * its server-status and upgrade overlays. RegisterImages looks up the task type definition and
 * stores it. Until it runs, ToolTip is empty and ImageKey falls back to the default key. Changed
 * and execution events on the tagged task call NotifyChanged so the node is redrawn.
 */
using Novapoint.Core.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Cyvovo.Core.Application;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core;
using log4net;


namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes
{
	public class TaskDefinitionNode : TaskTypeNodeBase
	{
		public const string IK_TASK_DEFAULT = "task_default";
		/// <summary>
		/// Loaded on first use and shared by every instance. RegisterImages uses it both as the
		/// fallback for a missing tag icon and for the default key.
		/// </summary>
		private static Image m_TaskDefaultImage;
		/// <summary>
		/// The localized editing label is read on the first ExtraText call while editing and then
		/// reused.
		/// </summary>
		private static string m_ExtraTextEditing;
		private bool m_IsEditing;
		private TaskTypeDefinition m_TaskTypeDefinition;
		/// <summary>
		/// Refreshed only while the task is alive. After the task dies, the last computed key keeps
		/// being returned; if the task was never alive, the result is null.
		/// </summary>
		private string m_ImageKeyCache;

		public const string IkTaskNeedUpgrade = "Overlay_State_Upgrade_16";

		private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public TaskDefinitionNode(QuadriTaskDefinition taskDefinition, Dictionary<string, Image> keyImageMap, ModelExplorerControl parent)
			: base(taskDefinition, parent)
		{
			// Every supplied key/image pair is registered when the node is built.
			foreach (var keyImage in keyImageMap)
			{
				RegisterImageKey(keyImage.Key, keyImage.Value);
			}
		}

		public override string ToolTip
		{
			get
			{
				// m_TaskTypeDefinition is assigned only by RegisterImages, so before that call the
				// tooltip is empty.
				if (m_TaskTypeDefinition == null || IsVirtualRootFolder)
				{
					return string.Empty;
				}
				return CreateToolTip(m_TaskTypeDefinition);
			}
		}

		public override bool AutoExpand
		{
			get
			{
				return IsVirtualRootFolder;
			}
		}

		public override bool CanRename()
		{
			// Renaming also needs the parent folder to allow removing a child of this tag, and no
			// tool may be active.
			return !IsVirtualRootFolder && !TaskType.ReadOnly && !IsEditing &&
				   TaskType.ParentFolder.IsChildAllowTo(TaskDefinition.TaskTypeTag, ChildPermission.Remove)
				   && IsPartOfActiveModel
                   && ApplicationBase.Instance.ToolManager.ActiveTool == null;
		}

		public override bool CanCopy()
		{
			return false;
		}

		public override bool CanCut()
		{
			if (IsVirtualRootFolder || IsEditing)
			{
				return false;
			}

			var taskType = Tag as ITaskType;
			// Both checks apply: the tag must cast to ITaskType, and the task type must report
			// that it can be moved.
			return taskType != null && IsPartOfActiveModel && TaskType.CanBeMoved();
		}

		public override void Cut()
		{
			// Cut only greys the branch text; nothing is moved by this method.
			BranchForeColor = SystemColors.GrayText;
		}

		public override bool CanPaste(NodeBase nodeToBePasted)
		{
			var ret = false;
			// Pasting needs a node tagged with an ITaskType and this node's tag to be an
			// ITaskFolder that accepts it. A null node gives false.
			var taskType = nodeToBePasted?.Tag as ITaskType;
			if (taskType != null)
			{
				var parent = Tag as ITaskFolder;
				if (parent != null)
				{
					ret = parent.CanMoveInto(taskType);
				}
			}

			return ret;
		}

		public override bool CanPasteFromClipboard()
		{
			var parent = Tag as ITaskFolder;
			return parent != null && parent.CanPasteFromClipboard();
		}

		public override void PasteFromClipboard()
		{
			(Tag as ITaskFolder)?.PasteFromClipboard();
		}

		public override bool CanDrop(NodeBase nodeToBeDropped)
		{
			// Dropping follows exactly the same rule as pasting.
			return CanPaste(nodeToBeDropped);
		}

		public override void Copy()
		{
		}

		protected override bool GetVisible()
		{
			// Invisible task types still appear when developer info is turned on.
			return Novapoint.ShowDeveloperInfo || !TaskType.Invisible;
		}

		internal bool IsEditing
		{
			get
			{
				return m_IsEditing;
			}
			set
			{
				// NotifyChanged fires only on a real change. RenderHint, ExtraText and
				// ExtraTextColor all read this flag.
				if (value != m_IsEditing)
				{
					m_IsEditing = value;
					NotifyChanged();
				}
			}
		}

		private string CreateToolTip(TaskTypeDefinition taskTypeDefinition)
		{
			var qTaskDef = TaskDefinition;

			string sTooltip;
			// A named type gets the design-task header, plus a new or updated marker only for
			// server items, then an upgrade line. An empty name gets the plain task text instead.
			if (taskTypeDefinition.Name != string.Empty)
			{
				sTooltip = string.Format(Resources.TaskDefinitionNodeToolTipDesignTask,
					taskTypeDefinition.Name);
				if (IsFromServer)
				{
					if (qTaskDef.IsNew)
					{
						sTooltip += Resources.ToolTip_new_;
					}
					else if (qTaskDef.IsUpdated)
					{
						sTooltip += Resources.ToolTip_updated_;
					}
				}
				sTooltip += Environment.NewLine;
				if (TaskDefinition.GetTaskVersionState() == TaskVersionState.UpdateAvailable)
				{
					var gts = GenericTaskSerializer.TryCreateAndInitialize(TaskDefinition);
					// Shows the serializer's stored version next to the definition's
					// CurrentVersion.
					sTooltip += string.Format(Resources.TaskUpdateNeededTooltip, gts.Version,
						taskTypeDefinition.CurrentVersion);
				}
			}
			else
			{
				sTooltip = Resources.TaskDefinitionNodeToolTipTask;
			}

			// The last run time uses the current culture. Developer info adds the execution count
			// and each execution name on its own line.
			if (qTaskDef.LastExecution != null)
			{
				sTooltip += Environment.NewLine;
				sTooltip += string.Format(Resources.TaskDefinitionNodeToolTipLastExecution,
					qTaskDef.LastExecution.Time.ToString(CultureInfo.CurrentCulture));

				if (Novapoint.ShowDeveloperInfo)
				{
					sTooltip +=
						$"{Environment.NewLine}{Environment.NewLine} Debug: Number of task executions: {qTaskDef.Executions.Count}{Environment.NewLine}{string.Join(Environment.NewLine, qTaskDef.Executions.Select(te => te.Name))}";
				}
			}

			// Reservation status is always appended last, even when there is no execution line.
			sTooltip += qTaskDef.ReservationStatus;
			return sTooltip;
		}

		protected override bool SupportsDefaultAction
		{
			get
			{
				return true;
			}
		}

		public override RenderHint RenderHint
		{
			get
			{
				if (!IsEditing)
				{
					return RenderHint.Default;
				}
				return RenderHint.EditingNode;
			}
		}

		public override string ExtraText
		{
			get
			{
				if (!IsEditing)
				{
					return null;
				}

				// The label is wrapped in parentheses.
				return "(" + (m_ExtraTextEditing ?? (m_ExtraTextEditing = Resources.TaskDefinitionNode_ExtraText_editing)) + ")";
			}
		}

		public override Color ExtraTextColor
		{
			get
			{
				if (!IsEditing)
				{
					return base.ExtraTextColor;
				}
				return SystemColors.HotTrack;
			}
		}

		public override string SecondaryImageKey
		{
			get
			{
				var ik = string.Empty;
				// For a dead task, an empty key is returned and OverrideParentForeColor is left
				// untouched.
				if (!TaskType.IsAlive) return ik;

				if (IsFromServer)
				{
					// For server items, the foreground override follows whether the node is in the
					// active model.
					OverrideParentForeColor = IsPartOfActiveModel;
					//Order should be Server->Local control->Server status.
					//Here we only look at server stuff, so no support for locally calculated that we do not know of.
					if (TaskType.IsNew)
					{
						ik = "TaskDefinition_Added";
					}
					#region Get Server Status
					else if (TaskType.IsUpdated && TaskType.ReadOnly) //item is updated on server and we don't have it reserved
					{
						ik = "TaskDefinition_Warning";
					}
					else if (TaskType.IsUpdated) //item is updated on server and we have it reserved
					{
						ik = "TaskDefinition_Modified";
					}
					//Status from server that we are unaware of and it is not associated with this item, 
					// present if item is read only on the client but not sent out to let others update it.
					else if (TaskType.ReadOnly && string.IsNullOrEmpty(TaskType.LockedByUser))
					{ 
						ik = "TaskDefinition_ReadOnly";
					}
					//( Should really not be possible as far as we know, but no data available on server since
					//  item is not sent out to let others update it and item is reserved by other user.)
					else if (TaskType.ReadOnly && !string.IsNullOrEmpty(TaskType.LockedByUser))
					{ 
						ik = "TaskDefinition_Locked";
					}
					//We haven't got any overrides from the server, based on what we know, display current status.
					else if (!TaskType.ReadOnly && TaskType.TaskTypeID > 0) //Item is reserved and has an id (i.e. it is known to the server)
					{
						ik = "TaskDefinition_Reserved";
					}
					else if (!TaskType.ReadOnly && TaskType.TaskTypeID < 0) //Item is reserved and new (i.e. not yet known to the server)
					{
						ik = "TaskDefinition_Added";
					}
					#endregion
					// The suffix is added only when a key was chosen, e.g.
					// "TaskDefinition_Reserved" + InactiveImageKeyEnding.
					if (!string.IsNullOrEmpty(ik) && !IsPartOfActiveModel)
					{
						ik += InactiveImageKeyEnding;
					}
					return ik;
				}
				else
				{
					// Non-server items clear the override and get no status overlay.
					OverrideParentForeColor = false;
					return string.Empty;
				}
			}
		}

		public override void RegisterSecondaryImages()
		{
			RegisterImageKey("TaskDefinition_Locked", ConfigurationResources.StatusLocked);
			RegisterImageKey("TaskDefinition_ReadOnly", ConfigurationResources.StatusReadOnly);
			RegisterImageKey("TaskDefinition_Reserved", ConfigurationResources.StatusReserved);
			RegisterImageKey("TaskDefinition_Reserved_UpdateNeeded", ConfigurationResources.StatusReserved_Update);
			RegisterImageKey("TaskDefinition_Added", ConfigurationResources.StatusAdded);
			RegisterImageKey("TaskDefinition_Modified", ConfigurationResources.StatusModified);
			RegisterImageKey("TaskDefinition_Warning", ConfigurationResources.Error_16);
			RegisterImageKey("TaskDefinition_ReadOnly_UpdateNeeded", ConfigurationResources.StatusReadOnly_Update);
		}

		public override void RegisterImages()
		{
			var taskDefinition = TaskDefinition;

			var shouldRegisterIkTaskDefault = true;
			// If the registry knows the tag, its icon (or the default image) is registered under
			// the tag, and the default key is skipped.
			if (taskDefinition.TaskTypeTag != null && Novapoint.TaskPerformerRegistry != null)
			{
				m_TaskTypeDefinition = Novapoint.TaskPerformerRegistry.FindTaskTypeDefinition(taskDefinition.TaskTypeTag);
				if (m_TaskTypeDefinition != null)
				{
					if (m_TaskTypeDefinition.Icon == null)
					{
						// A missing icon is only logged; the shared default image stands in.
						m_Log.WarnFormat("No icon for tag {0}", m_TaskTypeDefinition.Tag);
					}
					RegisterImageKey(m_TaskTypeDefinition.Tag, m_TaskTypeDefinition.Icon ?? (m_TaskDefaultImage ?? (m_TaskDefaultImage = Core.ConfigurationResources.task_default_16)));
					shouldRegisterIkTaskDefault = false;
				}
			}
			// The virtual root registers the summary image instead. The default key is registered
			// only for a non-root node with no definition found.
			if (IsVirtualRootFolder)
			{
				TaskFolderNode.RegisterSummaryTaskImage();
			}
			else if (shouldRegisterIkTaskDefault)
			{
				RegisterImageKey(IK_TASK_DEFAULT, m_TaskDefaultImage ?? (m_TaskDefaultImage = Core.ConfigurationResources.task_default_16));
			}
		}

		public override string ImageKey
		{
			get
			{
				if (TaskType.IsAlive)
				{
					// Non-root nodes use the definition tag, or the default key if there is none.
					// E.g. tag "T" outside the active model gives "T" + InactiveImageKeyEnding.
					var ret = !IsVirtualRootFolder ? (m_TaskTypeDefinition?.Tag ?? IK_TASK_DEFAULT) : TaskFolderNode.IK_SUMMARY_TASK;
					if (!IsPartOfActiveModel)
					{
						ret += InactiveImageKeyEnding;
					}

					m_ImageKeyCache = ret;
				}
				return m_ImageKeyCache;
			}
		}

		QuadriTaskDefinition TaskDefinition
		{
			// This is a direct cast, so it throws InvalidCastException when Tag is not a
			// QuadriTaskDefinition.
			get { return (QuadriTaskDefinition)Tag; }
		}

		protected override void RegisterEventHandlers(object tag)
		{
			// The base subscribes first. UnregisterEventHandlers reverses this, removing this
			// class's handlers before calling the base.
			base.RegisterEventHandlers(tag);
			var taskDef = tag as QuadriTaskDefinition;
			if (taskDef == null)
			{
				return;
			}

			// All three handlers only call NotifyChanged, so the tooltip and images are computed
			// again.
			taskDef.Changed += TaskChangedHandler;
			taskDef.ExecutionAdded += task_ExecutionAdded;
			taskDef.ExecutionRemoved += task_ExecutionRemoved;
		}

		private void task_ExecutionRemoved(object sender, QuadriTaskExecutionEventArgs e)
		{
			NotifyChanged();
		}

		private void task_ExecutionAdded(object sender, QuadriTaskExecutionEventArgs e)
		{
			NotifyChanged();
		}

		protected override void UnregisterEventHandlers(object tag)
		{
			var taskDef = tag as QuadriTaskDefinition;
			if (taskDef != null)
			{
				taskDef.Changed -= TaskChangedHandler;
				taskDef.ExecutionAdded -= task_ExecutionAdded;
				taskDef.ExecutionRemoved -= task_ExecutionRemoved;
			}
			base.UnregisterEventHandlers(tag);
		}

		void TaskChangedHandler(object sender, EventArgs e)
		{
			NotifyChanged();
		}


		public override void UpdateOverlayImages(List<string> overlayImageKeys)
		{
			base.UpdateOverlayImages(overlayImageKeys);
			// The base overlays are kept. The upgrade overlay is added only for live tasks whose
			// version state is UpdateAvailable.
			if (!TaskType.IsAlive)
			{
				return;
			}
			if (TaskDefinition.GetTaskVersionState() == TaskVersionState.UpdateAvailable)
			{
				overlayImageKeys.Add(IkTaskNeedUpgrade);
			}

		}
	}
}
