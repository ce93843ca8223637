using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils.Behaviors;
using DevExpress.Utils.DragDrop;
using DevExpress.Utils.Menu;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Menu;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;
using log4net;
using Cyvovo.Core;
using Cyvovo.Core.Actions;
using Cyvovo.Core.Application;
using Cyvovo.Core.Log;
using Cyvovo.Core.Model;
using Cyvovo.Core.Selection;
using Cyvovo.Core.UI;
using Cyvovo.Core.Utils;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView
{
    /// <summary>
    /// The base class for all Virtual Explorer TreeLists
    /// </summary>
    public class TreeListBase : TreeList
    {
        protected IOverlaySplashScreenHandle OverlayHandle;

        protected bool EditOnNextClick { get; set; }
        protected List<ExplorerViewNodeBase> CutNodes { get; } = new List<ExplorerViewNodeBase>();

        protected bool MouseButtonIsPressed { get; set; }
        protected TreeListHitInfo MouseUpHitInfo { get; set; }
        protected ExplorerViewNodeBase SelectedNode { get; set; }
        protected Dictionary<int, List<TreeListNode>> NodeDictionary;
        protected TreeListNode LastFocusedNode { get; set; }

        public bool IsUpdatingSelection { get; set; }
        public ViewSettings ViewSettings { get; set; }

        private BehaviorManager m_BehaviorManager;
        private bool m_EnableDragDrop;
        private readonly TreeListState m_TreeListState;

        public TreeListBase()
        {
            InitializeEvents();
            m_TreeListState = new TreeListState();
        }

        public void ClearCutAndPasteData()
        {
            CutNodes.Clear();
        }

        public bool EnableDragDrop
        {
            get
            {
                return m_EnableDragDrop;
            }
            set
            {
                m_EnableDragDrop = value;
                InitializeBehaviorManager();
            }
        }

        public event EventHandler<DragLeaveEventArgs> RaiseDragLeaveEvent;
        public event EventHandler<DragOverEventArgs> RaiseDragOverEvent;
        public event EventHandler<DragDropEventArgs> RaiseDragDropEvent;
		
		private bool m_HasActiveFilter;
        /// <summary>
        /// Checks if the attached behavior manager should be enabled and applies the correct settings
        /// </summary>
        private void InitializeBehaviorManager()
        {

            if (m_EnableDragDrop)
            {
                // Each time the property is set to true, a new manager is attached. The previous
                // one is disposed first, so setting true twice attaches the handlers once.
                m_BehaviorManager?.Dispose();
                m_BehaviorManager = new BehaviorManager();
                m_BehaviorManager.Attach<DragDropBehavior>(this, v =>
                {
                    v.Properties.AllowDrop = true;
                    v.Properties.InsertIndicatorVisible = true;
                    v.Properties.PreviewVisible = false;
                    v.DragDrop += TreeListBase_DragDropToTreeList;
                    v.DragOver += TreeListBase_DragOver;
                    v.DragLeave += TreeListBase_DragLeave;
                });
            }
            else
            {
                // When disabling, the manager is disposed but the field keeps the disposed
                // instance.
                m_BehaviorManager?.Dispose();
            }
        }

        /// <summary>
        /// Sets all events that should be implemented when a new Explorer TreeList is instansiated. This method can be modified as needed.
        /// </summary>
        private void InitializeEvents()
        {
            PopupMenuShowing += TreeListBase_PopupMenuShowing;
            CustomDrawNodeButton += TreeListBase_CustomDrawNodeButton;

            MouseDown += TreeListBase_MouseDown;
            CustomColumnSort += TreeListBase_CustomColumnSort;
            DragObjectOver += VirtualExplorerTreeList_DragObjectOver;
        }

        /// <summary>
        /// Automaticly expands the treelist nodes with set AutoExpand to true (set in the node-classes).
        /// </summary>
        public void AutoExpand()
        {
            foreach (TreeListNode node in NodesIterator.All)
            {
                ExplorerViewNodeBase businessNode = GetBusinessNode(node.Id);
                if (businessNode == null)
                    continue;
                
                if (businessNode.AutoExpand)
                        node.Expand();
            }
        }

        /// <summary>
        /// Catches the click for selecting a node, when a mouse button is pressed. This method can be modified as needed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        protected void TreeListBase_MouseDown(object sender, MouseEventArgs e)
        {

            TreeListNode node = GetNodeAt(e.X, e.Y);
            if (node != null)
            {
                ExplorerViewNodeBase selectedNode = node.TreeList.GetRow(node.Id) as ExplorerViewNodeBase;
                if (selectedNode != null)
                    SelectedNode = selectedNode;
            }

            MouseButtonIsPressed = true;
        }

        /// <summary>
        /// Ends the press that click-to-rename reads and records where the button was released. A
        /// release on a row's cell is not recorded, so only there may the rename editor stay open.
        /// </summary>
        protected void TreeListBase_MouseUp(object sender, MouseEventArgs e)
        {
            MouseButtonIsPressed = false;
            TreeListHitInfo hitInfo = CalcHitInfo(e.Location);
            MouseUpHitInfo = hitInfo.HitInfoType == HitInfoType.Cell ? null : hitInfo;
        }

        /// <summary>
        /// Runs the default action of the node that was double-clicked.
        /// </summary>
        protected void TreeListBase_DoubleClick(object sender, EventArgs e)
        {
            TreeListHitInfo hitInfo = CalcHitInfo(PointToClient(Control.MousePosition));
            if (hitInfo.Node != null)
            {
                GetBusinessNode(hitInfo.Node.Id)?.MouseDoubleClick();
            }
        }

        protected void TreeListBase_KeyDown(object sender, KeyEventArgs e)
        {
            // Suppress printable characters when editing
            e.SuppressKeyPress = ActiveEditor == null && Char.IsLetterOrDigit((char)e.KeyCode);

            if (e.KeyCode == Keys.F2)
            {
                // Find location for desired popup
                Rectangle focusedRow = GetCellBoundsForFocusedNode();
                // The first cell of the focused row is used when it is on screen. Otherwise the
                // mouse position is used, so F2 and the menu key still target something.
                Point location = focusedRow != Rectangle.Empty
                    ? new Point(focusedRow.X, focusedRow.Y)
                    : PointToClient(Control.MousePosition);

                // The previous mouse hit is cleared so a pending mouse-up cannot also act on this
                // keyboard-driven rename.
                MouseUpHitInfo = null;
                var info = CalcHitInfo(location);

                var isRenaming = RenameTreeNode(info);
                if (isRenaming)
                    e.Handled = true;
            }

            //Context menu key
            if (e.KeyCode == Keys.Apps)
            {
                // Find location for desired popup
                TreeListMenu treeListMenu = new TreeListMenu(this);
                TreeListHitTest treeListHitTest = new TreeListHitTest();
                Rectangle focusedRow = GetCellBoundsForFocusedNode();
                treeListHitTest.MousePoint = focusedRow != Rectangle.Empty
                    ? new Point(focusedRow.X, focusedRow.Y)
                    : PointToClient(Control.MousePosition);

                DoShowTreeListMenu(treeListMenu, treeListHitTest);
            }

            // Using left arrow to collapse expanded node
            if (e.KeyCode == Keys.Left)
            {
                if (FocusedNode != null)
                {
                    FocusedNode.Collapse();
                    Update();
                }
            }

            // Using right arrow to expand collapsed node
            if (e.KeyCode == Keys.Right)
            {
                if (FocusedNode != null)
                {
                    FocusedNode.Expand();
                    Update();
                }
            }
        }

        private Rectangle GetCellBoundsForFocusedNode()
        {
            if (FocusedNode == null)
                return Rectangle.Empty;

            // RowsInfo only holds rows currently laid out. A scrolled-off focused node yields
            // null, and the caller then uses the mouse position.
            var rowInfo = ViewInfo.RowsInfo[FocusedNode];
            if (rowInfo == null)
                return Rectangle.Empty;

            var cellInfo = ViewInfo.RowsInfo[FocusedNode].Cells[0];
            if (cellInfo == null)
                return Rectangle.Empty;

            return cellInfo.Bounds;
        }

        /// <summary>
        /// Initiates rename of the treenode representing the target object
        /// </summary>
        /// <param name="target">You will normally want to send a cyvovo ITreeNode-type</param>
        [ActionMethod("Rename", AllowedToRunMethodName = "CanRenameTreeNode")]
        public void RenameTreeNode(object target)
        {
            if (CanRenameTreeNode(target))
            {
                // Editing always happens in the first visible column, which is assumed to hold the
                // display text. The last row click may have turned editing off for another row.
                FocusedColumn = VisibleColumns[0];
                OptionsBehavior.Editable = true;
                ShowEditor();
            }
        }

        /// <summary>
        /// Initiates rename of the node that the hit represents
        /// </summary>
        /// <param name="hit">The mouse hit info</param>
        /// <returns>True if move to edit mode (rename) begins, else False</returns>
        public bool RenameTreeNode(TreeListHitInfo hit)
        {
            if (hit.Node != null)
            {
                var row = GetBusinessNode(hit.Node.Id);
                if (row != null && row.CanRename())
                {
                   this.FocusedColumn = this.VisibleColumns[0];
                   this.OptionsBehavior.Editable = true;
                   this.ShowEditor();
                   return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check if the treenode representing the target object can be renamed
        /// </summary>
        /// <param name="target">Right-clicked business-object</param>
        /// <returns>True if rename is allowed</returns>
        public bool CanRenameTreeNode(object target)
        {
            var node = SelectedNode;
            // Rename is allowed only for the node last clicked, and only when the target is that
            // node's own tag by reference. This stops a menu action built for one node from
            // renaming another.
            return node != null && target != null && node.Tag == target && node.CanRename();
        }

        /// <summary>
        /// Catches column sorting for ExplorerViewNode-items only. This method can be modified as needed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CustomColumnSortEventArgs"/> instance containing the event data.</param>
        private void TreeListBase_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            // Only sort if the two values are both ExplorerViewNodeBases
            if (!(e.RowObject1 is ExplorerViewNodeBase node1) || !node1.IsAlive())
                return;

            if (!(e.RowObject2 is ExplorerViewNodeBase node2) || !node2.IsAlive())
                return;

            if (e.Node1.ParentNode == null || e.Node2.ParentNode == null)
                return;

            // Get the parent nodes
            var parentUnidentified1 = GetRow(e.Node1.ParentNode.Id);
            var parentUnidentified2 = GetRow(e.Node2.ParentNode.Id);

            // Only handle the case where the two nodes are siblings
            if (!(!(parentUnidentified1 is null) && !(parentUnidentified2 is null) && parentUnidentified1.Equals(parentUnidentified2) && parentUnidentified1 is ExplorerViewNodeBase parent))
                return;

            if (parent.IsAlive())
            {
                // See if we need to sort the children
                if (parent.ChildrenSortType == ExplorerViewNodeBase.ChildSortType.SortKey)
                    e.Result = node1.SortKey.CompareTo(node2.SortKey);
                else if (parent.ChildrenSortType == ExplorerViewNodeBase.ChildSortType.Text)
                    e.Result = NaturalStringComparer.StaticCompare(node1.DisplayText, node2.DisplayText);
                else if (parent.ChildrenSortType == ExplorerViewNodeBase.ChildSortType.SortKeyThenText)
                {
                    e.Result = node1.SortKey.CompareTo(node2.SortKey);
                    if (e.Result == 0)
                        e.Result = NaturalStringComparer.StaticCompare(node1.DisplayText, node2.DisplayText);
                }
            }
            // Ties, and every case where the parent has no recognised sort type, fall back to node
            // Id, so the order stays total and stable across re-sorts. A missing Id sorts as
            // int.MaxValue, which puts id-less nodes after all numbered siblings.
            if(e.Result == 0)
                e.Result = (node1.Id ?? int.MaxValue).CompareTo(node2.Id ?? int.MaxValue);
        }

        private void TreeListBase_CustomDrawNodeButton(object sender, CustomDrawNodeButtonEventArgs e)
        {
        }

        /// <summary>
        /// Handles the context menu . This method can be modified as needed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PopupMenuShowingEventArgs"/> instance containing the event data.</param>
        private void TreeListBase_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
        {
            if (Selection.Count > 1)
            {
                // Context menu for multiple items selected
                BuildContextMenuForMultipleItemsSelected(e);
            }
            else
            {
                TreeListNode node = GetNodeAt(e.Point.X, e.Point.Y);
                if (node != null)
                {
                    // Right-clicking outside the current selection replaces it with the clicked
                    // node. Right-clicking inside a single selection keeps it.
                    if (!Selection.Contains(node))
                        ClearSelection();

                    FocusedNode = node;
                    SelectNode(node);

                    var selectedNode = node.TreeList.GetRow(node.Id) as ExplorerViewNodeBase;
                    if (selectedNode != null)
                    {
                        object tag = selectedNode.Tag;
                        SelectedNode = selectedNode;

                        List<ActionBase> projectAllowedActions = selectedNode.FindActions(false);
                        List<ActionBase> allowedActions =new List<ActionBase>();
                        // Separators are always kept so grouping survives. Every other action must
                        // accept the node's tag, which may be null.
                        foreach (ActionBase projectAllowedAction in projectAllowedActions)
                        {
                            if (projectAllowedAction is SeparatorAction)
                            {
                                allowedActions.Add(projectAllowedAction);
                            }
                            else if (projectAllowedAction.IsAllowedToRun(tag))
                            {
                                allowedActions.Add(projectAllowedAction);
                            }
                        }

                        var defaultAction = selectedNode.GetDefaultAction();
                        BuildMenuForAllowedActions(e.Menu.Items, allowedActions, defaultAction);
                    }
                }
            }
        }

        private void VirtualExplorerTreeList_DragObjectOver(object sender, DragObjectOverEventArgs e)
        {
            // A drop at index 0 is always rejected, so nothing can be placed before the first item
            // of a level.
            if (e.DropInfo.Index == 0)
                e.DropInfo.Valid = false;
        }

        #region Overlay

        /// <summary>
        /// Shows the busy-circle overlay-indicator.
        /// </summary>
        /// <returns>The panel for which the indicator has been shown</returns>
        public IOverlaySplashScreenHandle ShowOverlay()
        {
            // An overlay form needs a window handle. Before the handle exists, this returns null,
            // which CloseOverlay ignores.
            if (IsHandleCreated)
                return SplashScreenManager.ShowOverlayForm(this);
            return null;
        }

        /// <summary>
        /// Closes the overlay indicator that was shown with the provided handle.
        /// </summary>
        /// <param name="handle"></param>
        public void CloseOverlay(IOverlaySplashScreenHandle handle)
        {
            if (handle != null)
                SplashScreenManager.CloseOverlayForm(handle);
        }
        #endregion

        #region Context menu handling

        /// <summary>
        /// Save the state of the tree with expanded nodes and column heights etc.
        /// </summary>
        /// <param name="filename">XXXX.tlo</param>
        public void SaveState(string filename)
        {
            m_TreeListState.SaveState(this);
            m_TreeListState.Save(filename);
        }

        /// <summary>
        /// Load the tree state from the given file, and set the expanded nodes etc.
        /// </summary>
        /// <param name="filename">XXXX.tlo</param>
        public void LoadState(string filename)
        {
            m_TreeListState.Load(filename);
            m_TreeListState.LoadState(this);
        }

        /// <summary>
        /// Builds the menu for allowed actions.
        /// </summary>
        /// <param name="menuItems">The menu items.</param>
        /// <param name="allowedActions">The allowed actions.</param>
        /// <param name="defaultAction"></param>
        private void BuildMenuForAllowedActions(DXMenuItemCollection menuItems, List<ActionBase> allowedActions, ActionBase defaultAction)
        {
            // This starts as true, so the first visible item always begins a group.
            var isSeparator = true;

            if (allowedActions is null)
                return;

            foreach (var action in allowedActions)
            {
                if (action is SeparatorAction)
                {
                    isSeparator = true;
                    // A separator is never added as an item. It only marks the next visible action
                    // to start a new group, so leading, trailing and repeated separators produce
                    // no empty groups.
                    continue;
                }
                
                // The null-conditional also drops null entries, because null?.Visible is not true.
                if (action?.Visible != true)
                    continue;

                var newMenuItem = new DXMenuItem(action.Text, ContextMenuItemClicked);
                newMenuItem.Tag = action;

                if (action == defaultAction)
                    newMenuItem.Appearance.Font = new Font(this.Font, FontStyle.Bold);

                if (action.Icons.HasSvgIcon())
                {
                    newMenuItem.SvgImage = (DevExpress.Utils.Svg.SvgImage)action.Icons.SvgIcon;
                }
                else
                    newMenuItem.Image = action.Icons.GetExactIcon(IconSize.Menu);

                if (isSeparator)
                {
                    newMenuItem.BeginGroup = true;
                    isSeparator = false;
                }

                if (!(action is GroupAction groupAction))
                {
                    // This one action is gated again against the single selected node's tag, a
                    // null tag while no row has been clicked.
                    if (action.Id == "Cyvovo.Novapoint.Core.PresentationTools.SavePresentation.AsViewpoint")
                    {
                        if (action.IsAllowedToRun(SelectedNode?.Tag)) menuItems.Add(newMenuItem);
                    }
                    else menuItems.Add(newMenuItem);
                }
                else
                {
                    var groupMenuItem = new DXSubMenuItem(action.Text, ContextMenuItemClicked);
                    groupMenuItem.Tag = action;
                    menuItems.Add(groupMenuItem);

                    // Sub-actions are filtered against SelectedNode.Tag only. In the multi-select
                    // menu this is the node last clicked, not the whole selection, and a null tag
                    // when rows were selected by keys before any click.
                    List<ActionBase> subAllowedActions = new List<ActionBase>(); // Filter out the sub actions that are not allowed to run

                    foreach (ActionBase subAction in groupAction.SubActions)
                    {
                        // Hide actions that are not allowed to run (all tags is equal to null)
                        if(subAction.IsAllowedToRun(SelectedNode?.Tag))
                        {
                            subAllowedActions.Add(subAction);
                        }
                    }

                    BuildMenuForAllowedActions(groupMenuItem.Items, subAllowedActions, null);
                    // A group whose sub-actions were all filtered out stays in the menu but is
                    // disabled, rather than removed.
                    if (groupMenuItem.Items.Count == 0)
                    {
                        groupMenuItem.Enabled = false;
                    }

                }
            }
        }

        /// <summary>
        /// Builds the context menu for multiple items selected.
        /// </summary>
        /// <param name="e">The <see cref="PopupMenuShowingEventArgs"/> instance containing the event data.</param>
        private void BuildContextMenuForMultipleItemsSelected(PopupMenuShowingEventArgs e)
        {
            List<ActionBase> allowedActions = null;
            GetAllowedActionsForAllSelectedObjects(ref allowedActions);
            BuildMenuForAllowedActions(e.Menu.Items, allowedActions, null);
        }

        /// <summary>
        /// Gets the allowed actions for all selected objects.
        /// </summary>
        /// <param name="allowedActions">The allowed actions.</param>
        private void GetAllowedActionsForAllSelectedObjects(ref List<ActionBase> allowedActions)
        {
            List<ActionBase> actions = new List<ActionBase>();
            List<ExplorerViewNodeBase> selectedItems = new List<ExplorerViewNodeBase>();

            // Find all actions in Selected Nodes
            foreach (TreeListNode tln in Selection)
            {
                // This is a hard cast. A non-business row in the selection throws and the menu is
                // not built.
                ExplorerViewNodeBase node = (ExplorerViewNodeBase)GetRow(tln.Id);
                selectedItems.Add(node);

                List<ActionBase> nodeActions = node.FindActions(true);
                foreach (ActionBase act in nodeActions)
                {
                    if (!actions.Contains(act))
                    {
                        actions.Add(act);
                    }
                }
            }

            // Check if an action allows all selected items
            foreach (ActionBase action in actions)
            {
                bool showAction = true;
                // The tag list is the same for every action. Building it inside the loop repeats
                // that work once per action.
                List<object> selectedTags = new List<object>();
                foreach (ExplorerViewNodeBase item in selectedItems)
                {
                    selectedTags.Add(item.Tag);
                }
                if (!action.IsAllowedToRun(selectedTags))
                {
                    showAction = false;
                }

                if (showAction)
                {
                    if (allowedActions is null)
                    {
                        allowedActions = new List<ActionBase>();
                    }
                    if (!allowedActions.Contains(action))
                        allowedActions.Add(action);
                }
            }
        }

        /// <summary>
        /// Handles the ContextMenuItemClicked event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ContextMenuItemClicked(object sender, EventArgs e)
        {
            // Several selected rows execute once with the list of all tags. A single row executes
            // with its own tag, or with no argument when the tag is null.
            if (Selection.Count > 1)
            {
                ContextMenuMultiItemsClicked(sender, e);
            }
            else
            {
                // With an empty selection, clicking does nothing, even though the menu may have
                // been built from the node under the cursor.
                if (Selection.Count == 0)
                {
                    return;
                }
                TreeListNode tln = Selection[0];
                ExplorerViewNodeBase node = (ExplorerViewNodeBase)tln.TreeList.GetRow(tln.Id);

                if (!(sender is DXMenuItem menu))
                    return;

                if (!(menu.Tag is ActionBase action))
                    return;

                // A group item only opens its submenu. Its own click must not run anything.
                if (action is GroupAction)
                    return; // Do not try to execute GroupActions

                var target = node.Tag;
                if (target!=null)
                {
                    if (action.IsAllowedToRun(target))
                    {
                        action.Execute(target);
                    }
                    else
                    {
                        // Log if the action cannot been performed with the provided object
                        UserLogCannotPerformOperation(action, node.DisplayText);
                    }
                }
                else
                {
                    if (action.IsAllowedToRun())
                    {
                        action.Execute();
                    }
                    else
                    {
                        // Log if the action cannot been performed with the provided object
                        UserLogCannotPerformOperation(action, node.DisplayText);
                    }
                }
            }
        }

        private static void UserLogCannotPerformOperation(ActionBase action, string text)
        {
            // TreeListBase is not nested, so DeclaringType is null here. The logger lookup
            // therefore receives null.
            var userLog = ApplicationBase.GetUserLogger(typeof(TreeListBase).DeclaringType);
            userLog.Fatal(string.Format(Resources.UserLogCannotPerformOperation, action.Text, text));
        }

        /// <summary>
        /// Context menu operation on Multiple selected objects
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenuMultiItemsClicked(object sender, EventArgs e)
        {
            var menu = sender as DXMenuItem;
            var action = menu?.Tag as ActionBase;
            if(action != null && !(action is GroupAction))
            {
                action.Execute(GetMultiSelectTarget());
            }
        }

        /// <summary>
        /// Gets the multi select target.
        /// </summary>
        /// <returns></returns>
        private List<object> GetMultiSelectTarget()
        {
            List<object> targets = new List<object>();

            foreach (TreeListNode tln in Selection)
            {
                ExplorerViewNodeBase node = (ExplorerViewNodeBase)tln.TreeList.GetRow(tln.Id);
                targets.Add(node.Tag);
            }

            return targets;
        }

        #endregion

        #region Filtering and Expanding

        public void ExpandMatchingNodes(TreeListNodeFilter filter)
        {
            // An empty filter restores the expand state saved when filtering began and ends filter
            // mode. The saved state is only written on the first non-empty filter, so later
            // keystrokes cannot overwrite the user's pre-search layout.
            if (filter.Words.Count == 0)
            {
                m_TreeListState.LoadState(this);
                m_HasActiveFilter = false;
                return;
            }

            // Both ExpandMatchingNodes and CollapseNodes share m_HasActiveFilter. Whichever runs
            // first for a new search takes the snapshot.
            if (!m_HasActiveFilter)
            {
                m_TreeListState.SaveState(this);
                m_HasActiveFilter = true;
            }
            foreach (TreeListNode node in Nodes)
                ExpandMatchingNodes(node, filter);
        }

        private void ExpandMatchingNodes(TreeListNode node, TreeListNodeFilter filter)
        {
            if (node == null)
                return;

            // Only the root's children are tested, never the root node itself. Recursion stops at
            // the first non-matching level, so a match beneath a non-matching parent stays hidden.
            foreach (TreeListNode item in node.Nodes)
            {
                // This is a hard cast. A row that is not an ExplorerViewNodeBase throws here, and
                // a null row throws on ShouldExpand, whereas CollapseNodes checks for null.
                ExplorerViewNodeBase businessNode = (ExplorerViewNodeBase)GetRow(item.Id);
                if (businessNode.ShouldExpand(filter))
                {
                    item.Expanded = item.Visible = true;
                    ExpandMatchingNodes(item, filter);
                }
            }
        }

        public void CollapseNodes(TreeListNodeFilter filter)
        {
            if (filter.Words.Count == 0)
            {
                m_TreeListState.LoadState(this);
                m_HasActiveFilter = false;
                return;
            }

            if (!m_HasActiveFilter)
            {
                m_TreeListState.SaveState(this);
                m_HasActiveFilter = true;
            }
            foreach (TreeListNode node in Nodes)
                CollapseNodes(node, filter);
        }

        private void CollapseNodes(TreeListNode node, TreeListNodeFilter filter)
        {
            if (node == null)
                return;

            foreach (TreeListNode item in node.Nodes)
            {
                ExplorerViewNodeBase businessNode = (ExplorerViewNodeBase)GetRow(item.Id);
                if (businessNode != null && businessNode.ShouldCollapse(filter))
                {
                    item.Expanded = item.Visible = false;
                }
                // Recursion continues even below a collapsed node, so descendants are still
                // evaluated and hidden individually.
                CollapseNodes(item, filter);
            }
        }

        #endregion

        #region Drag n Drop

        /// <summary>
        /// Handles drag leave events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void TreeListBase_DragLeave(object sender, DragLeaveEventArgs e)
        {
            EventHandler<DragLeaveEventArgs> leaveHandler = RaiseDragLeaveEvent;
            if (leaveHandler != null)
            {
                leaveHandler(sender, e);
            }
        }

        /// <summary>
        /// Handles drag over events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void TreeListBase_DragOver(object sender, DragOverEventArgs e)
        {
            EventHandler<DragOverEventArgs> dragOverHandler = RaiseDragOverEvent;
            if (dragOverHandler != null)
            {
                dragOverHandler(sender, e);
            }
        }

        /// <summary>
        /// Handles drop events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void TreeListBase_DragDropToTreeList(object sender, DragDropEventArgs e)
        {
            EventHandler<DragDropEventArgs> dragDropHandler = RaiseDragDropEvent;
            if (dragDropHandler != null)
            {
                dragDropHandler(sender, e);
            }
        }

        #endregion

        #region Cut and Paste

        public bool CanCut()
        {
            if (ApplicationBase.Instance.ToolManager.ActiveComprehensiveTool != null)
                return false;

            foreach (var node in Selection)
            {
                var row = GetBusinessNode(node.Id);
                if (row == null || !row.CanCut())
                    return false;
            }
            return true;
        }

        public bool CanPaste()
        {
            // Paste needs exactly one live target and a non-empty cut set. It is refused while a
            // comprehensive tool is active, and every cut node must be droppable on the target.
            if (SelectedNode == null || SelectedNode.IsDisposed() || !SelectedNode.IsAlive())
                return false;
            if (Selection.Count > 1)
                return false;
            if (CutNodes.Count == 0)
                return false;
            if (ApplicationBase.Instance.ToolManager.ActiveComprehensiveTool != null)
                return false;

            foreach (var node in CutNodes)
            {
                if (!SelectedNode.CanDrop(node))
                    return false;
            }
            return true;
        }

        public void Cut()
        {
            // A new cut first restores the previous cut nodes, so at most one cut set is ever
            // marked.
            if (CutNodes.Count != 0)
            {
                foreach (var row in CutNodes)
                    row.UnCut();
                CutNodes.Clear();
            }

            foreach (var node in Selection)
            {
                var row = GetBusinessNode(node.Id);
                if (row != null)
                {
                    row.Cut();
                    CutNodes.Add(row);
                }
            }
        }

        public void CutPaste()
        {
            if (!CanPaste())
                return;
            // Only task types moved into a task folder are applied to the model. Other cut nodes
            // are ignored, and the tree itself is expected to follow from model notifications.
            if (!(SelectedNode.Tag is ITaskFolder folder))
                return;

            List<ITaskType> taskTypes = new List<ITaskType>(CutNodes.Count);
            foreach (ExplorerViewNodeBase node in CutNodes)
            {
                if (node.Tag is ITaskType type)
                    taskTypes.Add(type);
            }
            foreach (ITaskType taskType in taskTypes)
                folder.MoveInto(taskType);
        }

        public void Paste()
        {
            if (CutNodes.Count == 0)
                return;

            // The business tree is updated first. The visual rows are appended under the first
            // matching target row, and the old rows are then found by identity and deleted.
            SelectedNode.AddChild(CutNodes);

            var destinationNodes = FindNodeForBusinessNode(SelectedNode);
            // This throws if the target has no registered tree row.
            AppendNode(CutNodes, destinationNodes[0].Id);

            List<TreeListNode> deleteNodes = new List<TreeListNode>();
            foreach (ExplorerViewNodeBase businessNode in CutNodes)
                deleteNodes.AddRange(FindNodeForBusinessNode(businessNode));

            foreach (TreeListNode node in deleteNodes)
                DeleteNode(node);

            this.Refresh();
            CutNodes.Clear();
        }

        #endregion
        #region Node Dictionary

        public ExplorerViewNodeBase GetBusinessNode(int nodeId)
        {
            return GetRow(nodeId) as ExplorerViewNodeBase;
        }

        protected void RegisterNodeInDictionary(int hashCode, TreeListNode node)
        {
            if (!NodeDictionary.TryGetValue(hashCode, out List<TreeListNode> nodes))
            {
                nodes = new List<TreeListNode>();
                NodeDictionary[hashCode] = nodes;
            }
            nodes.Add(node);
        }

        protected void RemoveFromDictionary(ExplorerViewNodeBase node)
        {
            // This removes every tree node registered under this hash, including nodes for other
            // objects with the same hash.
            if (NodeDictionary.ContainsKey(node.HashCode))
                NodeDictionary.Remove(node.HashCode);
        }
        
        public virtual void OnNodeRemoved(ExplorerViewNodeBase removed)
        {
        }

        public List<TreeListNode> FindNodesForHashCode(int hashCode)
        {
            NodeDictionary.TryGetValue(hashCode, out List<TreeListNode> nodes);
            return nodes;
        }

        public List<TreeListNode> FindNodesForQuadriObject(IObjectBase item)
        {
            List<TreeListNode> nodes = new List<TreeListNode>();

            if (item is null)
                return nodes;
            List<TreeListNode> dictionaryNodes = FindNodesForHashCode(item.GetHashCode());

            if (dictionaryNodes != null && dictionaryNodes.Count > 0)
            {
                foreach (TreeListNode node in dictionaryNodes)
                {
                    ExplorerViewNodeBase viewNode = GetBusinessNode(node.Id);
                    if (viewNode != null)
                    {
                        // Several objects can share a hash code, so each candidate is confirmed
                        // with Equals against its tag.
                        if (viewNode.Tag.Equals(item))
                            nodes.Add(node);
                    }
                }
            }

            return nodes;
        }

        public static bool IsAllTemporaryObject(ObjectModelEventArgs e)
        {
            foreach (IObjectBase item in e.ObjectCollection)
            {
                if (!(item is TemporaryBaseObjectItem))
                    return false;
            }
            return true;
        }

        public List<TreeListNode> FindNodeForBusinessNode(ExplorerViewNodeBase node)
        {
            List<TreeListNode> treeListNodes = new List<TreeListNode>();
            List<TreeListNode> dictionaryNodes = FindNodesForHashCode(node.HashCode);

            if (dictionaryNodes != null)
            {
                foreach (TreeListNode dictionaryNode in dictionaryNodes)
                {
                    ExplorerViewNodeBase viewNode = GetBusinessNode(dictionaryNode.Id);
                    if (viewNode != null && viewNode.Equals(node))
                        treeListNodes.Add(dictionaryNode);
                }
            }

            return treeListNodes;
        }
        #endregion


        #region Expand - expand a node with children.

        /// <summary>
        /// When expanding a task type node, make sure to ensure the contents of each task type so that the child count can be displayed correctly
        /// </summary>        
        public void TreeListBase_BeforeExpand(object sender, BeforeExpandEventArgs e)
        {
            // The overlay is stored in a field and closed in AfterExpand. A second expand before
            // the first completes overwrites the handle, and the first overlay is then never
            // closed.
            OverlayHandle = ShowOverlay();
            ExplorerViewNodeBase node = GetBusinessNode(e.Node.Id);
            // For task-type nodes, each child task type loads its content before the children are
            // shown, so their child counts are correct on display.
            if (node is QuadriTaskTypeNode)
            {
                var nodes = node.GetChildren();
                if (nodes != null)
                {
                    foreach (ExplorerViewNodeBase item in nodes)
                    {
                        QuadriTaskType taskType = (item as QuadriTaskTypeNode)?.TaskType;
                        if (taskType != null)
                        {
                            taskType.EnsureContent();
                        }
                    }
                }
            }
            // Dirty children are rebuilt inside Begin/EndUpdate so the tree redraws once rather
            // than for each change.
            if (node != null && node.HasDirtyChildren)
            {
                BeginUpdate();
                node.RefreshChildren();        
                EndUpdate();
            }
        }

        public void TreeListBase_AfterExpand(object sender, NodeEventArgs e)
        {
            var selection = SelectManager.Instance.CurrentSelection;
            if (selection?.Count > 0)
            {
                // This flag marks selection changes made here as coming from the model. Listeners
                // can then tell them apart from user clicks and avoid echoing them back.
                IsUpdatingSelection = true;
                BeginSelection();
                foreach (TreeListNode node in e.Node.Nodes)
                {
                    ExplorerViewNodeBase r = GetRow(node.Id) as ExplorerViewNodeBase;
                    IObjectBase item = r?.Tag as IObjectBase;
                    // Only direct children of the expanded node are matched, because deeper rows
                    // are not yet visible.
                    if (item != null && selection.Contains(new SelectedItemBase(item)))
                    {
                        Selection.Add(node);
                    }
                }
                EndSelection();
                IsUpdatingSelection = false;
            }

            CloseOverlay(OverlayHandle);
		}

        /// <summary>
        /// Handles lost focus events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void TreeListBase_LostFocus(object sender, EventArgs e)
        {
            EditOnNextClick = false;
        }

        #endregion
        protected void TreeListBase_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            LastFocusedNode = e.Node;
            // Focus changes that did not come from a mouse press, such as keyboard moves, arm
            // edit-on-next-click.
            EditOnNextClick = !MouseButtonIsPressed;
        }

        public void SetObjectSelection(ICollection<object> selectedItems)
        {
            try
            {
                BeginSelection();                
                // The old selection is cleared first. An empty input therefore leaves nothing
                // selected, and the early return still reaches EndSelection through finally.
                ClearSelection();
                ClearFocusedColumn();               

                if (selectedItems.Count == 0)
                    return;

                foreach (object item in selectedItems)
                {
                    if (!(item is IObjectBase))
                        continue;

                    List<TreeListNode> nodes = FindNodesForQuadriObject((IObjectBase)item);
                    if (nodes != null && nodes.Count > 0)
                    {
                        foreach (TreeListNode node in nodes)
                        {
                            // Only nodes whose parent is expanded are selected. Root-level nodes,
                            // which have no parent, are never selected by this method.
                            if (node.ParentNode != null && node.ParentNode.Expanded)
                                SelectNode(node);
                        }
                    }

                }
            }
            finally
            {
                EndSelection();
            }
        }

        /// <summary>
        /// Get the features that are at the top level in the collection.
        /// This means that their location in the tree depends on their relationships more than their types.
        /// If a feature e.g. instantiates an object they have the same location, which by definition the next level down.
        /// This applies regardless of how deep the relationship goes.
        /// </summary>
        /// <param name="featureSet">A selection of features from a ProxyFeatureType</param>
        /// <returns></returns>
        private QuadriFeatureSet GetFeaturesAtTopLevel(QuadriFeatureSet featureSet)
        {
            if (!ViewSettings.ShowAssociationsBetweenFeatures)
                return featureSet;

            // With association display on, only features without an instantiation parent stay at
            // the top level. Instantiated features appear beneath their parent instead.
            QuadriFeatureSet topLevelSet = featureSet.Project.GetEmptyFeatureSet();
            for (int i = 0; i < featureSet.Count; i++)
            {
                QuadriFeatureItem item = featureSet.GetItem(i);
                QuadriFeatureSet objectSet = item.GetAssociationParents(QuadriAffiliationType.Instantiation);
                if (objectSet == null || objectSet.Count == 0)
                {
                    // no parents - is at topLevel
                    topLevelSet.AddItem(item);
                }
            }
            return topLevelSet;
        }

        /// <summary>
        /// Ensure that the model notification for the specific feature type has been sent.
        /// This way the tree updates the structure to the correct level.
        /// </summary>
        /// <param name="ft">The feature type to present</param>
        public QuadriFeatureSet GetFeaturesToPresent(QuadriFeatureTypeItem ft)
        {
            // Unit feature types are never presented and return null, the same as when no features
            // are found.
            if (ft.Category == QuadriFeatureTypeCategory.Unit)
                return null;

            var fts = ft.Project.GetFeaturesByType(ft.FeatureTypeId, true);
            if (fts == null)
                return null;

            var nonProxyFeatures = global::Cyvovo.Novapoint.Novapoint.ShowDeveloperInfo ? fts : fts.GetNonProxyFeatures();

            // If Instantiation should be shown then truncate the hierarchy to the top level
            return GetFeaturesAtTopLevel(nonProxyFeatures);
        }

        /// <summary>
        /// Customize the row filtering to keep nodes that are not quadri task types.
        /// Leaf nodes is generally quadri types, so we want to filter on the lower level
        /// </summary>
        /// <remarks>
        /// Thus displaying the entire branch that contains a match.
        /// </remarks>
        public void TreeListBase_CustomRowFilter(object sender, CustomRowFilterEventArgs e)
        {
            if (e.IsFitDefaultFilter) // Default behavior shows only matching QuadriTaskTypeNodes
            {
                // When filtering only on tasks, a non-task row that matches the text is hidden
                // anyway. Rows that fail the default filter are left unchanged.
                if (ViewSettings.FilterOnlyOnTasks && !String.IsNullOrEmpty(FindFilterText))
                {
                    if (!(e.Row is QuadriTaskTypeNode))
                    {
                        e.Visible = false;
                        e.Handled = true;
                    }
                }
            }
        }
    }
}
