/*
 * Shows a binder's models, tasks and features as a lazily loaded DevExpress TreeList in virtual
 * mode, and keeps that tree in step with changes to the data. The first VirtualTreeGetChildNodes
 * request returns the single root BinderNode held in m_Binder, and later requests ask each
 * ExplorerViewNodeBase for its children; cell values, images and fonts are read from those same
 * business nodes. Each added tree node whose business node has a Tag is registered by hash code in
 * NodeDictionary. The DataManager add, remove, update and batch handlers use that lookup to add,
 * remove, mark dirty or refresh only branches that are already loaded, and leave collapsed
 * branches to reload when they are expanded. Click, focus and editor handlers decide when in-place
 * renaming may start, the tool manager drives an editing mark on task nodes, and methods marked
 * with ActionMethod provide summary-task creation and a set of debug tools.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Data;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using Novapoint.Core.Modeler.SpatialToNetworkFeature;
using Novapoint.Core.UI;
using Novapoint.Core.UI.Help;
using QuadriBIMClientAPI.Model;
using Cyvovo.Core;
using Cyvovo.Core.Actions;
using Cyvovo.Core.Application;
using Cyvovo.Core.Commands;
using Cyvovo.Core.Log;
using Cyvovo.Core.Model;
using Cyvovo.Core.Parameters;
using Cyvovo.Core.Selection;
using Cyvovo.Core.Tools;
using Cyvovo.Core.UI;
using Cyvovo.Core.UI.Dialogs;
using Cyvovo.Core.UI.Parameters;
using Cyvovo.Core.UI.Utils;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Actions;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Forms;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Ribbon;
using Cyvovo.Novapoint.Core.UI.Models;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView
{
    /// <summary>
    /// Each instance keeps its own root binder list, loaded flag, column layout and editing-task
    /// marker, while the image collections and the model-node plugin registry are static and shared
    /// by every instance. The Disposed handler removes the subscriptions this control makes on
    /// static node events, the tool manager and the data manager.
    /// </summary>
    public class VirtualExplorerTreeList : TreeListBase
    {
        // Task types column, created here since the text has be translated in the FED-216-patch
        private TreeListColumn m_TaskTypeColumn;

        /// <summary>
        /// Static, so every explorer tree shares one collection of state images keyed by image key.
        /// Each new instance sets ImageSize again in InitializeImages, and that size then applies
        /// to all trees.
        /// </summary>
        private static ImageCollection s_images;
        /// <summary>
        /// Shared collection of secondary images, keyed like s_images and used as the select image
        /// list, so GetStatusImage can draw a second icon per node.
        /// </summary>
        private static ImageCollection s_additionalImages;

        /// <summary>
        /// Builds the control and wires it up, but creates no columns; SetUsedColumns must be
        /// called before the column-dependent handlers have anything to show, and LoadTree supplies
        /// the data.
        /// </summary>
        public VirtualExplorerTreeList(ViewSettings viewSettings)
        {
            // Stored before anything else because DataManager_ObjectsAdded reads
            // ShowAssociationsBetweenFeatures from it.
            ViewSettings = viewSettings;
            InitializeComponent();
            RegisterActions();
            RegisterInternalActions();  // These two order is important !
            InitializeImages();
            InitializeEvents();
            InitializeClickAndEditEvents();
            // Runs after InitializeComponent, so its ShowColumns = true overrides the false set
            // there, and its other view options win over the earlier ones.
            InitializeModelExplorerVirtual();
        }

        #region Inits etc.
        /// <summary>
        /// Gives every business node the application's action manager through a static property,
        /// then hands this instance to the action creator, which is how the ActionMethod methods
        /// below are made available as actions.
        /// </summary>
        private void RegisterActions()
        {
            ExplorerViewNodeBase.ActionManager = ApplicationBase.Instance.ActionManager;
            ApplicationBase.Instance.ActionCreator.MakeActionsFromObject(this);
        }

        /// <summary>
        /// The wrapper ids join the action name and the window type with a dot, and the wrapped ids
        /// use a colon; RegisterInternalActions pairs each wrapper id with the wrapped id for the
        /// same window type.
        /// </summary>
        private const string ActionIdWindow2DWrapper = "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction.Cyvovo.Novapoint.Core.UI.OSG.Window2DWrapper";
        private const string ActionIdWindow3DWrapper = "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction.Cyvovo.Novapoint.Core.UI.OSG.Window3DWrapper";
        private const string ActionIdWindowHtmlReportWrapper = "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction.Cyvovo.Novapoint.Core.UI.ReportWindows.HTMLReportWindowWrapper";
        private const string ActionIdWindow2D = "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction:Cyvovo.Novapoint.Core.UI.OSG.Window2D";
        private const string ActionIdWindow3D = "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction:Cyvovo.Novapoint.Core.UI.OSG.Window3D";
        private const string ActionIdWindowHtmlReport = "Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction:Cyvovo.Novapoint.Core.UI.ReportWindows.HTMLReportWindow";

        /// <summary>
        /// Special, internal (source) actions needs to have a wrapping action, stops them appearing in the Create Difference FED-948 FED-1040 and FED-1125.
        /// </summary>
        private void RegisterInternalActions()
        {
            // All three wrappers are added together, so finding the 2D wrapper is taken to mean
            // all are present; a second explorer tree therefore adds nothing and the action
            // manager never holds duplicates of these ids.
            if (ApplicationBase.Instance.ActionManager.Find(ActionIdWindow2DWrapper) == null)
            {
                ApplicationBase.Instance.ActionManager.Add(new UnstandardTargetActionWrapper(ActionIdWindow2DWrapper, ActionIdWindow2D));
                ApplicationBase.Instance.ActionManager.Add(new UnstandardTargetActionWrapper(ActionIdWindow3DWrapper, ActionIdWindow3D));
                ApplicationBase.Instance.ActionManager.Add(new UnstandardTargetActionWrapper(ActionIdWindowHtmlReportWrapper, ActionIdWindowHtmlReport));
            }
        }
        /// <summary>
        /// BeginInit/EndInit and SuspendLayout/ResumeLayout bracket the property changes so the
        /// control applies them as one batch and lays out once at the end.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // VirtualExplorerTreeList
            // 

            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            this.HorzScrollVisibility = DevExpress.XtraTreeList.ScrollVisibility.Always;
            this.VertScrollVisibility = DevExpress.XtraTreeList.ScrollVisibility.Always;
            this.OptionsView.ShowColumns = false;
            this.OptionsView.ShowHorzLines = false;
            this.OptionsView.ShowIndicator = false;
            this.OptionsFilter.AllowAutoFilterConditionChange = DevExpress.Utils.DefaultBoolean.False;
            this.EnableDynamicLoading = true;

            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Resetting m_LoadedBinder makes the next child request be treated as the root request
        /// again, and clearing FindFilterText stops an old search from filtering new content.
        /// Unlike LoadTree, this leaves the data manager subscriptions in place.
        /// </summary>
        public void ClearTree()
        {
            m_LoadedBinder = false;
            ClearNodes();
            FindFilterText = "";
        }


        /// <summary>
        /// Copies the edited cell text back to the business node behind the edited row, found by
        /// tree node Id; rows with no business node are ignored.
        /// </summary>
        private void VirtualExplorerTreeList_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            TreeListNode node = e.Node;
            int id = node.Id;

            ExplorerViewNodeBase businessNode = GetBusinessNode(id);

            if (businessNode != null)
                businessNode.DisplayText = e.Value.ToString();
        }

        #endregion

        #region ClickAndEdit event handlers, etc.
        /// <summary>
        /// The tree node of the previous row click, used by the row click handler to tell a first
        /// click on a row from a repeated click on the same row.
        /// </summary>
        private TreeListNode m_LastNode;

        /// <summary>
        /// Subscribes the click, key, focus and editor handlers; the MouseUp editor show mode opens
        /// the editor on mouse release, which is why ShownEditor inspects MouseUpHitInfo.
        /// </summary>
        private void InitializeClickAndEditEvents()
        {
            // Base class events
            Disposed += VirtualExplorerTreeList_Disposed;
            DoubleClick += TreeListBase_DoubleClick;
            FocusedNodeChanged += TreeListBase_FocusedNodeChanged;
            LostFocus += TreeListBase_LostFocus;
            KeyDown += TreeListBase_KeyDown;
            MouseDown += TreeListBase_MouseDown;
            MouseUp += TreeListBase_MouseUp;

            //Register events here
            ShownEditor += VirtualExplorerTreeList_ShownEditor;
            CellValueChanged += VirtualExplorerTreeList_CellValueChanged;

            //EditorShowMode,Preferences
            OptionsBehavior.EditorShowMode = TreeListEditorShowMode.MouseUp;
        }

        /// <summary>
        /// Undoes the subscriptions made in InitializeClickAndEditEvents, then calls
        /// UnsubscribeEvents for the static node events, tool manager and data manager. Static and
        /// application-wide events keep a reference to this control until their handlers are
        /// removed, so this must run for a disposed tree to stop receiving notifications.
        /// </summary>
        private void VirtualExplorerTreeList_Disposed(object sender, System.EventArgs e)
        {
            FocusedNodeChanged -= TreeListBase_FocusedNodeChanged;
            LostFocus -= TreeListBase_LostFocus;
            DoubleClick -= TreeListBase_DoubleClick;
            KeyDown -= TreeListBase_KeyDown;
            MouseDown -= TreeListBase_MouseDown;
            MouseUp -= TreeListBase_MouseUp;
            ShownEditor -= VirtualExplorerTreeList_ShownEditor;            
            UnsubscribeEvents();
        }

        /// <summary>
        /// Every row click makes the clicked business node the selected node and enables in-place
        /// editing only when that node can be renamed, so the editor that opens on mouse up is
        /// limited to renamable nodes.
        /// </summary>
        private void VirtualExplorerTreeList_RowClick(object sender, DevExpress.XtraTreeList.RowClickEventArgs e)
        {
            TreeListNode node = e.Node;
            int id = node.Id;
            SelectedNode = GetBusinessNode(id);
            OptionsBehavior.Editable = SelectedNode.CanRename();


            // On a newly clicked row the focused cell takes the focused row's colours, so the
            // whole row looks uniformly selected. A second click on the same row instead gives the
            // focused cell a black border, marking the cell as about to be edited.
            if (m_LastNode == null || (m_LastNode != null && !(node.Id == m_LastNode.Id)))
            {
                Appearance.FocusedRow.BackColor = BrimetoColourDefinitions.BrimetoBluePale;
                Appearance.FocusedRow.ForeColor = BrimetoColourDefinitions.BrimetoBlack;

                Appearance.FocusedCell.BackColor = Appearance.FocusedRow.BackColor;
                Appearance.FocusedCell.ForeColor = Appearance.FocusedRow.ForeColor;
            }
            else
            {                
                Appearance.FocusedCell.BackColor = BrimetoColourDefinitions.BrimetoBluePale;
                Appearance.FocusedCell.BorderColor = Color.Black;
                Appearance.FocusedRow.BorderColor = BrimetoColourDefinitions.BrimetoBluePale ;
                Appearance.FocusedCell.ForeColor = BrimetoColourDefinitions.BrimetoBlack;
            }
            m_LastNode = node;
        }


        /// <summary>
        /// Walks from the given node up through its parents, refreshing each one backed by a
        /// business node, so derived values such as counters are redrawn up the chain. For a node
        /// three levels below the root it refreshes the node, its parent, its grandparent and the
        /// binder, then stops when ParentNode is null; a node removed from its tree, with TreeList
        /// null, stops the walk immediately.
        /// </summary>
        public void RefreshThisAndParents(TreeListNode node)
        {
            while (node != null && node.TreeList != null)
            {
                if (node.TreeList.GetRow(node.Id) is ExplorerViewNodeBase)
                {
                    RefreshNode(node);
                }
                node = node.ParentNode;
            }
        }

        /// <summary>
        /// With FindNode filtering, children that do not match the find text stay hidden; when the
        /// expanded node's own text matches, all its children are made visible so a matching folder
        /// can be browsed. With an empty FindFilterText, IndexOf returns 0, so every child is
        /// shown. The base expand handler runs afterwards in both cases.
        /// </summary>
        private void VirtualExplorerTreeList_AfterExpand(object sender, NodeEventArgs e)
        {
            if (e.Node.GetDisplayText(TreeColumnName).IndexOf(FindFilterText, StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                foreach (TreeListNode node in e.Node.Nodes)
                {
                    node.Visible = true;
                }
            }
            TreeListBase_AfterExpand(sender, e);
        }

        #endregion ClickAndEdit event handlers, etc.

        #region overrides

        /// <summary>
        /// Cleared whenever the tree content changes: on LoadTree, on node removal and at the end
        /// of each DataManager handler, so cached messages never outlive the nodes they describe.
        /// </summary>
        public MessageCache ToolTipCache { get; set; } = new MessageCache();
        /// <summary>
        /// Read once from the application setting when the control is initialised; changing the
        /// setting later does not affect an existing tree.
        /// </summary>
        public bool ShowToolTips { get; private set; }


        /// <summary>
        /// Sets the view options for the model explorer: row-based multi-selection, a find panel
        /// that filters in FindNode mode without expanding nodes, no focus rectangle and no
        /// horizontal or vertical grid lines, with colours applied through SetGridColors.
        /// </summary>
        private void InitializeModelExplorerVirtual()
        {
            ShowToolTips = Novapoint.ShowToolTipModelExplorer;

            TreeLevelWidth = 12;

            OptionsView.ShowColumns = true;
            OptionsView.ShowHorzLines = false;
            OptionsView.ShowVertLines = false;
            OptionsView.ShowIndicator = false;
            OptionsSelection.MultiSelect = true;

            OptionsMenu.ShowExpandCollapseItems = false;
            OptionsMenu.ShowAutoFilterRowItem = false;

            OptionsFind.Behavior = FindPanelBehavior.Filter;
            OptionsFind.AllowFindPanel = true;

            MinWidth = 100;
            OptionsSelection.MultiSelectMode = TreeListMultiSelectMode.RowSelect;

            OptionsView.FocusRectStyle = DrawFocusRectStyle.None;

            OptionsFilter.ExpandNodesOnFiltering = false;
            OptionsFilter.FilterMode = DevExpress.XtraTreeList.FilterMode.FindNode;
            OptionsCustomization.UseAdvancedCustomizationForm = DevExpress.Utils.DefaultBoolean.True;
            OptionsCustomization.AllowQuickHideColumns = true;

            SetGridColors(Color.White, Color.White, BrimetoColourDefinitions.BrimetoBluePale, BrimetoColourDefinitions.BrimetoBlack);
        }

        /// <summary>
        /// Creates the shared image dictionaries and collections on first use, assigns the
        /// collections as this tree's state and select image lists, and then copies in any images
        /// already registered by business nodes.
        /// </summary>
        private void InitializeImages()
        {
            if (ExplorerViewNodeBase.Images == null)
                ExplorerViewNodeBase.Images = new Dictionary<string, Image>();

            if (s_images == null)
                s_images = new ImageCollection();

            // The 16-pixel icon size is scaled by this control's DeviceDpi through ScaleHelper;
            // because s_images is static, the size set by the latest instance is the one all trees
            // use.
            s_images.ImageSize = new Size(ScaleHelper.ScaleValue(16, DeviceDpi), ScaleHelper.ScaleValue(16, DeviceDpi));

            if (s_additionalImages == null)
                s_additionalImages = new ImageCollection();

            StateImageList = s_images;

            if (ExplorerViewNodeBase.Additional_images == null)
                ExplorerViewNodeBase.Additional_images = new Dictionary<string, Image>();

            s_additionalImages.ImageSize = new Size(ScaleHelper.ScaleValue(16, DeviceDpi), ScaleHelper.ScaleValue(16, DeviceDpi));
            SelectImageList = s_additionalImages;

            RefreshImages();
        }

        /// <summary>
        /// Copies entries from the static ExplorerViewNodeBase image dictionaries into the shared
        /// collections, skipping keys that are already present. Repeated calls therefore only add
        /// new images, and an image replaced under an existing key in a dictionary keeps its old
        /// picture in the collection.
        /// </summary>
        public void RefreshImages()
        {
            if (s_images == null)
                s_images = new ImageCollection();

            foreach (KeyValuePair<string, Image> image in ExplorerViewNodeBase.Images)
            {
                if (!s_images.Images.Keys.Contains(image.Key))
                {
                    s_images.AddImage(image.Value, image.Key);
                }
            }

            if (s_additionalImages == null)
                s_additionalImages = new ImageCollection();

            foreach (KeyValuePair<string, Image> image in ExplorerViewNodeBase.Additional_images)
            {
                if (!s_additionalImages.Images.Keys.Contains(image.Key))
                {
                    s_additionalImages.AddImage(image.Value, image.Key);
                }
            }
        }

        /// <summary>
        /// Builds the tree columns inside BeginUpdate/EndUpdate. A column whose field name appears
        /// in m_UsedColumns becomes visible at its position in that array; otherwise it is hidden
        /// with a default index. For example, m_UsedColumns of Binder, Counter, LastExecution gives
        /// the last-execution column VisibleIndex 2 and makes it visible.
        /// </summary>
        private void InitializeColumns()
        {
            BeginUpdate();
            TreeListColumn treeColumn = new TreeListColumn();
            TreeListColumn counterColumn = new TreeListColumn();
            TreeListColumn stateColumn  = new TreeListColumn();
            TreeListColumn isDirtyColumn  = new TreeListColumn();
            m_TaskTypeColumn = new TreeListColumn();
            TreeListColumn lastExecutionColumn = new TreeListColumn();
            TreeListColumn idColumn;
            //
            // treeColumn
            // 
            treeColumn.Caption = Resources.Tree;
            // The field names set here are the keys OnGetCellValue switches on, so a column's
            // FieldName and the matching branch there must agree.
            treeColumn.FieldName = TreeColumnName;
            treeColumn.VisibleIndex = 0;
            treeColumn.Width = 200;
            treeColumn.MinWidth = 100;
            treeColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            treeColumn.OptionsColumn.AllowMove = false;
            treeColumn.OptionsColumn.AllowEdit = true;
            treeColumn.OptionsColumn.AllowSize = true;
            treeColumn.OptionsFilter.AllowFilter = false;
            treeColumn.OptionsFilter.FilterPopupMode = FilterPopupMode.DateSmart;
            // Ascending order with a custom sort mode, while AllowSort is false so the user cannot
            // change the sorting from the column header.
            treeColumn.SortOrder = SortOrder.Ascending;
            treeColumn.OptionsFilter.AutoFilterCondition = DevExpress.XtraTreeList.Columns.AutoFilterCondition.Like;
            treeColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            treeColumn.OptionsColumn.AllowSort = false;

            //
            // counterColumn
            // 
            counterColumn.Caption = Resources.Counter;
            counterColumn.FieldName = CounterColumnName;
            counterColumn.VisibleIndex = 1;
            counterColumn.Width = 40;
            counterColumn.MinWidth = 40;
            counterColumn.SortOrder = SortOrder.None;
            counterColumn.OptionsColumn.AllowSort = false;
            counterColumn.OptionsColumn.AllowEdit = false;
            counterColumn.OptionsColumn.AllowSize = true;
            counterColumn.OptionsColumn.AllowMove = true;
            counterColumn.OptionsColumn.AllowMoveToCustomizationForm = true;
            counterColumn.OptionsFilter.FilterPopupMode = FilterPopupMode.DateSmart;
            counterColumn.OptionsFilter.AllowFilter = false;
            // Unbound integer column: its values come from OnGetCellValue, which only computes the
            // counter while this column is visible.
            counterColumn.UnboundType = UnboundColumnType.Integer;

            //
            // stateColumn
            //            
            stateColumn.Caption = Resources.State;
            stateColumn.FieldName = StateColumnName;
            // Position in m_UsedColumns becomes the visible index, so the saved order is restored
            // exactly.
            if (m_UsedColumns != null && m_UsedColumns.Contains(StateColumnName))
            {
                stateColumn.Visible = true;
                stateColumn.VisibleIndex = Array.IndexOf(m_UsedColumns, StateColumnName);
            }
            else
            {
                // place state column after the tree column
                stateColumn.VisibleIndex = 4; 
                stateColumn.Visible = false;
            }
            stateColumn.Width = 100;
            stateColumn.MinWidth = 40;
            stateColumn.OptionsColumn.AllowEdit = false;
            stateColumn.OptionsColumn.AllowSort = false;
            stateColumn.OptionsColumn.AllowMove = true;
            stateColumn.OptionsColumn.AllowMoveToCustomizationForm = true;
            stateColumn.OptionsFilter.AutoFilterCondition = DevExpress.XtraTreeList.Columns.AutoFilterCondition.Like;
            stateColumn.OptionsFilter.FilterPopupMode = FilterPopupMode.DateSmart;
            stateColumn.OptionsFilter.AllowFilter = false;

            //
            // isDirtyColumn
            //            
            isDirtyColumn.Caption = Resources.NotValid;
            isDirtyColumn.FieldName = IsDirtyColumnName;
            if (m_UsedColumns != null && m_UsedColumns.Contains(IsDirtyColumnName))
            {
                isDirtyColumn.VisibleIndex = Array.IndexOf(m_UsedColumns, IsDirtyColumnName);
                isDirtyColumn.Visible = true;
            }
            else
            {
                // place immediately after stateColumn
                isDirtyColumn.VisibleIndex = 5; 
                isDirtyColumn.Visible = false;
            }
            isDirtyColumn.Width = 100;
            isDirtyColumn.MinWidth = 40;
            isDirtyColumn.OptionsColumn.AllowEdit = false;
            isDirtyColumn.OptionsColumn.AllowSort = false;
            isDirtyColumn.OptionsColumn.AllowMove = true;
            isDirtyColumn.OptionsColumn.AllowMoveToCustomizationForm = true;
            isDirtyColumn.OptionsFilter.AutoFilterCondition = DevExpress.XtraTreeList.Columns.AutoFilterCondition.Contains;
            isDirtyColumn.OptionsFilter.FilterPopupMode = FilterPopupMode.DateSmart;
            isDirtyColumn.OptionsFilter.AllowFilter = false;

            //
            // lastExecutionColumn
            // 
            lastExecutionColumn.Caption = Resources.LastExecution;
            lastExecutionColumn.FieldName = LastExecutionColumnName;
            lastExecutionColumn.OptionsFilter.FilterPopupMode = FilterPopupMode.DateSmart;
            lastExecutionColumn.OptionsFilter.AllowFilter = false;
            // Unbound DateTime column, filled from the business node's LastExecution in
            // OnGetCellValue.
            lastExecutionColumn.UnboundType = UnboundColumnType.DateTime;
            if (m_UsedColumns != null && m_UsedColumns.Contains(LastExecutionColumnName))
            {
                lastExecutionColumn.VisibleIndex = Array.IndexOf(m_UsedColumns, LastExecutionColumnName);
                lastExecutionColumn.Visible = true;
            }
            else
            {
                // place immediately after isDirtyColumn
                lastExecutionColumn.VisibleIndex = 6; 
                lastExecutionColumn.Visible = false;
            }
            lastExecutionColumn.Width = 100;
            lastExecutionColumn.MinWidth = 100;
            lastExecutionColumn.OptionsColumn.AllowEdit = false;
            lastExecutionColumn.OptionsColumn.AllowSort = false;
            lastExecutionColumn.OptionsColumn.AllowMove = true;
            lastExecutionColumn.OptionsColumn.AllowMoveToCustomizationForm = true;
            lastExecutionColumn.OptionsFilter.AutoFilterCondition = DevExpress.XtraTreeList.Columns.AutoFilterCondition.Contains;

            //
            // taskTypeColumn
            // 
            m_TaskTypeColumn.Caption = Resources.TaskType;
            m_TaskTypeColumn.FieldName = TaskTypeName;
            // Unlike the other optional columns, the task type column ignores m_UsedColumns and
            // always starts hidden at index 5; it is kept in a field so the filter popup handler
            // can recognise it by reference.
            m_TaskTypeColumn.VisibleIndex = 5;
            m_TaskTypeColumn.Width = 80;
            m_TaskTypeColumn.MinWidth = 40;
            m_TaskTypeColumn.SortOrder = SortOrder.None;
            m_TaskTypeColumn.OptionsColumn.AllowSort = false;
            m_TaskTypeColumn.Visible = false;
            m_TaskTypeColumn.OptionsFilter.FilterPopupMode = FilterPopupMode.DateSmart;
            m_TaskTypeColumn.OptionsFilter.AllowFilter = false;
            m_TaskTypeColumn.OptionsColumn.AllowEdit = false;

            // The counter column must be in Columns before the next line looks it up by field
            // name.
            this.Columns.AddRange(new TreeListColumn[] { treeColumn, counterColumn, lastExecutionColumn });
            // Near alignment of the Counter Column
            Columns[CounterColumnName].AppearanceCell.TextOptions.HAlignment = HorzAlignment.Near;

            // The Id column exists only in developer info mode, so GetUsedColumns can report "Id"
            // only while that mode is on.
            if (Novapoint.ShowDeveloperInfo)
            {
                //
                // idColumn (only visible in developer mode)
                // 
                idColumn = new TreeListColumn();
                idColumn.Caption = Resources.Id;
                idColumn.FieldName = IdColumnName;
                idColumn.Width = 100;
                idColumn.MinWidth = 50;
                if (m_UsedColumns != null && m_UsedColumns.Contains(IdColumnName))
                {
                    idColumn.VisibleIndex = Array.IndexOf(m_UsedColumns, IdColumnName);
                    idColumn.Visible = true;
                }
                else
                {
                    // place immediately after stateColumn if not visible
                    idColumn.VisibleIndex = 4; 
                    idColumn.Visible = false;
                }
                idColumn.OptionsColumn.AllowEdit = false;
                idColumn.OptionsColumn.AllowSort = false;
                idColumn.OptionsColumn.AllowMoveToCustomizationForm = true;
                idColumn.OptionsColumn.AllowMove = true;
                idColumn.OptionsFilter.AutoFilterCondition = DevExpress.XtraTreeList.Columns.AutoFilterCondition.Equals;
                idColumn.OptionsFilter.FilterPopupMode = FilterPopupMode.DateSmart;
                idColumn.OptionsFilter.AllowFilter = false;
                this.Columns.Add(idColumn);
            }
            EndUpdate();
        }

        /// <summary>
        /// Field names that tie together column setup, OnGetCellValue and the arrays passed through
        /// GetUsedColumns and SetUsedColumns; an array fed back to SetUsedColumns must use these
        /// exact strings.
        /// </summary>
        private const string TreeColumnName = "Binder";
        private const string CounterColumnName = "Counter";
        private const string StateColumnName = "State";
        private const string IsDirtyColumnName = "IsDirty";
        private const string LastExecutionColumnName = "LastExecution";
        private const string IdColumnName = "Id";
        private const string TaskTypeName = "TaskType";

        /// <summary>
        /// Field names of the columns to show, in display order; null means every optional column
        /// gets its hidden default placement.
        /// </summary>
        private string[] m_UsedColumns;

        /// <summary>
        /// Returns the field names of visible columns ordered by VisibleIndex, the same shape
        /// SetUsedColumns expects. With the tree column at 0, the counter at 1 and the
        /// last-execution column hidden, the result is Binder, Counter.
        /// </summary>
        public string[] GetUsedColumns()
        {
            List<string> usedColumns = new List<string>();
            foreach (TreeListColumn column in Columns.OrderBy(col => col.VisibleIndex))
            {
                if (column.Visible) usedColumns.Add(column.FieldName);
            }
            return usedColumns.ToArray();
        }

        /// <summary>
        /// Stores the layout first because InitializeColumns reads m_UsedColumns; this is where the
        /// columns get created.
        /// </summary>
        public void SetUsedColumns(string[] treeListColumns)
        {
            m_UsedColumns = treeListColumns;
            InitializeColumns();
        }

        /// <summary>
        /// SelectedRow and FocusedCell copy the focused row appearance through Assign, so the
        /// focused row colours must be set before those two lines. HideSelectionRow keeps the
        /// selection colour when the control loses focus.
        /// </summary>
        private void SetGridColors(Color gridBackgroundColor, Color rowBackgroundColor, Color selectedRowBackgroundColor, Color rowForeColor)
        {
            base.Appearance.Empty.BackColor = gridBackgroundColor;
            base.Appearance.Row.BackColor = rowBackgroundColor;
            base.Appearance.FocusedRow.BackColor = selectedRowBackgroundColor;
            base.Appearance.FocusedRow.ForeColor = rowForeColor;
            base.Appearance.SelectedRow.Assign(base.Appearance.FocusedRow);
            base.Appearance.FocusedCell.Assign(base.Appearance.FocusedRow);
            base.Appearance.HideSelectionRow.BackColor = selectedRowBackgroundColor;
        }


        #endregion

        /// <summary>
        /// LoadTree binder into ExplorerViewTree
        /// </summary>
        /// <param name="binder">Binder to load</param>
        public void LoadTree(Binder binder)
        {
            // Data manager handlers are removed before the old nodes are cleared, so data changes
            // are not applied to a half-cleared tree; OnGetChildNodes registers them again once
            // the new root is loaded.
            UnregisterDataManagerEventHandlers();
            m_LoadedBinder = false;
            ToolTipCache.Clear();
            ClearNodes();
            // Maps an object hash code to every tree node showing it, since one object can appear
            // at several places in the tree; a fresh dictionary keeps no nodes from the previous
            // binder.
            this.NodeDictionary = new Dictionary<int, List<TreeListNode>>();
            // A null binder leaves the tree empty, and the focus call below then receives whatever
            // TopVisibleNode is for an empty tree.
            if (binder != null)
            {
                // The root list always holds exactly one BinderNode; GetFeaturesNode and the other
                // lookups below rely on Count being 1.
                BinderNode bn = new BinderNode(binder, this);
                m_Binder = new BindingList<BinderNode>() {bn};
                // Assigning datasource starts loading nodes
                DataSource = new object();
                // Forcing initialization of all nodes
                ForceInitialize();
                AutoExpand();
            }
            SetFocusedNode(TopVisibleNode);
        }

        /// <summary>
        /// Only repaints, which makes CustomDrawNodeCell re-evaluate the bold active-model and grey
        /// inactive-model styling for the newly active model.
        /// </summary>
        public void Binder_ActiveModelChanged(object sender, ModelSetEventArgs e)
        {
            this.Refresh();
        }


        /// <summary>
        /// Event handler for getting cell values in node.
        /// Only called for visible nodes
        /// </summary>
        private void OnGetCellValue(object sender, VirtualTreeGetCellValueInfo e)
        {
            // Cells of disposed or no-longer-alive business nodes get no data, so they render
            // empty instead of reading from a dead object.
            ExplorerViewNodeBase businessNode = e.Node as ExplorerViewNodeBase;
            if (businessNode == null || businessNode.IsDisposed() || !businessNode.IsAlive()) return;            
            
            // Picks the business node property by the column's field name; a column with any other
            // field name gets no value.
            if (e.Column.FieldName == TreeColumnName) // Binder
            {
                e.CellData = businessNode.DisplayText;
            }
            else if (e.Column.FieldName == TaskTypeName)
            { 
                // old style taskType
                e.CellData = businessNode.TaskTypeName;
            }
            else if (e.Column.FieldName == StateColumnName) // State
            {
                e.CellData = businessNode.State;
            }
            else if (e.Column.FieldName == IsDirtyColumnName) // IsDirty
            {
                e.CellData = businessNode.IsDirty;
            }
            else if (e.Column.FieldName == CounterColumnName) // Instance count
            {
                // Only calculates counters when the CounterColumn is visible. 
                if (e.Column.Visible)
                    e.CellData = businessNode.Counter;
            }
            else if (e.Column.FieldName == IdColumnName) // Id
            {
                e.CellData = businessNode.Id;
            }
            else if (e.Column.FieldName == LastExecutionColumnName) // LastExecution
            {
                e.CellData = businessNode.LastExecution;
            }
        }
        /// <summary>
        /// False until the root list has been handed to the tree; LoadTree and ClearTree reset it
        /// so the next child request returns the binder again.
        /// </summary>
        private bool m_LoadedBinder = false;
        /// <summary>
        /// Single-item list holding the root BinderNode, returned as the top-level children of the
        /// virtual tree.
        /// </summary>
        private BindingList<BinderNode> m_Binder;
        /// <summary>
        /// Event handler for getting child nodes
        /// </summary>
        private void OnGetChildNodes(object sender, VirtualTreeGetChildNodesInfo e)
        {
            // The first child request after a load or clear is for the root, so it gets the binder
            // list. Data manager handlers are registered only here, so data events that arrive
            // before a tree exists are ignored.
            if (!m_LoadedBinder)
            {
                // Sets the child nodes as the binder
                e.Children = m_Binder;
                m_LoadedBinder = true;
                RegisterDataManagerEventHandlers();
            }
            else
            {
                // Disposed or no-longer-alive business nodes supply no children, so they appear as
                // leaves.
                ExplorerViewNodeBase node = e.Node as ExplorerViewNodeBase;
                if (node != null)
                {
                    if (!node.IsDisposed() && node.IsAlive())
                    {
                        e.Children = node.GetChildren();
                    }
                }
            }
        }

        /// <summary>
        /// An underlying ExplorerViewNodeBase node has been changed. Resolve first what tree list node that corresponds to the business node and make it refresh
        /// </summary>
        /// <param name="changed"></param>
        private void BusinessNodeChanged(ExplorerViewNodeBase changed, bool refreshParentsAlso = false)
        {
            // Called through the static ExplorerViewNodeBase.Changed event, so every explorer tree
            // hears about every changed node and refreshes only the tree nodes it shows for it.
            // Passing refreshParentsAlso also refreshes each ancestor, which keeps values derived
            // from children up to date.
            List<TreeListNode> changedNodes = FindNodeForBusinessNode(changed);
            if (changedNodes != null)
            {
                foreach (TreeListNode node in changedNodes)
                {
                    if (refreshParentsAlso)
                        RefreshThisAndParents(node);
                    else
                        RefreshNode(node);
                }
            }
        }

        #region Grid events


        /// <summary>
        /// Hooks the extra key handling onto text editors, then either lets the editor stay open
        /// for a rename or closes it again straight away.
        /// </summary>
        private void VirtualExplorerTreeList_ShownEditor(object sender, EventArgs e)
        {
            TreeList treeList = (TreeList)sender;
            BaseEdit textEditor = treeList.ActiveEditor;
            if (textEditor.GetType() == typeof(TextEdit))
                ((TextEdit)textEditor).KeyDown += Edit_KeyDown;

            // The business node is resolved before the checks so the CanRename test uses the node
            // that actually has focus.
            int id = base.FocusedNode.Id;
            ExplorerViewNodeBase businessNode = GetBusinessNode(id);
            
            // Renaming is allowed only on a repeated click on the same node, which is what
            // FocusedNode equal to LastFocusedNode means, and only in the tree column. The
            // mouse-up hit must be absent or on a column edge, and the node must be renamable.
            // NewSummaryTask sets LastFocusedNode itself so a newly created folder passes this
            // test.
            if (FocusedNode == LastFocusedNode && FocusedColumn.FieldName == TreeColumnName
                && (MouseUpHitInfo == null || MouseUpHitInfo.HitInfoType == HitInfoType.ColumnEdge) && businessNode != null && businessNode.CanRename())
            {
                //this method checks that the item can be renamed and that nothing unexpected occurred before starting the editor
                // when we start a editor we don't want it to be show with the default greyish colour.
                base.ActiveEditor.BackColor = Color.White;
            }
            else if (id > 0)
            {
                //Cancel
                this.CloseEditor();
                // The cancel branch only runs for nodes whose Id is greater than zero.
                EndCurrentEdit();
            }
        }
        #region Model explorer makes new summary task
        
        /// <summary>
        /// Adjusts cursor and selection keys while the editor text is selected, as it is when the
        /// editor opens for a rename; with no selection the default key handling is left alone.
        /// </summary>
        private void Edit_KeyDown(object sender, KeyEventArgs e)
        {
            TextEdit edit = sender as TextEdit;
            // Nothing to do if the editor is null or if no text is selected.
            if (edit == null || edit.SelectionLength == 0)
                return;
            // If Ctrl-Shift-Left, removes the last ward from the selection
            if (ModifierKeys.HasFlag(Keys.Control) && ModifierKeys.HasFlag(Keys.Shift) && e.KeyCode == Keys.Left)
            {
                // With all of "Task folder 2" selected, the last space is at index 11, so
                // SelectionLength becomes 12 and only the trailing "2" is left unselected. Text
                // with no space gives index -1 and an empty selection.
                if (edit.SelectionLength == edit.Text.Length)
                {
                    int spaceIndex = edit.Text.LastIndexOf(" ", StringComparison.Ordinal);
                    if (spaceIndex < edit.Text.Length + 1)
                        edit.SelectionLength = spaceIndex + 1;
                    e.Handled = true;
                    return;
                }
            }
            // Don't mess with selection if something else is pressed
            if (ModifierKeys.HasFlag(Keys.Control) || ModifierKeys.HasFlag(Keys.Shift))
                return;
            // If Left, removes selection and puts cursor before the last character
            if (e.KeyCode == Keys.Left)
            {
                // For the text "Road", SelectionStart becomes 3, putting the cursor between "a"
                // and "d".
                edit.SelectionStart = edit.Text.Length -1 ;
                edit.SelectionLength = 0;
                e.Handled = true;
            }
            // If Right, removes selection and puts cursor after the last character
            else if (e.KeyCode == Keys.Right)
            {
                // For "Road", SelectionStart becomes 4, the end of the text.
                edit.SelectionStart = edit.Text.Length;
                edit.SelectionLength = 0;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Action that creates a task folder below the selected folder with a unique default name
        /// and opens the in-place editor on it so the user can type the real name straight away.
        /// </summary>
        [ActionMethod("Summary Task", AllowedToRunMethodName = "CanMakeNewSummaryTask")]
        public void NewSummaryTask(object target)
        {
            // The allowed check is repeated here because the action can be invoked directly and
            // the selection may have changed since the menu was built.
            if (CanMakeNewSummaryTask(target))
            {
                // Any open editor is closed and focus is cleared before the new folder is created,
                // so a pending rename is not left on the old node.
                CloseEditor();
                EndCurrentEdit();
                FocusedNode = null;
                ExplorerViewNodeBase explorerViewNodeBase = base.SelectedNode;
                if (explorerViewNodeBase != null)
                {
                    // Each child whose name contains the current candidate raises the counter. If
                    // the default name were "Folder" and the children were "Folder" and "Folder 2"
                    // in that order, the first gives "Folder 2" and the second gives "Folder 3".
                    string defaultName = Resources.TaskFolderDefaultName;
                    string newName = defaultName;
                    int counter = 1;
                    BindingList<ExplorerViewNodeBase> childList = explorerViewNodeBase.GetChildren();
                    foreach (ExplorerViewNodeBase item in childList)
                    {
                        if (item.DisplayText.Contains(newName))
                        {
                            counter++;
                            newName = string.Format("{0} {1}", defaultName, counter);
                        }
                    }
                    // Only a business node tagged with an ITaskFolder can receive a new folder;
                    // for any other tag nothing is created.
                    ITaskFolder tf = explorerViewNodeBase.Tag as ITaskFolder;
                    if (tf != null)
                    {
                        ITaskFolder newTf = tf.CreateTaskFolder(newName);
                        List<TreeListNode> nodes = FindNodeForBusinessNode(explorerViewNodeBase);
                        // Expanding the parent without its descendants loads its children so the
                        // new folder gets a tree node and is registered by hash code; Update then
                        // lets the control process the change before the lookup.
                        nodes[0].Expand(false);
                        Update();
                        // The new folder is found by its hash code through the node dictionary
                        // filled in OnAfterAddingNode; if no node is found, no editor is opened.
                        List<TreeListNode> ns = FindNodesForHashCode(newTf.GetHashCode());
                        if (ns != null)
                        {
                            ExplorerViewNodeBase expl = GetBusinessNode(ns[0].Id);
                            FocusedNode = ns[0];
                            // Focusing the new node and marking it as the last focused node makes
                            // ShownEditor accept this as a rename, so the editor stays open for
                            // the new name.
                            LastFocusedNode = FocusedNode;
                            SelectedNode = expl;
                            OptionsBehavior.Editable = true;
                            ShowEditor();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Allowed only for a task folder that belongs to the active model, is not restricted, and
        /// only while no comprehensive tool is active.
        /// </summary>
        public bool CanMakeNewSummaryTask(object target)
        {
            ITaskFolder tf = GetTaskFolderFromTarget(target);
            return tf != null && tf.Model == ApplicationBase.DataManager.ActiveModel && !tf.IsRestricted && ApplicationBase.Instance.ToolManager.ActiveComprehensiveTool == null;
        }

        /// <summary>
        /// With no explicit target, falls back to the current selection, but only when exactly one
        /// item is selected; otherwise the target itself must be an ITaskFolder, or null is
        /// returned.
        /// </summary>
        private static ITaskFolder GetTaskFolderFromTarget(object target)
        {
            ITaskFolder taskFolder;
            if (target == null && SelectManager.Instance.CurrentSelection.Count == 1)
            {
                taskFolder = SelectManager.Instance.CurrentSelection.FirstObjectItem as ITaskFolder;
            }
            else
            {
                taskFolder = target as ITaskFolder;
            }
            return taskFolder;
        }

        #endregion
        #endregion

        #region Event registration
        /// <summary>
        /// Guards the data manager subscription so register and unregister can each be called
        /// repeatedly without adding handlers twice or removing them twice.
        /// </summary>
        private bool m_HasRegisteredDataManagerEventHandlers;

        /// <summary>
        /// Wires the virtual-mode data events, image and drawing callbacks, filter handlers and the
        /// static node events; the data manager events are left to
        /// RegisterDataManagerEventHandlers, which runs once the root is loaded.
        /// </summary>
        private void InitializeEvents()
        {
            ShowFilterPopupCheckedListBox += VirtualExplorerTreeList_ShowFilterPopupCheckedListBox;
            // event for when node changes
            ExplorerViewNodeBase.Changed += BusinessNodeChanged;
            ExplorerViewNodeBase.ImageAdded += TreeListNodeBase_ImageAdded;
            BeforeExpand += TreeListBase_BeforeExpand;
            AfterExpand += VirtualExplorerTreeList_AfterExpand;
            VirtualTreeGetChildNodes += OnGetChildNodes;
            VirtualTreeGetCellValue += OnGetCellValue;
            RowClick += VirtualExplorerTreeList_RowClick;
            GetStateImage += VirtualExplorerTreeList_GetImage;
            GetSelectImage += VirtualExplorerTreeList_GetStatusImage;
            CustomDrawNodeCell += VirtualExplorerTreeList_CustomDrawNodeCell;
            ApplicationBase.Instance.ToolManager.ActiveToolChanged += ToolManager_ActiveToolChanged;
            FilterPopupExcelData += VirtualExplorerTreeList_FilterPopupExcelData;
            CustomRowFilter += TreeListBase_CustomRowFilter;
        }

        /// <summary>
        /// Subscribes to the model add, remove, update and batch notifications; a second call
        /// returns early while the flag is set.
        /// </summary>
        internal void RegisterDataManagerEventHandlers()
        {
            if (m_HasRegisteredDataManagerEventHandlers)
                return;
            ApplicationBase.DataManager.ObjectsAdded += DataManager_ObjectsAdded;
            ApplicationBase.DataManager.ObjectsRemoved += DataManager_ObjectsRemoved;
            ApplicationBase.DataManager.ObjectsUpdated += DataManager_ObjectsUpdated;
            ApplicationBase.DataManager.BatchUpdatesPerformed += DataManager_BatchUpdatesPerformed;
            m_HasRegisteredDataManagerEventHandlers = true;
        }

        /// <summary>
        /// Removes the same four handlers and clears the flag; it returns early when nothing is
        /// registered.
        /// </summary>
        internal void UnregisterDataManagerEventHandlers()
        {
            if (!m_HasRegisteredDataManagerEventHandlers)
                return;
            ApplicationBase.DataManager.ObjectsAdded -= DataManager_ObjectsAdded;
            ApplicationBase.DataManager.ObjectsRemoved -= DataManager_ObjectsRemoved;
            ApplicationBase.DataManager.ObjectsUpdated -= DataManager_ObjectsUpdated;
            ApplicationBase.DataManager.BatchUpdatesPerformed -= DataManager_BatchUpdatesPerformed;
            m_HasRegisteredDataManagerEventHandlers = false;
        }
        /// <summary>
        ///  Called to remove any node entry in dictionary.
        /// </summary>
        public override void OnNodeRemoved(ExplorerViewNodeBase removed)
        {
            // The dictionary is keyed by the business node's HashCode, as in OnAfterAddingNode,
            // and removing the key drops every tree node registered under that hash, not only the
            // removed one.
            this.NodeDictionary.Remove(removed.HashCode);
            this.ToolTipCache.Clear();
        }
        #endregion

        /// <summary>
        /// Raised when a business node registers a new image, so the shared collections gain the
        /// key before GetImage looks it up.
        /// </summary>
        private void TreeListNodeBase_ImageAdded()
        {
            RefreshImages();
        }

        #region ToolManager event handlers

        /// <summary>
        /// The task currently opened by an editor tool, or null; its tree node is drawn in italics
        /// through QuadriTaskDefinitionNode.IsEditing.
        /// </summary>
        private QuadriTaskDefinition m_EditingTask;

        /// <summary>
        /// Takes the active tool and, when there is none, the active comprehensive tool; only a
        /// task performer whose verb is Editor sets the editing task, and every other case clears
        /// it.
        /// </summary>
        private void ToolManager_ActiveToolChanged(object sender, EventArgs e)
        {
            ToolManager toolManager = sender as ToolManager;

            //If no active tool, use the active comprehensive tool (may be null though)
            ITaskPerformer taskPerformer = toolManager?.ActiveTool as ITaskPerformer ?? toolManager?.ActiveComprehensiveTool as ITaskPerformer;
            
            // With no task performer the null-conditional yields null, which never equals Editor,
            // so EditingTask is cleared.
            if (taskPerformer?.Verb == TaskPerformerVerb.Editor)
                EditingTask = taskPerformer.TaskBeingPerformed;
            else
                EditingTask = null;
        }

        /// <summary>
        /// Setting a new value moves the editing mark from the old task's node to the new one;
        /// assigning the same task again does nothing.
        /// </summary>
        internal QuadriTaskDefinition EditingTask
        {
            get
            {
                return m_EditingTask;
            }
            set
            {
                if (m_EditingTask != value)
                {
                    // Remove editing-marking on existing task node
                    SetEditingState(false);

                    // Set new editing task and set editing-marking on that item
                    m_EditingTask = value;
                    // SetEditingState always works on the m_EditingTask field, so it must clear
                    // the old task before the field changes and mark the new one after; in the
                    // other order the old node would keep its mark.
                    SetEditingState(true);
                }
            }
        }

        /// <summary>
        /// Sets the editing flag on the tree node of the current editing task; with no task, or no
        /// node shown for it, nothing changes.
        /// </summary>
        private void SetEditingState(bool newState)
        {
            // Lookup tree nodes representing current EditingTask
            if (m_EditingTask != null)
            {
                // Only the first node found is changed, because one task definition is shown by
                // one original node.
                List<TreeListNode> nodes = FindNodesForQuadriObject(m_EditingTask);
                if (nodes != null && nodes.Count > 0)
                {
                    // Find the original node and change it's image, there can only be one
                    ExplorerViewNodeBase businessNode = GetBusinessNode(nodes[0].Id);
                    if (businessNode != null)
                    {
                        QuadriTaskDefinitionNode taskNode = businessNode as QuadriTaskDefinitionNode;
                        if (taskNode != null)
                        {
                            taskNode.IsEditing = newState;
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Adds one filter entry per registered task performer to the Excel-style popup of the task
        /// type column, as an equality test on the tag.
        /// </summary>
        private void VirtualExplorerTreeList_FilterPopupExcelData(object sender, DevExpress.XtraTreeList.FilterPopupExcelDataEventArgs e)
        {
            // The FilterPopupExcelData doesn't automatically fill the autofilter for TaskType Columns, so the filters are added manually.
            if (e.Column == m_TaskTypeColumn)
            {
                string columnFieldName = e.Column.FieldName;
                foreach (TaskTagTaskPerformerList item in Novapoint.TaskPerformerRegistry.Entries)
                {
                    // For a performer tag T the expression is [TaskType] = 'T', shown under the
                    // performer's name.
                    string expr = "[" + columnFieldName + "] = '" + item.Definition.Tag + "'";
                    e.AddFilter(item.Definition.Name, expr, false);
                }

            }
        }

        /// <summary>
        /// Handler for ShowFilterPopupCheckedListBox; intentionally does nothing.
        /// </summary>
        private void VirtualExplorerTreeList_ShowFilterPopupCheckedListBox(object sender, DevExpress.XtraTreeList.FilterPopupCheckedListBoxEventArgs e)
        {
        }
        /// <summary>
        /// Draws a one-pixel line along the top edge of the repainted area in the skin's filter row
        /// border colour, but only when the top-left corner of that area hits nothing or the column
        /// panel.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);

            DevExpress.XtraTreeList.HitInfoType hitInfoType = this.CalcHitInfo(e.ClipRectangle.Location).HitInfoType;
            if (hitInfoType == DevExpress.XtraTreeList.HitInfoType.None || hitInfoType == DevExpress.XtraTreeList.HitInfoType.ColumnPanel)
            {
                SkinElement skinElement = CommonSkins.GetSkin(UserLookAndFeel.Default)[CommonSkins.SkinFilterRowCard];
                Color borderColor = skinElement.Border.All;
                using (Pen pen = new Pen(borderColor))
                    e.Graphics.DrawLine(pen, new Point(e.ClipRectangle.Left, e.ClipRectangle.Top), new Point(e.ClipRectangle.Right, e.ClipRectangle.Top));
            }
        }

        /// <summary>
        /// Shows a wait cursor while all nodes are expanded; the using block restores the cursor
        /// even if expansion throws.
        /// </summary>
        public override void ExpandAll()
        {
            using (new Cyvovo.Core.UI.Utils.WaitCursor())
            {
                base.ExpandAll();
            }
        }

        private void VirtualExplorerTreeList_CustomDrawNodeCell(object sender, DevExpress.XtraTreeList.CustomDrawNodeCellEventArgs e)
        {
            if (e.Node == null)
                return;

            // Cells of rows without a business node keep their default appearance.
            ExplorerViewNodeBase nodeToRender = GetBusinessNode(e.Node.Id);

            if (nodeToRender == null)
                return;

            // Set Quadri Model Node Font to bold if it is the active Model
            if ((nodeToRender is QuadriModelNode qmNode) && qmNode.IsActive)
            {
                // Bold marks the active model; the else-if means a node gets bold or italic, never
                // both.
                e.Appearance.FontStyleDelta = FontStyle.Bold;
            }

            // Set Task Definition Node Font italic if it has been checked out to be edited using a Task Performer
            else if ((nodeToRender is QuadriTaskDefinitionNode tDNode) && tDNode.IsEditing)
            {
                e.Appearance.FontStyleDelta = FontStyle.Italic;
            }

            // Set the Font color to Gray if the Node is Not Part Of Active Model, unless it is the binder or a model
            if (nodeToRender.IsAlive() && !nodeToRender.IsPartOfActiveModel && !(nodeToRender is BinderNode) && !(nodeToRender.Tag is IModel))
            {
                // Grey text marks live nodes outside the active model; the binder node and nodes
                // tagged with a model are excluded, so model names stay readable.
                e.Appearance.ForeColor = Color.Gray;
            }
        }


        /// <summary>
        /// Removes the subscriptions to static node events, virtual-tree data and image events, row
        /// clicks and the tool manager, and finally the data manager handlers.
        /// </summary>
        private void UnsubscribeEvents()
        {
            ExplorerViewNodeBase.Changed -= BusinessNodeChanged;
            ExplorerViewNodeBase.ImageAdded -= TreeListNodeBase_ImageAdded;
            BeforeExpand -= TreeListBase_BeforeExpand;
            VirtualTreeGetChildNodes -= OnGetChildNodes;
            VirtualTreeGetCellValue -= OnGetCellValue;
            RowClick -= VirtualExplorerTreeList_RowClick;
            GetStateImage -=VirtualExplorerTreeList_GetImage;
            GetSelectImage -= VirtualExplorerTreeList_GetStatusImage;
            ApplicationBase.Instance.ToolManager.ActiveToolChanged -= ToolManager_ActiveToolChanged;
            
            UnregisterDataManagerEventHandlers();
        }

        #region DataManager Event handlers

        /// <summary>
        /// For each model in the batch, every tree node showing the model is marked as having dirty
        /// children, told to refresh its children and then redrawn; the tooltip cache is cleared
        /// once after all models.
        /// </summary>
        private void DataManager_BatchUpdatesPerformed(object sender, ModelListEventArgs e)
        {
            foreach (IModel model in e.ObjectModelList)
            {
                List<TreeListNode> nodes = FindNodesForModel(model);
                if (nodes != null)
                {
                    foreach (TreeListNode node in nodes)
                    {
                        ExplorerViewNodeBase nb = node.TreeList.GetRow(node.Id) as ExplorerViewNodeBase;
                        if (nb != null)
                        {
                            // The dirty flag is set before RefreshChildren so the refresh reloads
                            // the children instead of keeping the loaded list.
                            nb.HasDirtyChildren = true;
                            nb.RefreshChildren();
                        }
                        RefreshNode(node);
                    }
                }
            }
            ToolTipCache.Clear();
        }


        /// <summary>
        /// Refreshes the tree nodes of updated objects that are currently visible. A feature that
        /// died through the update is replaced by its live counterpart at its correct place.
        /// Redraws are collected and done after the loop.
        /// </summary>
        private void DataManager_ObjectsUpdated(object sender, ObjectModelEventArgs e)
        {
            List<TreeListNode> nodesToBeRefreshed = new List<TreeListNode>();

            foreach (IObjectBase entry in e.ObjectCollection)
            {
                // Feature items are looked up by hash code and other objects through
                // FindNodesForQuadriObject; objects not shown in this tree are skipped.
                IObjectItem item = (IObjectItem)entry;
                List<TreeListNode> nodes = null;
                if (item is QuadriFeatureItem)
                    nodes = FindNodesForHashCode(item.GetHashCode());
                else
                    nodes = FindNodesForQuadriObject(item);

                if (nodes == null || nodes.Count == 0)
                {
                    continue;
                }
                foreach (TreeListNode node in nodes)
                {
                    // A node under a collapsed parent, or a node without a parent, is not visible
                    // and is skipped; it will be rebuilt when its parent expands.
                    if (node.ParentNode == null || !node.ParentNode.Expanded)
                    {
                        continue;   // The feature is not shown in the tree-view and therefore we can skip this
                    }
                    ExplorerViewNodeBase nb = this.GetBusinessNode(node.Id);
                    if (nb != null)
                    {
                        nb.RefreshNodeData();

                        // If a feature told us that a link has changed, the class of the feature might changed
                        QuadriFeatureItem qfi = (nb.Tag as QuadriFeatureItem);
                        // A feature that is no longer alive may have changed class because a link
                        // changed, so the live item with the same FeatureId is looked up in the
                        // project.
                        if (qfi != null && !qfi.IsAlive)
                        {
                            // Try to find the live feature item with the same id
                            QuadriModel qm = qfi.Model;
                            int id = qfi.FeatureId;
                            QuadriFeatureItem fi = qm.Project.GetFeatureItemFromId(id);

                            if (fi != null && fi.IsAlive)
                            {
                                // Removes the dead node and places the feature in the correct tree(view) path
                                TreeListNode oldParent = node.ParentNode;
                                // The dead node is removed from its parent's business node and the
                                // live feature is added again through AddFeatureIfNeeded, which
                                // places it under its feature type. The old parent is queued for a
                                // redraw.
                                if (oldParent.Expanded)
                                {
                                    nodesToBeRefreshed.Add(oldParent);
                                    ExplorerViewNodeBase expNode = this.GetBusinessNode(oldParent.Id);
                                    expNode.RemoveChild(nb);

                                    List<ExplorerViewNodeBase> nodesToRefresh = new List<ExplorerViewNodeBase>();
                                    AddFeatureIfNeeded(fi, nodesToRefresh);
                                }
                            }
                        }
                        // Every visible updated node is queued, including one just removed from
                        // its parent; nodes can appear more than once, and each entry is redrawn.
                        nodesToBeRefreshed.Add(node);
                    }
                }
            }
            foreach (TreeListNode node in nodesToBeRefreshed)
            {
                // Redraws happen only after all entries have been processed, so the tree is not
                // redrawn while business nodes are still being changed.
                RefreshNode(node);
            }
            ToolTipCache.Clear();
        }

        /// <summary>
        /// Registers each new tree node under its business node's hash code when the node has a
        /// Tag, which is what the hash-code lookups in this class rely on.
        /// </summary>
        protected override void OnAfterAddingNode(TreeListNode node)
        {
            base.OnAfterAddingNode(node);
            ExplorerViewNodeBase item = GetBusinessNode(node.Id);
            if(item.Tag != null)
                RegisterNodeInDictionary(item.HashCode, node);
            // Auto-expansion is posted with BeginInvoke, so it runs from the message loop after
            // the current node has finished being added instead of expanding in the middle of the
            // add.
            if (item.AutoExpand)
                BeginInvoke((MethodInvoker)delegate { node.Expand(false); });
        }

        /// <summary>
        /// Removes deleted features and net elements from loaded branches, marks collapsed branches
        /// dirty and refreshes counters up to the root; events holding only temporary objects are
        /// ignored.
        /// </summary>
        private void DataManager_ObjectsRemoved(object sender, ObjectModelEventArgs e)
        {
            if (IsAllTemporaryObject(e))
                return;
            // BeginUnboundLoad and EndUnboundLoad bracket all child removals so the tree handles
            // them as one update.
            BeginUnboundLoad();
            List<TreeListNode> nodesToRefresh = new List<TreeListNode>();

            foreach (IObjectBase entry in e.ObjectCollection)
            {
                // Only feature and net element items are handled; any other removed object is
                // ignored.
                if (entry is QuadriFeatureItem || entry is QuadriNetElementItem)
                {
                    List<TreeListNode> nodes = FindNodesForQuadriObject(entry);
                    if (nodes != null && nodes.Count > 0)
                    {
                        foreach (TreeListNode node in nodes)
                        {
                            TreeListNode parentNode = node.ParentNode;
                            ExplorerViewNodeBase parentBusinessNode = GetBusinessNode(node.ParentNode.Id);
                            ExplorerViewNodeBase businessNode = GetBusinessNode(node.Id);
                            // An expanded parent loses the child at once; a collapsed parent is
                            // only marked dirty so its children reload on the next expand.
                            if (parentNode.Expanded)
                            {
                                parentBusinessNode.RemoveChild(businessNode);
                            }
                            else
                            {
                                parentBusinessNode.HasDirtyChildren = true;
                            }
                            // Each parent is collected once even when several of its children are
                            // removed.
                            if (!nodesToRefresh.Contains(parentNode))
                                nodesToRefresh.Add(parentNode);
                        }
                    }
                    else
                    {
                        // The node was not explorer... we need to refresh feature summaries
                        QuadriFeatureItem fi = entry as QuadriFeatureItem;
                        if (fi != null)
                        {
                            // The feature summary nodes show instance counts, so every count under
                            // the FeaturesNode is invalidated and each summary node's tree nodes
                            // are queued for redraw; with children not yet loaded there is nothing
                            // to update.
                            FeaturesNode fn = GetFeaturesNode(fi.Model);
                            if (fn != null)
                            {
                                if (fn.ChildrenLoaded())
                                {
                                    fn.InvalidateInstanceCountAllChildren();
                                    foreach (ExplorerViewNodeBase node in fn.GetChildren())
                                    {
                                        List<TreeListNode> treeNodes = FindNodeForBusinessNode(node);
                                        if (treeNodes != null)
                                        {
                                            foreach (TreeListNode entryTreeNode in treeNodes)
                                            {
                                                if (!nodesToRefresh.Contains(entryTreeNode))
                                                    nodesToRefresh.Add(entryTreeNode);
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        else
                        {
                            // The outer test guarantees that an entry that is not a feature item
                            // is a net element item, so the cast here yields a net element item.
                            NetElementsNode netElementNode = GetNetElementsNode((entry as QuadriNetElementItem).Model);
                            if (netElementNode != null)
                            {
                                if (netElementNode.ChildrenLoaded())
                                {
                                    netElementNode.HasDirtyChildren = true;
                                }
                            }
                        }
                    }
                }
            }
            // The unbound load ends before the refreshes, so RefreshThisAndParents works on the
            // settled tree.
            EndUnboundLoad();
            foreach (TreeListNode node in nodesToRefresh)
            {
                // Ancestors are refreshed too, so counts derived from children are redrawn up to
                // the root.
                RefreshThisAndParents(node);
            }
            ToolTipCache.Clear();
        }

        /// <summary>
        /// Places newly added features, net elements and sub-models into loaded branches, then
        /// refreshes feature summaries and the affected nodes; events holding only temporary
        /// objects are ignored.
        /// </summary>
        private void DataManager_ObjectsAdded(object sender, ObjectModelEventArgs e)
        {
            if (IsAllTemporaryObject(e))
                return;
            QuadriModel qm = null;
            BeginUnboundLoad();
            List<ExplorerViewNodeBase> nodesToRefresh = new List<ExplorerViewNodeBase>();
            foreach (IObjectBase entry in e.ObjectCollection)
            {
                QuadriFeatureItem fi = entry as QuadriFeatureItem;
                if (fi != null)
                {
                    // A feature is placed only when its project is a QuadriProject and either
                    // associations are not shown or it has no parents of type Child; a null parent
                    // list counts as 0.
                    if (fi.Project is QuadriProject &&(!ViewSettings.ShowAssociationsBetweenFeatures || (fi.GetAssociationParents(QuadriAffiliationType.Child)?.Count ?? 0) == 0))
                    {
                        AddFeatureIfNeeded(fi, nodesToRefresh);
                    }
                    // Only the model of the last feature seen is kept, so only that model's
                    // feature summaries are refreshed below.
                    qm = fi.Model;
                }
                else
                {
                    // Net elements are added only for a QuadriProject and add nothing to
                    // nodesToRefresh.
                    QuadriNetElementItem ni = entry as QuadriNetElementItem;
                    if (ni != null)
                    {
                        if (ni.Project is QuadriProject)
                            AddNetElementIfNeeded(ni);
                    }
                    else
                    {
                        // Sub-model notifications are handled by AddSubModelIfNeeded, which queues
                        // the updated sub-models node.
                        QuadriSubModelNotificationItem si = entry as QuadriSubModelNotificationItem;
                        if (si != null)
                        {
                            QuadriSubModel sm = si.SubModel;
                            AddSubModelIfNeeded(sm, nodesToRefresh);
                        }
                    }
                }
            }

            // Make sure SummaryItems are updated        
            if (qm != null)
            {
                // Added features change instance counts, so every count under the model's
                // FeaturesNode is invalidated and each summary node is queued.
                FeaturesNode fn = GetFeaturesNode(qm);
                if (fn != null)
                {
                    if (fn.ChildrenLoaded())
                    {
                        fn.InvalidateInstanceCountAllChildren();
                        foreach (ExplorerViewNodeBase node in fn.GetChildren())
                        {
                            if (!nodesToRefresh.Contains(node))
                                nodesToRefresh.Add(node);
                        }
                    }
                }
            }

            // After the unbound load ends, each queued business node is mapped back to its tree
            // nodes by hash code and redrawn; a node with no tree nodes is skipped.
            EndUnboundLoad();
            foreach (ExplorerViewNodeBase entry in nodesToRefresh)
            {
                List<TreeListNode> nodes = FindNodesForHashCode(entry.HashCode);
                if (nodes != null)
                {
                    foreach (TreeListNode node in nodes)
                    {
                        RefreshNode(node);
                    }
                }
            }
            ToolTipCache.Clear();

        }

        /// <summary>
        /// Walks binder, then the model node for the given model, then its children, and returns
        /// the first FeaturesNode found. It returns null whenever a level has not loaded its
        /// children, or the root list does not hold exactly one binder, since unloaded branches are
        /// built fresh when expanded.
        /// </summary>
        private FeaturesNode GetFeaturesNode(QuadriModel quadriModel)
        {
            if (m_Binder != null)
            {
                if (m_Binder.Count == 1 && m_Binder[0].ChildrenLoaded())
                {
                    foreach (ExplorerViewNodeBase binderChild in m_Binder[0].GetChildren())
                    {
                        QuadriModelNode qmNode = binderChild as QuadriModelNode;
                        if (qmNode != null && qmNode.Model == quadriModel && qmNode.ChildrenLoaded())
                        {
                            foreach (ExplorerViewNodeBase qmChild in qmNode.GetChildren())
                            {
                                FeaturesNode fn = qmChild as FeaturesNode;
                                if (fn != null)
                                    return fn;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same walk as GetFeaturesNode, returning the model's first NetElementsNode, or null if
        /// any level is not loaded.
        /// </summary>
        private NetElementsNode GetNetElementsNode(QuadriModel quadriModel)
        {
            if (m_Binder != null)
            {
                if (m_Binder.Count == 1 && m_Binder[0].ChildrenLoaded())
                {
                    foreach (ExplorerViewNodeBase binderChild in m_Binder[0].GetChildren())
                    {
                        QuadriModelNode qmNode = binderChild as QuadriModelNode;
                        if (qmNode != null && qmNode.Model == quadriModel && qmNode.ChildrenLoaded())
                        {
                            foreach (ExplorerViewNodeBase qmChild in qmNode.GetChildren())
                            {
                                NetElementsNode ne = qmChild as NetElementsNode;
                                if (ne != null)
                                    return ne;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Puts a new feature under its feature type node when the FeaturesNode is loaded. If the
        /// type node exists, the feature is added or the type node is marked dirty; otherwise a new
        /// feature type child is added. The type node is queued for refresh.
        /// </summary>
        private void AddFeatureIfNeeded(QuadriFeatureItem item, List<ExplorerViewNodeBase> nodesToRefresh)
        {
            FeaturesNode node = GetFeaturesNode(item.Model);
            if (node == null || !node.ChildrenLoaded())
                return;
            // An existing feature type node means the feature joins it; a missing one means the
            // feature's type is new to this model.
            QuadriFeatureTypeNode fn = node.GetChild(item.FeatureType);
            if (fn != null)
            {
                List<DevExpress.XtraTreeList.Nodes.TreeListNode> fnNodes = FindNodeForBusinessNode(fn);
                foreach (var entry in fnNodes)
                {
                    // The feature type node may be shown in several places, but only the
                    // occurrence directly under this FeaturesNode is updated.
                    if (GetBusinessNode(entry.ParentNode.Id) == node)
                    {
                        // An expanded type node gets the child now; a collapsed one is marked
                        // dirty so it reloads its children on the next expand.
                        if (entry.Expanded)
                        {
                            fn.AddChild(item);
                        }
                        else
                        {
                            fn.HasDirtyChildren = true;
                        }
                        if (!nodesToRefresh.Contains(fn))
                            nodesToRefresh.Add(fn);
                    }
                }
            }
            else
            {
                // A new type node is created under the FeaturesNode; the feature itself is listed
                // when that type node loads its children.
                node.AddChild(item.FeatureType);
            }
        }

        /// <summary>
        /// Adds the net element to every loaded NetElementsNode of its model; if the model node or
        /// the NetElementsNode has not loaded its children, nothing is added, since they will be
        /// built fresh later.
        /// </summary>
        private void AddNetElementIfNeeded(QuadriNetElementItem item)
        {
            if (m_Binder != null)
            {
                if (m_Binder.Count == 1 && m_Binder[0].ChildrenLoaded())
                {
                    foreach (ExplorerViewNodeBase binderChild in m_Binder[0].GetChildren())
                    {
                        QuadriModelNode qmNode = binderChild as QuadriModelNode;
                        if (qmNode != null && qmNode.Model == item.Model && qmNode.ChildrenLoaded())
                        {
                            foreach (ExplorerViewNodeBase qmChild in qmNode.GetChildren())
                            {
                                NetElementsNode nn = qmChild as NetElementsNode;
                                if (nn != null && nn.ChildrenLoaded())
                                {
                                    nn.AddChild(item);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the sub-model to each loaded SubModelsNode of its model and queues that node for
        /// refresh.
        /// </summary>
        private void AddSubModelIfNeeded(QuadriSubModel item, List<ExplorerViewNodeBase> nodesToRefresh)
        {
            if (m_Binder != null)
            {
                if (m_Binder.Count == 1 && m_Binder[0].ChildrenLoaded())
                {
                    foreach (ExplorerViewNodeBase binderChild in m_Binder[0].GetChildren())
                    {
                        QuadriModelNode qmNode = binderChild as QuadriModelNode;
                        if (qmNode != null && qmNode.Model == item.Model
                                            && qmNode.ChildrenLoaded())
                        {
                            bool nnUpdated = false;
                            foreach (ExplorerViewNodeBase qmChild in qmNode.GetChildren())
                            {
                                SubModelsNode nn = qmChild as SubModelsNode;
                                if (nn != null && nn.ChildrenLoaded())
                                {
                                    nn.AddChild(item);
                                    nnUpdated = true;
                                    if (!nodesToRefresh.Contains(nn))
                                        nodesToRefresh.Add(nn);
                                }
                            }
                            // When the model node has no loaded SubModelsNode, for example for a
                            // model's first sub-model, its children are refreshed so the model
                            // node can rebuild its child list.
                            if (!nnUpdated)
                                qmNode.RefreshChildren();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Models are registered by hash code like other objects, so this returns every tree node
        /// showing the model, or null when none is registered.
        /// </summary>
        public List<TreeListNode> FindNodesForModel(IModel model)
        {
            return FindNodesForHashCode(model.GetHashCode());
        }

        #region static
        /// <summary>
        /// Static registry of model node plugins keyed by plugin name, shared by all explorer
        /// trees.
        /// </summary>
        private static readonly Dictionary<string, IModelNodePlugin> s_ModelNodePlugin = new Dictionary<string, IModelNodePlugin>();
        private static readonly log4net.ILog s_Log = log4net.LogManager.GetLogger(typeof(VirtualExplorerTreeList));
        
        /// <summary>
        /// The first plugin registered under a name is kept; later registrations with the same name
        /// are ignored.
        /// </summary>
        public static void AddModelNodePlugin(IModelNodePlugin modelNodePlugin)
        {
            if (!s_ModelNodePlugin.ContainsKey(modelNodePlugin.Name))
            {
                s_ModelNodePlugin.Add(modelNodePlugin.Name, modelNodePlugin);
            }
        }

        /// <summary>
        /// Returns the registry dictionary itself, so changes made by the caller affect every
        /// explorer tree.
        /// </summary>
        public static Dictionary<string, IModelNodePlugin> GetModelNodePlugins()
        {
            return s_ModelNodePlugin;
        }
        #endregion
        #endregion

        #region GetImage event handler

        /// <summary>
        /// Picks the state image by finding the business node's ImageKey among the keys of the
        /// shared collection; for dead or disposed nodes the index is left unchanged.
        /// </summary>
        private void VirtualExplorerTreeList_GetImage(object sender, GetStateImageEventArgs e)
        {
            ExplorerViewNodeBase item = GetBusinessNode(e.Node.Id);

            if (item != null && !item.IsDisposed() && item.IsAlive())
            {
                e.NodeImageIndex = s_images.Images.Keys.IndexOf(item.ImageKey);
            }
        }

        /// <summary>
        /// Picks the secondary image by SecondaryImageKey; dead, disposed or missing business nodes
        /// get -1, so they show no secondary image index.
        /// </summary>
        private void VirtualExplorerTreeList_GetStatusImage(object sender, GetSelectImageEventArgs e)
        {
            ExplorerViewNodeBase item = GetBusinessNode(e.Node.Id);

            if (item != null && !item.IsDisposed() && item.IsAlive())
            {
                e.NodeImageIndex = s_additionalImages.Images.Keys.IndexOf(item.SecondaryImageKey);
            }
            else
            {
                e.NodeImageIndex = -1;
            }
        }
        #endregion

        #region Action methods

        /// <summary>
        /// Action method - Called to open the application settings file
        /// </summary>
        /// <param name="target">Context on which the action occurs</param>
        [ActionMethod(" Debug: Open Settings File")]
        public void DebugOpenSettingsFile(object target)
        {
            // Hands the settings file name to Process.Start only when the file exists, so a
            // missing file does nothing.
            string settingsFilename = ApplicationBase.Instance.Configuration.SettingsFilename;
            if(File.Exists(settingsFilename))
                System.Diagnostics.Process.Start(settingsFilename);
        }
        
        /// <summary>
        /// Action method - Called to open Containing folder associated with Binder
        /// </summary>
        /// <param name="target">Context on which the action occurs</param>
        [ActionMethod(" Debug: Open Containing Folder")]
        public void DebugOpenFolderWindowsExplorer(object target)
        {
            // A binder target is used before a model target, and the existence check on the
            // nullable FileInfo treats a missing file or an unsupported target alike; the
            // "/select," argument makes the explorer window highlight the file.
            Binder binder = target as Binder;
            QuadriModel model = target as QuadriModel;
            FileInfo inf = null;
            if (binder != null)
                inf = new FileInfo(binder.Filename);
            else if (model != null)
                inf = new FileInfo(model.FileName);
            if (true == inf?.Exists)
                System.Diagnostics.Process.Start("explorer.exe", "/select, " + inf.FullName);
        }

        /// <summary>
        /// Action method - Called to change the namse of all tasks and features
        /// </summary>
        /// <param name="target">Context on which the action occurs</param>
        [ActionMethod(" Debug: Change names of all tasks and features")]
        public void ChangeAllTaskAndFeatureNames(object target)
        {
            // Appends "+" to the name of every writable task type except the task root and to
            // every writable feature, so "Road" becomes "Road+"; read-only items are counted and
            // reported as skipped.
            QuadriModel model = target as QuadriModel;
            if (model == null)
                return;
            int changeCount = 0;
            int changeFCount = 0;
            int taskRO = 0;
            int featureRO = 0;
            using (new WaitCursor())
            {
                // BeginUpdate and EndUpdate bracket all renames so the model handles them as one
                // update.
                model.BeginUpdate();

                IEnumerable<QuadriTaskType> tts = model.TaskTree.TaskIndex.All;
                foreach (QuadriTaskType taskType in tts)
                {
                    if (taskType != model.TaskRoot)
                    {
                        if (!taskType.ReadOnly)
                        {
                            taskType.Name = taskType.Name + "+";
                            changeCount++;
                        }
                        else
                        {
                            taskRO++;
                        }
                    }
                }

                QuadriFeatureSet fs = model.Project.GetCompleteFeatureSet();
                for (int i=0; i < fs.Count; i++)
                {
                    QuadriFeatureItem item = fs.GetItem(i);
                    if (!item.ReadOnly)
                    {
                        item.Name = item.Name + "+";
                        changeFCount++;
                    }
                    else
                    {
                        featureRO++;
                    }
                }
                model.EndUpdate();
            }
            MessageBox.Show(string.Format("Changed names of {0} tasks and {1} features.\n", changeCount, changeFCount) + string.Format("Skipped {0} tasks and {1} features that were read-only.", taskRO, featureRO));
        }

        /// <summary>
        /// Action method - Called to create an access violation (Debug method, this reads 0xff outside reserved memory, should cause a Windows minidump)
        /// </summary>
        /// <param name="target">Selected feature to be read</param>
        [ActionMethod(" Debug: Create Access Violation")]
        public void DebugCreateAccessViolation(object target)
        {
            // Only a single feature target is accepted; the access violation is raised inside the
            // feature item's own debug method.
            QuadriFeatureItem fi = target as QuadriFeatureItem;
            if (fi == null)
            {
                MessageBox.Show("Select one feature.");
                return;
            }
            fi.DebugCreateAccessViolation();
        }

        /// <summary>
        /// Feature chosen by DebugMarkForDeletion; DebugUpdateObjects deletes it when it can be
        /// deleted and then clears this field.
        /// </summary>
        QuadriFeatureItem m_DebugFeatureMarkedForDeletion = null;

        /// <summary>
        /// Action method - Called to trigger notiification of a two selected featuress (Debug method, this will create a association between the two created, if several valid conenctions are found, the operation will failt)
        /// </summary>
        /// <param name="target">Two selected features that will be tested</param>
        [ActionMethod(" Debug: Create Association")]
        public void DebugCreateAssociation(object target)
        {
            // The target must be a multiple selection holding exactly two feature items, and
            // neither may be read-only.
            List<object> targets = target as List<object>;
            if (targets == null)
            {
                MessageBox.Show("You need to select two features.");
                return;
            }
            if (targets.OfType<QuadriFeatureItem>().Count() != 2)
            {
                MessageBox.Show("You need to select two features.");
                return;
            }
            QuadriFeatureItem featureItem0 = targets.OfType<QuadriFeatureItem>().First();
            QuadriFeatureItem featureItem1 = targets.OfType<QuadriFeatureItem>().Last();

            if (QuadriItemServerState.ReadOnly == featureItem0.FeatureState || QuadriItemServerState.ReadOnly == featureItem1.FeatureState)
            {
                MessageBox.Show("One or both features are read only.");
                return;
            }

            QuadriModel qm = featureItem0.Model;
            // The associator runs twice, once from each feature to the other, each time with a
            // single connection whose four numeric values are all zero and which points to the
            // other feature's id.
            FeatureAssociator assoc = SpatialToNetworkFeatureManager.GetFeatureAssociator();
            QuadriFeatureQuery fq = new QuadriFeatureQuery(qm.ModelId);
            fq.SelectAll = false;
            fq.SetFeatureInstances(new List<int>() { featureItem0.FeatureId });
            assoc.FromFeatureSet = qm.Project.GetFeatures(fq, true);

            List<nvdb.IConnection> pCons0 = new List<nvdb.IConnection>();
            nvdb.Connection c0 = new nvdb.Connection(featureItem0.FeatureId, featureItem0.FeatureTypeId,
                0.0, 0.0, 0.0, 0.0, featureItem1.FeatureId);

            pCons0.Add(c0);

            Dictionary<int, List<nvdb.IConnection>> pConnections0 = new Dictionary<int, List<nvdb.IConnection>>() { { featureItem0.FeatureId, pCons0 } };
            assoc.SetConnections(pConnections0);
            assoc.CreateAssociations();

            // The same query object is reused for the second direction, now restricted to the
            // second feature.
            fq.SetFeatureInstances(new List<int>() { featureItem1.FeatureId });
            assoc.FromFeatureSet = qm.Project.GetFeatures(fq, true);

            List<nvdb.IConnection> pCons1 = new List<nvdb.IConnection>();
            nvdb.Connection c1 = new nvdb.Connection(featureItem1.FeatureId, featureItem1.FeatureTypeId,
                0.0, 0.0, 0.0, 0.0, featureItem0.FeatureId);

            pCons1.Add(c1);

            Dictionary<int, List<nvdb.IConnection>> pConnections1 = new Dictionary<int, List<nvdb.IConnection>>() { { featureItem1.FeatureId, pCons1 } };
            assoc.SetConnections(pConnections1);
            assoc.CreateAssociations();
        }

        /// <summary>
        /// Action method - Called to remove all locational attributes on features connected to the selected ref links.
        /// </summary>
        /// <param name="target">The target selected.</param>
        [ActionMethod(" Debug: Delete Locational Attributes")]
        public void DebugDeleteLocationalAttributesOnRefLinks(object target)
        {
            using (new WaitCursor())
            {
                IUserLog userLog = UserLogManager.GetLogger(typeof(VirtualExplorerTreeList));

                userLog.Info("Deleting locational attributes on features connected to the selected ref links...");

                // A single selected item is wrapped in a one-item list, so single and multiple
                // selection go through the same path.
                if (target is not List<object> targets)
                    targets = [target]; // Run single selected item

                IEnumerable<QuadriRefLink> refLinkItems = targets.OfType<QuadriRefLink>();

                // Counting the query runs it again each time it is used, which is harmless here
                // since the target list does not change.
                if (refLinkItems.Count() == 0)
                {
                    userLog.Error("You need to select at least one ref link, aborting.");
                    return;
                }

                userLog.Info($"Selected {refLinkItems.Count()} ref links. Checking if any is read-only...");

                // All read-only checks on ref links and on connected features run before anything
                // is removed, so the operation either changes nothing or goes ahead for every
                // selected ref link.
                IEnumerable<QuadriRefLink> readOnlyRefLinks = refLinkItems.Where(x => x.NetElementState == QuadriItemServerState.ReadOnly);

                if (readOnlyRefLinks.Count() > 0)
                {
                    s_Log.Error($"These {readOnlyRefLinks.Count()} ref links are read-only, aborting:");

                    foreach (QuadriRefLink refLink in readOnlyRefLinks)
                    {
                        s_Log.Error($"> '{refLink}' ({refLink.NetElementId})");
                    }

                    userLog.Error("One or more ref links are read-only, aborting. See log for details.");

                    return;
                }

                userLog.Info("Checking if any connected feature is read-only...");

                // A list is used since one QuadriFeatureItem can be connected to several RefLinks
                List<QuadriFeatureItem> readOnlyFeatures = [];

                foreach (QuadriRefLink refLink in refLinkItems)
                {
                    QuadriFeatureSet refLinkSharedFeatures = refLink.GetAllFeatures();

                    for (int i = 0; i < refLinkSharedFeatures.Count; i++)
                    {
                        QuadriFeatureItem refLinkSharedFeature = refLinkSharedFeatures.GetItemFromIndex(i);

                        if (refLinkSharedFeature.FeatureState == QuadriItemServerState.ReadOnly)
                            readOnlyFeatures.Add(refLinkSharedFeature);
                    }
                }

                if (readOnlyFeatures.Count() > 0)
                {
                    s_Log.Error($"These {readOnlyFeatures.Count()} features are read-only, aborting:");

                    foreach (QuadriFeatureItem feature in readOnlyFeatures)
                    {
                        s_Log.Error($"> '{feature}' ({feature.FeatureId})");
                    }

                    userLog.Error("One or more connected features are read-only, aborting. See log for details.");

                    return;
                }

                userLog.Info("Deleting locational attributes...");

                int totalFeaturesTreated = 0;

                // The removal pass asks each ref link for its features again and removes only the
                // attributes tied to that ref link's NetElementId.
                foreach (QuadriRefLink refLink in refLinkItems)
                {
                    QuadriFeatureSet refLinkSharedFeatures = refLink.GetAllFeatures();

                    for (int i = 0; i < refLinkSharedFeatures.Count; i++)
                    {
                        QuadriFeatureItem refLinkSharedFeature = refLinkSharedFeatures.GetItemFromIndex(i);

                        refLinkSharedFeature.RemoveLocationalAttributesByNetElementId(refLink.NetElementId);

                        // Counted per ref link, so a feature connected to two selected ref links
                        // is counted twice.
                        totalFeaturesTreated++;
                    }
                }

                userLog.Info($"Successfully deleted locational attributes from {totalFeaturesTreated} features to {refLinkItems.Count()} ref links.");
            }
        }

        /// <summary>
        /// Action method - Called to run a model batch update
        /// </summary>
        /// <param name="target">Selected item that refers to the current model</param>
        [ActionMethod(" Debug: Run Batch Update")]
        public void DebugBatchUpdate(object target)
        {
            // Calls BeginBatchUpdate and EndBatchUpdate back to back with nothing in between, so
            // only the work done when a batch ends runs.
            QuadriModel qm = target as QuadriModel;
            if (qm == null)
                return;
            qm.BeginBatchUpdate();
            qm.EndBatchUpdate();
        }

        /// <summary>
        ///  Debug function to mark a feature to be deleted in next "D:Update object".
        /// </summary>
        [ActionMethod("Debug: Mark for deletion",
            DefaultToolTipText = "Marks the selected object for deletion in the next \"Debug: Update objects\".",
            AllowedToRunMethodName = "DebugCanMarkForDeletion")]
        public void DebugMarkForDeletion(object target)
        {
            // Any target that is not a feature item sets the mark to null, clearing an earlier
            // mark.
            QuadriFeatureItem fi = target as QuadriFeatureItem;
            m_DebugFeatureMarkedForDeletion = fi;
        }
        public bool DebugCanMarkForDeletion(object target)
        {
            QuadriFeatureItem fi = target as QuadriFeatureItem;
            // A null target makes the comparison null == false, which is false, so only writable
            // feature items can be marked.
            return fi?.ReadOnly == false;
        }

        /// <summary>
        /// Action method - Called to refresh all features
        /// </summary>
        /// <param name="target">Selected item that refers to the current model</param>
        [ActionMethod("Debug: Update objects",
            DefaultToolTipText = "Triggers update notifications of the objects related to the selected task.\r\n" +
                                 "Press Shift-key to toggle wrap the updates in an batch update; otherwise, Begin-/ EndUpdate is used.\r\n" +
                                 "Press Ctrl-key to skip update on every second object.")]
        public void DebugUpdateObjects(object target)
        {
            // Get Quadri-model and "master feature set".
            QuadriModel qm;
            QuadriFeatureSet qfs = null;
            // For a task definition target, presentation task types use their stored "SELECTION"
            // selection, and other task types select all features and locations for that task
            // definition id; a model target falls back to the complete feature set below.
            if (target is QuadriTaskDefinition qtd)
            {
                qm = qtd.Model;
                if(qtd.TaskTypeTag == "PLAN_PRESENTATION" || qtd.TaskTypeTag == "3D_PRESENTATION")
                {
                    QuadriSelection inSelection = qtd.Properties.GetSelection("SELECTION");
                    if (inSelection != null)
                    {
                        inSelection.ModelId = qm.ModelId;
                        qfs = qm.RunQueryInMemory(inSelection) as QuadriFeatureSet;
                    }
                }
                else
                {
                    QuadriSelection sel = new QuadriSelection(qm.ModelId) { FeatureQuery = { SelectAllLocations = true, SelectAll = true } };
                    sel.ChoosenTaskDefinitionIds.Add(qtd.TaskTypeID);
                    qfs = qm.RunQueryInMemory(sel) as QuadriFeatureSet;
                }
            }
            else
            {
                qm = target as QuadriModel;
                if (qm == null)
                    return;
            }

            // Also covers a task whose selection is missing or whose query did not return a
            // feature set.
            if (qfs == null)
            {
                qfs = qm.Project.GetCompleteFeatureSet();
            }

            if (qfs.Count == 0)
            {
                MessageBox.Show(ApplicationBase.Instance.MainForm, "No objects to update", "DEBUG: Update objects");
                return;
            }

            bool skipEverySecondItem = ModifierKeys.HasFlag(Keys.Control);
            bool toggleBatchUpdate = ModifierKeys.HasFlag(Keys.Shift);

            // With Ctrl held only even indexes are updated, so 5 objects give (5 + 1) / 2 = 3
            // updates, at indexes 0, 2 and 4.
            int count = skipEverySecondItem ? (qfs.Count + 1) / 2 : qfs.Count;

            DialogResult result = MessageBox.Show(
                $"Warning!\r\nThis function is for debug purposes only, it could break the integrity of the model.\r\n" +
                $"{count} " + $"objects are about to be reported as updated.", @"DEBUG: Update objects",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

            if (result != DialogResult.OK)
                return;

            Stopwatch sw = Stopwatch.StartNew();
            int updatedObjects = 0;

            // Shift chooses a batch update instead of a plain update; the finally block closes
            // whichever one was opened.
            if (toggleBatchUpdate)
                qm.BeginBatchUpdate();
            else
                qm.BeginUpdate();

            try
            {
                // Cleanup deletion
                if(m_DebugFeatureMarkedForDeletion?.CanBeDeleted() == true)
                {
                    m_DebugFeatureMarkedForDeletion.Delete();
                }
                m_DebugFeatureMarkedForDeletion = null;

                // Perform updates
                for (int i = 0; i < qfs.Count; i++)
                {
                    if (skipEverySecondItem && i % 2 == 1)
                        continue;

                    QuadriFeatureItem qFeature = qfs.GetItem(i);

                    qFeature.DebugNotifyAsChanged();
                    updatedObjects ++;
                }

                s_Log.Debug($"DebugUpdateObjects updated {updatedObjects} objects in {sw.ElapsedMilliseconds} ms");
            }
            finally
            {
                // The finally block guarantees the begin call is matched by its end call even if a
                // notification throws, and times the end call separately from the whole run.
                Stopwatch swEnd = Stopwatch.StartNew();

                if (toggleBatchUpdate)
                    qm.EndBatchUpdate();
                else
                    qm.EndUpdate();

                swEnd.Stop();
                sw.Stop();

                // Yields "EndBatchUpdate" or "EndUpdate" in the log text, and "batch update" or
                // "update" after ToLower.
                String batch = toggleBatchUpdate ? "Batch " : "";

                s_Log.Info($"DebugUpdateObjects - End{batch.Trim()}Update done [time spent: {swEnd.Elapsed}, total time: {sw.Elapsed}]");

                IUserLog log = UserLogManager.GetLogger(typeof(VirtualExplorerTreeList));
                log.Info(
                    $"{updatedObjects} objects updated in {batch.ToLower()}update operation" + 
                    $"[End{batch.Trim()}Update time: {swEnd.Elapsed}, Total time: {sw.Elapsed}]");
            }
        }

        /// <summary>
        /// Action method - Called to reload the model
        /// </summary>
        /// <param name="target">Selected item that refers to the current model</param>
        [ActionMethod(" Debug: Run Reload Model")]
        public void DebugReloadModel(object target)
        {
            // Accepts a model or any model-owned object, using that object's Model; with neither,
            // nothing is reloaded.
            QuadriModel qm = target as QuadriModel;
            if (qm == null)
            {
                QuadriBase qb = target as QuadriBase;
                qm = qb?.Model;
            }
            qm?.ReloadModel();
        }

        /// <summary>
        /// Action method - select objects in ShareDependencies set
        /// </summary>
        [ActionMethod(" Debug: Select Share Dependencies")]
        public void DebugSelectShareDependencies(object target)
        {
            List<int> rootTaskTypeIds = new List<int>();
            QuadriModel qm = null;
            // A single task type or the task types in a multiple selection give the root ids; with
            // several, the model of the last one is used, and any other target returns early.
            switch (target)
            {
                case QuadriTaskType qtt:
                    qm = qtt.Model;
                    rootTaskTypeIds.Add(qtt.TaskTypeID);
                    break;
                case List<object> multipleTargets:
                {
                    IEnumerable<object> qts = multipleTargets.Where(x => x is QuadriTaskType);
                    foreach (QuadriTaskType qTaskType in qts)
                    {
                        qm = qTaskType.Model;
                        rootTaskTypeIds.Add(qTaskType.TaskTypeID);
                    }

                    break;
                }
            }

            if (qm == null)
                return;

            QuadriProject qp = qm.Project;
            IUserLog userLog = UserLogManager.GetLogger(typeof(VirtualExplorerTreeList));
            ITaskIndex index = qm.TaskTree.TaskIndex;

            // Construct the full path to the task file
            FileInfo fi = new FileInfo(qm.FileName);
            // The base path is the model file's folder combined with its name without extension,
            // the form the share dependency lookup is given.
            string filename = Path.GetFileNameWithoutExtension(fi.Name);
            string basePath = Path.Combine(fi.DirectoryName, filename);

            // Get share dependencies
            ServerManagerInterface serverManager = ServerManagerFactory.Instance();
            ItemsToShare sharedItem =
                serverManager.getShareDependencies(basePath, qm.TaskTree.TaskManagerPtr, rootTaskTypeIds, null, null);

            QuadriFeatureQuery fq = new QuadriFeatureQuery(qm.ModelId);
            fq.SelectAll = false;
            fq.SetFeatureInstances(sharedItem.FeatureIDs);
            QuadriFeatureSet shareFeatures = qp.GetFeatures(fq, true);

            QuadriNetElementSet shareNetElements = qp.GetNetElementSetFromIds(qm, sharedItem.NetElementIDs);

            // Select objects in Explorer
            SelectionSet selection = new SelectionSet();
            // Task types, features and net elements from the dependency result are collected into
            // one selection set and added to the current selection.
            foreach (int id in sharedItem.TaskTypeIDs)
            {
                QuadriTaskType tt = index.FindTaskType(id);
                selection.Add(tt);
            }

            for (int i = 0; i < shareFeatures.Count; i++)
            {
                QuadriFeatureItem item = shareFeatures.GetItem(i);
                selection.Add(item);
            }

            for (int i = 0; i < shareNetElements.Count; i++)
            {
                QuadriNetElementItem item = shareNetElements.GetItem(i);
                selection.Add(item);
            }

            SelectManager.Instance.MultipleItemsChosen(selection, ItemCombinationMethod.Add);
        }

        /// <summary>
        /// Action method - Called to validate result queries
        /// </summary>
        /// <param name="target">Selected item that refers to the current model</param>
        [ActionMethod(" Debug: Validate Result Queries")]
        public void DebugValidateResultQueries(object target)
        {
            // Accepts a model or any model-owned object, like DebugReloadModel.
            QuadriModel qm = target as QuadriModel;
            if (qm == null)
            {
                QuadriBase qb = target as QuadriBase;
                qm = qb?.Model;
            }

            if (qm != null)
            {
                // Validate all result queries, and set to true to validate dirty queries only
                bool dirtyOnly = false;

                s_Log.Debug($"Start ValidateResultQueryTypesAndInstances with dirtyOnly = {dirtyOnly}.");

                Stopwatch sw = Stopwatch.StartNew();
                bool valid = qm.TaskTree.ValidateResultQueryTypesAndInstances(dirtyOnly, out bool isMismatch);

                s_Log.Debug($"Finished ValidateResultQueryTypesAndInstances in {sw.ElapsedMilliseconds} ms. Returned valid={valid}, isMismatch={isMismatch}.");

                if (!valid || isMismatch)
                    MessageBox.Show("ValidateResultQueryTypesAndInstances() failed, see log file for details.");
                else
                    MessageBox.Show("Result queries are OK.");
            }
        }

        /// <summary>
        /// Action method - Called to add a defaut submodel to the model
        /// </summary>
        /// <param name="target">Selected item that refers to the current model</param>
        [ActionMethod(" Debug: Create dummy SubModel")]
        public void DebugCreateDummySubModel(object target)
        {
            // Creates a sub-model with a new id, the project's registry id and the catalogue's
            // producer and owner, then assigns the feature at index 0 of the complete feature set
            // to it.
            QuadriModel qm = target as QuadriModel;
            if (qm == null)
                return;
            string owner = qm.Project.FeatureCatalogue.Owner;
            string producer = qm.Project.FeatureCatalogue.Producer;
            QuadriSubModel sm = qm.Project.CreateSubModel(Guid.NewGuid(), qm.Project.GetTypeRegistryId(), producer,
                owner);
            sm.Name = "Dummy Submodel";
            QuadriFeatureSet qfs = qm.Project.GetCompleteFeatureSet();
            QuadriFeatureItem fi = qfs.GetItemFromIndex(0);
            fi.SetSubModel(sm);
        }

        #region Access Violation Extravaganza
        /// <summary>
        /// Passed as the callback to RollbackAndReload and shows which file is in use.
        /// </summary>
        public static void LockedFileMessageBox(string filename)
        {
            VnMessageBox.Show(ApplicationBase.Instance.MainForm, $"The action can't be completed because the file '{filename}' is open", "File In Use", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Action method - Called in model rollback and reload 
        /// </summary>
        /// <param name="target">Selected item that refers to the current model</param>
        [ActionMethod(" Debug: Run Rollback And Reload Model")]
        public void DebugRollbackAndReload(object target)
        {
            QuadriModel qm = target as QuadriModel;
            if (qm == null)
                return;

            qm.RollbackAndReload(LockedFileMessageBox);
        }

        /// <summary>
        /// Action method - Called to open the model in the database viewer
        /// </summary>
        /// <param name="target">Selected item that refers to the given project.</param>
        [ActionMethod(" Debug: Open model in QuadriDatabaseViewer")]
        public void DebugQuadriDatabaseViewer(object target)
        {
            QuadriModel qm = target as QuadriModel;
            if (qm == null)
                return;
            // The viewer and its config file are copied from the "_Internal" folder into the
            // application folder and started from there with the quoted model file name.
            string sysDir = AppDomain.CurrentDomain.BaseDirectory;
            string viewerFile = "QuadriDatabaseViewer.exe";
            string sourceName = Path.Combine(sysDir, "_Internal", viewerFile);
            string destName = Path.Combine(sysDir, viewerFile);
            try
            {
                File.Copy(sourceName, destName, true);
                File.Copy(sourceName + ".config", destName + ".config", true);
            }
            catch (IOException) { }
            System.Diagnostics.Process.Start(destName, "\"" + qm.FileName + "\"");
        }


        /// <summary>
        /// Action method - Called to open the feature catalogue in the Feature Catalogue Editor
        /// </summary>
        /// <param name="target">Selected item that refers to the given project.</param>
        [ActionMethod(" Debug: Open FC in Feature Catalogue Editor")]
        public void DebugFeatureCatalogueEditor(object target)
        {
            QuadriModel qm = target as QuadriModel;
            if (qm == null)
                return;
            string sysDir = AppDomain.CurrentDomain.BaseDirectory;
            string srcFCFile = "FeatureCatalogueEditor.exe";
            string sourceName = Path.Combine(sysDir, "_Internal", srcFCFile);
            string destName = Path.Combine(sysDir, srcFCFile);
            try
            {
                File.Copy(sourceName, destName, true);
                File.Copy(sourceName + ".config", destName + ".config", true);
            }
            catch (IOException) { }
            // When the catalogue has no file name, the file is built from its name, persistent id
            // and version; a catalogue named FC with id 7 and version 2 gives FC_7_2.dat in the
            // default catalogue folder.
            FeatureCatalogueInfo fc = qm.Project.FeatureCatalogue;
            string fcFilename = fc.FileName;
            if (string.IsNullOrEmpty(fcFilename))
            {
                string dataFilename = $"{fc.Name}_{fc.PersistentId}_{fc.Version}.dat";
                fcFilename = Path.Combine(sysDir, "Configuration\\Default\\FeatureCatalogues", dataFilename);
            }
            s_Log.Debug("Starting process: " + destName + " \"" + fcFilename + "\"");
            System.Diagnostics.Process.Start(destName, "\"" + fcFilename + "\"");
        }


        /// <summary>
        /// Action method - Called to expand all nodes
        /// </summary>
        /// <param name="target">Selected item that refers to the given project.</param>
        [ActionMethod(" Debug: Expand All")]
        public void DebugExpandAll(object target)
        {
            // Goes through the overridden ExpandAll, so the wait cursor is shown while every node
            // expands.
            ExpandAll();
        }

        /// <summary>
        /// Action method - Called to compile pbf using QDump
        /// </summary>
        /// <param name="target">Selected item that refers to the given QuadriModel.</param>
        [ActionMethod(" Debug: qdump")]
        public void DebugQDump(object target)
        {
            QuadriModel qm = target as QuadriModel;
            if (qm == null)
                return;
            string sysDir = AppDomain.CurrentDomain.BaseDirectory;
            string qdumpFile = Path.Combine(sysDir, "3rdParty\\Quadri\\qdumpBF2.exe");
            var inf = new FileInfo(qm.FileName);

            string filename = Path.GetFileNameWithoutExtension(inf.Name);
            string basePath = Path.Combine(inf.DirectoryName, filename);
            // The tool is run with -a on the model's base path, waited for up to 300000 ms, which
            // is five minutes, and its log file next to the model is then opened.
            string qdumpargs = "-a \"" + basePath + "\"";
            var proc = Process.Start(qdumpFile, qdumpargs);
            proc.WaitForExit(300000);
            System.Diagnostics.Process.Start(basePath + ".log");
        }

        /// <summary>
        /// Action method - Called to view project in QMM
        /// </summary>
        /// <param name="target">Selected item that refers to the given project.</param>
        [ActionMethod(" Debug: Open project in QMM")]
        public void DebugOpenInQMM(object target)
        {
            QuadriModel qm = target as QuadriModel;
            if (qm == null)
                return;

            // A model that did not come from a server has no server properties, so nothing is
            // opened.
            if (qm.ServerSource == null)
                return;

            ServerItemProperties itemProps = qm.ServerSource.Properties;

            // The web address is built from the server name, the server-side name and the model
            // schema name, using https when the server properties ask for SSL and http otherwise.
            string protocol = itemProps.UseSSL ? "https" : "http";
            Process.Start($"{protocol}://{itemProps.ServerName}/{itemProps.QMMName}/pages/modelinformation/modeldetails/{itemProps.ModelSchemaName}");
        }
        #endregion
        #endregion
    }
}
