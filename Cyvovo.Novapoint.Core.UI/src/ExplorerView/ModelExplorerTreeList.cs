/*
 * Shows a binder's models, task folders, task types, feature types and features as a DevExpress
 * TreeList in virtual mode. LoadTree puts the binder in a one-item list, resets loadedBinder, and
 * forces the tree to build. The tree then asks OnNavigationTreeListGetChildNodes for each level as
 * nodes expand. The first request returns that list, and each later one picks children by the type
 * of the parent object. Cell text, counters, state icons and status overlays are produced per row
 * by handlers that test the row object's type. The find panel can be switched between search and
 * filter from the context menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView
{
    public class ModelExplorerTreeList : TreeList
    {
        #region private member
        /// <summary>
        /// Assigned as StateImageList. InitiateImages adds six images whose order fixes indices 0
        /// to 5, matching the constants below. Task type icons are appended later under their task
        /// type tag, so they land after index 5.
        /// </summary>
        private ImageCollection images;
        /// <summary>
        /// Assigned as SelectImageList for the status overlays. The four status images are added in
        /// the order given by the m_status constants.
        /// </summary>
        private ImageCollection additional_images;
        /// <summary>
        /// These indices must follow the AddImage order in InitiateImages. For example,
        /// m_binderIndex = 2 selects binder_16, the third image added.
        /// </summary>
        private const int m_featuretypeindex = 0;
        private const int m_featuretypeerrorindex = 1;
        private const int m_binderIndex = 2;
        private const int m_taskFolderIndex = 3;
        private const int m_quadriModelIndex = 4;
        private const int m_featureInstanceIndex = 5;
        /// <summary>
        /// The status indices refer to additional_images, not images. For example,
        /// m_statusModifiedIndex = 2 selects StatusModified.
        /// </summary>
        private const int m_statusNewIndex = 0;
        private const int m_statusReservedIndex = 1;
        private const int m_statusModifiedIndex = 2;
        private const int m_statusReadonlyIndex = 3;
        /// <summary>
        /// Set once the single root binder has been handed out, so the first child request returns
        /// the root list and later requests return real children. LoadTree clears it.
        /// </summary>
        private Boolean loadedBinder = false;
        /// <summary>
        /// Root level of the virtual tree. It holds exactly the one binder passed to LoadTree, and
        /// it stays null until LoadTree is called.
        /// </summary>
        private BindingList<Binder> m_Binder;

        #endregion

        #region constructor

        /// <summary>
        /// No rows appear until LoadTree assigns a DataSource. The constructor only prepares
        /// columns, images, handlers and view options.
        /// </summary>
        public ModelExplorerTreeList()
        {
            InitiateColumns();
            InitiateImages();
            InitiateAdditionalImages();
            InitializeEvents();
            InitiateModelExplorerVirtual();
        }

        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // ModelExplorerTreeList
            // 
            this.OptionsView.ShowColumns = false;
            this.OptionsView.ShowHorzLines = false;
            this.OptionsView.ShowIndicator = false;
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }

        private void InitializeEvents()
        {
            // In virtual mode, rows are not stored in the control. Children and cell values are
            // requested through these two events whenever a level is built or a cell is drawn.
            this.VirtualTreeGetChildNodes += OnNavigationTreeListGetChildNodes;
            this.VirtualTreeGetCellValue += OnNavigationTreeListGetCellValue;
            this.PopupMenuShowing += new PopupMenuShowingEventHandler(ModelExplorerTreeList_PopupMenuShowing);
            this.GetStateImage += new GetStateImageEventHandler(ModelExplorerTreeList_GetStateImage);
            this.GetSelectImage += new GetSelectImageEventHandler(ModelExplorerTreeList_GetSelectImage);
            this.FocusedNodeChanged += new FocusedNodeChangedEventHandler(ModelExplorerTreeList_FocusedNodeChanged);
            this.SelectionChanged += new EventHandler(ModelExplorerTreeList_SelectionChanged);
            // The Tree column uses ColumnSortMode.Custom, so the control raises this event to
            // compare its rows.
            this.CustomColumnSort += new CustomColumnSortEventHandler(ModelExplorerTreeList_CustomColumnSort);
        }
        private void InitiateModelExplorerVirtual()
        {
            // Indent per tree level, in pixels.
            this.TreeLevelWidth = 12;

            this.OptionsView.ShowColumns = true;
            this.OptionsView.ShowHorzLines = false;
            this.OptionsView.ShowVertLines = false;
            this.OptionsView.ShowIndicator = false;
            this.OptionsSelection.MultiSelect = true;
            // The find panel starts in Search mode, which highlights matches and keeps all rows.
            // The popup menu item switches it to Filter and back.
            this.OptionsFind.Behavior = FindPanelBehavior.Search;
            this.OptionsFind.AllowFindPanel = true;
            this.OptionsFind.ShowFindButton = false;
            this.OptionsSelection.MultiSelectMode = TreeListMultiSelectMode.RowSelect;
            this.OptionsView.FocusRectStyle = DrawFocusRectStyle.None;

            // White grid and rows, with a pale blue selection and black selected text.
            SetGridColours(Color.White, Color.White, BrimetoColourDefinitions.BrimetoBluePale, BrimetoColourDefinitions.BrimetoBlack);
        }

        private void InitiateImages()
        {
            images = new ImageCollection();
            images.AddImage(Cyvovo.Novapoint.Core.ConfigurationResources.feature_group_16);
            images.AddImage(Cyvovo.Novapoint.Core.ConfigurationResources.feature_group_error_16);
            images.AddImage(Cyvovo.Novapoint.Core.ConfigurationResources.binder_16);
            images.AddImage(Cyvovo.Novapoint.Core.ConfigurationResources.summary_task_16);
            images.AddImage(Cyvovo.Novapoint.Core.ConfigurationResources.quadri_model_16);
            images.AddImage(Cyvovo.Novapoint.Core.ConfigurationResources.feature_instance_16);
            this.StateImageList = images;
        }

        private void InitiateAdditionalImages()
        {
            additional_images = new ImageCollection();
            // The status images are drawn 12 pixels wide next to the 16-pixel state icons.
            additional_images.ImageSize = new Size(12, 16);
            additional_images.AddImage(Cyvovo.Novapoint.Core.ConfigurationResources.StatusAdded);
            additional_images.AddImage(Cyvovo.Novapoint.Core.ConfigurationResources.StatusReserved);
            additional_images.AddImage(Cyvovo.Novapoint.Core.ConfigurationResources.StatusModified);
            additional_images.AddImage(Cyvovo.Novapoint.Core.ConfigurationResources.StatusReadOnly);
            this.SelectImageList = additional_images;
        }

        private void InitiateColumns()
        {
            this.BeginUpdate();
            TreeListColumn column = new TreeListColumn();
            TreeListColumn counterColumn = new TreeListColumn();
            TreeListColumn identifierColumn = new TreeListColumn();
            column.Caption = "Tree";
            // OnNavigationTreeListGetCellValue matches on these FieldName strings. If a name here
            // is changed without changing it there, that column stays empty.
            column.FieldName = "Binder";
            column.VisibleIndex = 0;
            column.Width = 200;
            column.SortMode = ColumnSortMode.Custom;
            column.SortOrder = SortOrder.Ascending;
            counterColumn.Caption = "Counter";
            counterColumn.FieldName = "Counter";
            counterColumn.VisibleIndex = 1;
            counterColumn.Width = 20;
            identifierColumn.Caption = "Identifier";
            identifierColumn.FieldName = "Identifier";
            identifierColumn.VisibleIndex = 2;
            identifierColumn.Width = 50;
            // The column is hidden, but it still receives values for feature and task rows.
            identifierColumn.Visible = false;
            this.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
                column,
                counterColumn,
                identifierColumn});
            this.EndUpdate();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// SelectedRow and FocusedCell copy the FocusedRow appearance, so all selected rows in
        /// multi-select look like the focused one. HideSelectionRow keeps the same back colour
        /// after the control loses focus.
        /// </summary>
        private void SetGridColours(Color gridBackgroundColour, Color rowBackgroundColour, Color selectedRowBackgroundColour, Color rowForeColour)
        {
            this.Appearance.Empty.BackColor = gridBackgroundColour;
            this.Appearance.Row.BackColor = rowBackgroundColour;
            this.Appearance.FocusedRow.BackColor = selectedRowBackgroundColour;
            this.Appearance.FocusedRow.ForeColor = rowForeColour;
            this.Appearance.SelectedRow.Assign(this.Appearance.FocusedRow);
            this.Appearance.FocusedCell.Assign(this.Appearance.FocusedRow);
            this.Appearance.HideSelectionRow.BackColor = selectedRowBackgroundColour;
        }

        /// <summary>
        /// Replaces the whole tree with one binder as the root, then expands a chain of first
        /// children so a path is open on load.
        /// </summary>
        public void LoadTree(Binder binder)
        {
            m_Binder = new BindingList<Binder>();
            m_Binder.Add(binder);
            // The next root request returns the new root list, as on the first load.
            loadedBinder = false;
            // A placeholder data source puts the control into virtual mode, so all rows come from
            // VirtualTreeGetChildNodes. Because loadedBinder was cleared above, the first request
            // yields m_Binder.
            this.DataSource = new object();
            // Builds the root level now, so Nodes is filled before the expand walk below.
            ForceInitialize();
            // If the root list produced no node, nothing is expanded.
            if (this.Nodes != null && this.Nodes.Count > 0)
            {
                // Expand the first node so that it becomes the root, after which expand by following node by node until a result is reached.
                this.Nodes[0].Expand();
                TreeListNodes tlnodes = this.Nodes[0].Nodes;
                Boolean hasResult = true;
                // Each pass expands the first child and descends into its children. The walk stops
                // at an empty level or when the first child is a feature type, which is left
                // collapsed. A model lists its task root before its project, so the walk goes
                // binder, first model, task root, then first sub task types until a level is
                // empty.
                while (tlnodes != null && tlnodes.Count > 0 && hasResult)
                {
                    // GetRow returns the data object behind the virtual node, so the check is on
                    // the model type, not the node.
                    if (!(this.GetRow(tlnodes[0].Id) is QuadriFeatureTypeItem))
                    {
                        tlnodes.FirstNode.Expand();
                        tlnodes = tlnodes[0].Nodes;
                    }
                    else
                    {
                        hasResult = false;
                    }
                }
            }
        }

        #endregion


        #region event handlers

        /// <summary>
        /// The checks below are separate ifs, not else-ifs. An object matching more than one type
        /// gets the children of the last match. A type that matches none gets no children.
        /// </summary>
        private void OnNavigationTreeListGetChildNodes(object sender, VirtualTreeGetChildNodesInfo e)
        {
            // The first request after construction or LoadTree is for the root level. It returns
            // the binder list whatever e.Node holds, and the flag routes every later request to
            // the type checks.
            if (!loadedBinder)
            {
                e.Children = m_Binder;
                loadedBinder = true;
                return;
            }
            if (e.Node is Binder)
            {
                // retrieve the children by getting the modelset, which already loads the children
                Binder binder = e.Node as Binder;
                // The models are read through the binder viewed as a ModelSet. The Counter column
                // uses the same path.
                ModelSet ms = binder;
                e.Children = ms.Models;
            }
            if (e.Node is IModel && e.Node is QuadriModel)
            {
                // A model gets two children in a fixed order, its task root and then its project.
                // LoadTree's first-child walk depends on that order.
                QuadriModel quadriModel = e.Node as QuadriModel;
                List<Object> children = new List<object>();
                ITaskFolder taskRoot = quadriModel.TaskRoot;
                children.Add(taskRoot as QuadriCompositeTaskDefinition);
                children.Add(quadriModel.Project);
                e.Children = children;
            }
            // A composite task definition lists its sub task types as children.
            if (e.Node is QuadriCompositeTaskDefinition)
            {
                QuadriCompositeTaskDefinition quadriCompTaskDef = e.Node as QuadriCompositeTaskDefinition;
                List<QuadriTaskType> childTaskTypeList = new List<QuadriTaskType>();
                foreach (ITaskType subTaskType in quadriCompTaskDef.SubTaskTypes)
                {
                    childTaskTypeList.Add(subTaskType as QuadriTaskType);
                }
                e.Children = childTaskTypeList;
            }
            if (e.Node is QuadriTaskFolder)
            {
                e.Children = GetChildren(e.Node as QuadriTaskFolder);
            }
            if (e.Node is QuadriProject)
            {
                QuadriProject quadriProject = e.Node as QuadriProject;
                // Only feature types that have features to present are listed. For example, a
                // project with three types, where one type's GetFeaturesToPresent set has Count 0,
                // shows two children.
                List<QuadriFeatureTypeItem> quadriFeatureTypes = new List<QuadriFeatureTypeItem>();

                // Iterate all feature types, and only add those who actually have features of their on.
                foreach (var featureType in quadriProject.FeatureTypes.Values)
                {
                    QuadriFeatureSet quadriFeatureSet = FeatureTypesFeatureBuilder.GetFeaturesToPresent(featureType);
                    if (quadriFeatureSet != null && quadriFeatureSet.Count > 0)
                    {
                        quadriFeatureTypes.Add(featureType);
                    }
                }
                
                e.Children = quadriFeatureTypes;
            }
            // A feature type lists each item of the same presented set, by index. When the set is
            // null, e.Children is not assigned.
            if (e.Node is QuadriFeatureTypeItem)
            {
                QuadriFeatureTypeItem featuretypeitem = e.Node as QuadriFeatureTypeItem;
                List<QuadriFeatureItem> featureItems = new List<QuadriFeatureItem>();
                QuadriFeatureSet set = FeatureTypesFeatureBuilder.GetFeaturesToPresent(featuretypeitem);
                if (set != null)
                {
                    for (int i = 0; i < set.Count; i++)
                    {
                        QuadriFeatureItem featureItem = set.GetItem(i);
                        featureItems.Add(featureItem);
                    }
                    e.Children = featureItems;
                }
            }
        }

        /// <summary>
        /// Builds the same sub task type list as the composite task definition branch, for a task
        /// folder.
        /// </summary>
        private IList GetChildren(QuadriTaskFolder quadriTaskFolder)
        {
            List<QuadriTaskType> childTaskTypeList = new List<QuadriTaskType>();
            foreach (ITaskType subTaskType in quadriTaskFolder.SubTaskTypes)
            {
                childTaskTypeList.Add(subTaskType as QuadriTaskType);
            }
            return childTaskTypeList;
        }

        private void ModelExplorerTreeList_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
        }

        private void ModelExplorerTreeList_SelectionChanged(object sender, EventArgs e)
        {
            var selection = this.Selection;
        }

        /// <summary>
        /// The caption names the mode the item switches to, not the current one.
        /// </summary>
        private void ModelExplorerTreeList_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
        {
            DXMenuItem quickFilterItem;
            if (this.OptionsFind.Behavior == FindPanelBehavior.Filter)
            {
                quickFilterItem = new DXMenuItem("Switch to  Search", filter_Click);
            }
            else
            {
                quickFilterItem = new DXMenuItem("Switch to  Filter", filter_Click);
            }
            e.Menu.Items.Add(quickFilterItem);
        }

        /// <summary>
        /// Flips between Filter and Search. The next popup shows the opposite caption.
        /// </summary>
        private void filter_Click(object sender, EventArgs e)
        {
            if (this.OptionsFind.Behavior == FindPanelBehavior.Filter)
            {
                this.OptionsFind.Behavior = FindPanelBehavior.Search;
            }
            else
            {
                this.OptionsFind.Behavior = FindPanelBehavior.Filter;
            }
        }

        private void ModelExplorerTreeList_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Separate ifs again, so a later matching type overrides an earlier one. Task definitions
        /// get an icon looked up from the task performer registry by TaskTypeTag.
        /// </summary>
        private void ModelExplorerTreeList_GetStateImage(object sender, GetStateImageEventArgs e)
        {
            object row = e.Node.TreeList.GetRow(e.Node.Id);
            if (row is QuadriFeatureTypeItem)
            {
                e.NodeImageIndex = m_featuretypeindex;
            }
            if (row is Binder)
            {
                e.NodeImageIndex = m_binderIndex;
            }
            if (row is QuadriTaskFolder)
            {
                e.NodeImageIndex = m_taskFolderIndex;
            }
            if (row is QuadriModel)
            {
                e.NodeImageIndex = m_quadriModelIndex;
            }
            if (row is QuadriFeatureItem)
            {
                e.NodeImageIndex = m_featureInstanceIndex;
            }
            if (row is QuadriTaskDefinition)
            {
                TaskTypeDefinition taskTypeDef = Cyvovo.Novapoint.Novapoint.TaskPerformerRegistry.FindTaskTypeDefinition((row as QuadriTaskDefinition).TaskTypeTag);
                String imageName = (row as QuadriTaskDefinition).TaskTypeTag;
                // Each tag's icon is added once and then reused for every node of that task type.
                // If the definition has no icon, nothing is stored under the tag, so the key
                // lookup below finds no match.
                if (taskTypeDef.Icon != null && !images.Images.Keys.Contains(imageName))
                {
                    images.AddImage(taskTypeDef.Icon, imageName);
                }
                e.NodeImageIndex = images.Images.Keys.IndexOf(imageName);
            }
        }

        /// <summary>
        /// Only features get a status overlay, chosen from their server state. Rows that are
        /// neither features nor task definitions get -1, which shows no overlay.
        /// </summary>
        private void ModelExplorerTreeList_GetSelectImage(object sender, GetSelectImageEventArgs e)
        {
            object row = e.Node.TreeList.GetRow(e.Node.Id);
            if (row is QuadriFeatureItem)
            {
                e.NodeImageIndex = GetSecondaryImageKeyForObject((row as QuadriFeatureItem).FeatureState);
            }
            else if (row is QuadriTaskDefinition)
            {
                TaskTypeDefinition taskTypeDef = Cyvovo.Novapoint.Novapoint.TaskPerformerRegistry.FindTaskTypeDefinition((row as QuadriTaskDefinition).TaskTypeTag);
            }
            else
            {
                e.NodeImageIndex = -1;
            }
        }

        /// <summary>
        /// Maps a server state to an index in additional_images. For example, ReservedForMe returns
        /// 1, which is StatusReserved. Proxy, Missing, Unknown and any unlisted state return -1, so
        /// no overlay is shown.
        /// </summary>
        private int GetSecondaryImageKeyForObject(QuadriItemServerState state)
        {
            switch (state)
            {
                case QuadriItemServerState.ReadOnly:
                    return m_statusReadonlyIndex;
                case QuadriItemServerState.ReservedForMe:
                    return m_statusReservedIndex;
                case QuadriItemServerState.ModifiedByMe:
                    return m_statusModifiedIndex;
                case QuadriItemServerState.NewForMe:
                    return m_statusNewIndex;
                case QuadriItemServerState.Proxy:
                case QuadriItemServerState.Missing:
                case QuadriItemServerState.Unknown:
                default:
                    return -1;
            }
        }

        private void OnNavigationTreeListGetCellValue(object sender, VirtualTreeGetCellValueInfo e)
        {
            // The Tree column shows each object's ToString. A project is shown as "Features"
            // instead.
            if(e.Column.FieldName == "Binder")
            {
                e.CellData = e.Node.ToString();
                if(e.Node is QuadriProject)
                {
                    e.CellData = "Features";
                }
            }
            else if(e.Column.FieldName == "Counter")
            {
                // Counters are filled only for binders, with their model count, and feature types,
                // with their InstanceCount. Other rows leave the cell empty.
                if (e.Node is Binder)
                {
                    // retrieve the children by getting the modelset, which already loads the children
                    Binder binder = e.Node as Binder;
                    ModelSet ms = binder;
                    e.CellData = ms.Models.Count;
                }
                if (e.Node is QuadriFeatureTypeItem)
                {
                    e.CellData = (e.Node as QuadriFeatureTypeItem).InstanceCount;
                }
            }
            else if (e.Column.FieldName == "Identifier")
            {
                // Features show their FeatureId, and task definitions show their TaskTypeID.
                if (e.Node is QuadriFeatureItem)
                {
                    e.CellData = (e.Node as QuadriFeatureItem).FeatureId;
                }
                if (e.Node is QuadriTaskDefinition)
                {
                    e.CellData = (e.Node as QuadriTaskDefinition).TaskTypeID;
                }
            }
        }
        /// <summary>
        /// This path loads children in unbound mode from node Tags. BeginUnboundLoad and
        /// EndUnboundLoad bracket the appends so they are applied together.
        /// </summary>
        private void treeList1_BeforeExpand(object sender, BeforeExpandEventArgs e)
        {
            this.BeginUnboundLoad();
            if (e.Node.Tag != null)
            {
                if (e.Node.Tag is Binder)
                {
                    LoadModels(e.Node);
                }
                if (e.Node.Tag is QuadriModel)
                {
                    LoadProjects(e.Node);
                }
            }
            this.EndUnboundLoad();
        }
        private void LoadProjects(TreeListNode modelNode)
        {
            // The project is appended with its ToString as the only cell value and itself as the
            // Tag. HasChildren shows an expand button only when the project has at least one task.
            TreeListNode projectNode = AppendNode(new object[] { (modelNode.Tag as QuadriModel).Project.ToString() }, modelNode, (modelNode.Tag as QuadriModel).Project);
            projectNode.HasChildren = (modelNode.Tag as QuadriModel).Project.GetTaskCount() > 0;
        }
        private void treeList1_AfterExpand(object sender, NodeEventArgs e)
        {
            // After expanding, the state icon changes to the binder image, unless the node shows
            // the feature type error image.
            if (e.Node.StateImageIndex != m_featuretypeerrorindex)
            {
                e.Node.StateImageIndex = m_binderIndex;
            }
        }

        private void treeList1_AfterCollapse(object sender, NodeEventArgs e)
        {
            // Collapsing deletes the loaded children, so a later expand loads them again through
            // treeList1_BeforeExpand.
            foreach (TreeListNode childnode in e.Node.Nodes)
            {
                this.DeleteNode(childnode);
            }
        }
        private void LoadModels(TreeListNode binderNode)
        {
            foreach (IModel model in (binderNode.Tag as Binder).Models)
            {
                // Each model becomes a child node, showing its Name, with the model itself as the
                // Tag.
                TreeListNode modelNode = AppendNode(new object[] { model.Name }, binderNode, model);
                // Set the HasChildren for Quadri models. This is necessary when there are multiple
                // models in the binder
                if (model is QuadriModel)
                {
                    // A Quadri model gets an expand button only when it has a project, which
                    // LoadProjects then appends.
                    modelNode.HasChildren = (model as QuadriModel).Project != null;
                }

            }
        }
        #endregion
    }
}
