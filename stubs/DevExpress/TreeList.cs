// Stand-in for DevExpress.XtraTreeList.TreeList, rebuilt small on WinForms: a tree in virtual
// mode. This part holds the data side (nodes asked for through VirtualTreeGetChildNodes and
// VirtualTreeGetCellValue, bound child lists, expand/collapse, focus and selection, sorting,
// the find filter and the column layout file); TreeList.View.cs paints and handles input.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;

namespace DevExpress.XtraTreeList
{
    /// <summary>
    /// A tree list in virtual mode. Setting DataSource (or ForceInitialize) asks
    /// VirtualTreeGetChildNodes once with e.Node = DataSource for the top level; a node's own
    /// children are asked, with e.Node = its row object, once the node is shown (its parent
    /// expanded), so it shows an expand button only when it has children. When e.Children is an
    /// IBindingList, its changes add and remove child nodes in place.
    /// </summary>
    public partial class TreeList : Control, ISupportInitialize
    {
        private readonly TreeListNode m_Root;
        private readonly Dictionary<int, TreeListNode> m_NodesById = new Dictionary<int, TreeListNode>();
        private List<TreeListColumn> m_VisibleColumns = new List<TreeListColumn>();
        private int m_NextNodeId;
        private object m_DataSource;
        private int m_InitCount;
        private int m_UpdateCount;
        private int m_SelectionLockCount;
        private bool m_SelectionChangedPending;
        private TreeListNode m_FocusedNode;
        private TreeListNode m_AnchorNode;
        private TreeListColumn m_FocusedColumn;
        private string m_FindFilterText = "";
        private string[] m_FindWords = new string[0];
        private object m_StateImageList;
        private object m_SelectImageList;
        private BorderStyles m_BorderStyle = BorderStyles.Simple;
        private ScrollVisibility m_VertScrollVisibility;
        private ToolTipController m_ToolTipController;

        public TreeList()
        {
            m_Root = new TreeListNode(this, -1, null, null) { ExpandedCore = true, ChildrenRequested = true };
            Columns = new TreeListColumnCollection(this);
            Selection = new TreeListSelection(this);
            NodesIterator = new TreeListNodesIterator(this);
            ViewInfo = new TreeListViewInfo(this);
            InitializeView();
        }

        public event VirtualTreeGetChildNodesEventHandler VirtualTreeGetChildNodes;
        public event VirtualTreeGetCellValueEventHandler VirtualTreeGetCellValue;
        public event EventHandler SelectionChanged;
        public event BeforeExpandEventHandler BeforeExpand;
        public event NodeEventHandler AfterExpand;
        public event BeforeCollapseEventHandler BeforeCollapse;
        public event NodeEventHandler AfterCollapse;
        public event FocusedNodeChangedEventHandler FocusedNodeChanged;
        public event CellValueChangedEventHandler CellValueChanged;
        public event EventHandler ShownEditor;
        public event RowClickEventHandler RowClick;
        public event GetStateImageEventHandler GetStateImage;
        public event GetSelectImageEventHandler GetSelectImage;
        public event CustomDrawNodeCellEventHandler CustomDrawNodeCell;
        public event CustomDrawNodeButtonEventHandler CustomDrawNodeButton;
        public event CustomRowFilterEventHandler CustomRowFilter;
        public event CustomColumnSortEventHandler CustomColumnSort;
        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public event DragObjectOverEventHandler DragObjectOver;

        /// <summary>The stand-in has no filter popups, so these are never raised.</summary>
        public event FilterPopupExcelDataEventHandler FilterPopupExcelData;
        public event FilterPopupCheckedListBoxEventHandler ShowFilterPopupCheckedListBox;

        public TreeListOptionsView OptionsView { get; } = new TreeListOptionsView();
        public TreeListOptionsFilter OptionsFilter { get; } = new TreeListOptionsFilter();
        public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
        public TreeListOptionsSelection OptionsSelection { get; } = new TreeListOptionsSelection();
        public TreeListOptionsMenu OptionsMenu { get; } = new TreeListOptionsMenu();
        public TreeListOptionsFind OptionsFind { get; } = new TreeListOptionsFind();
        public TreeListOptionsCustomization OptionsCustomization { get; } = new TreeListOptionsCustomization();
        public TreeListAppearanceCollection Appearance { get; } = new TreeListAppearanceCollection();

        public TreeListColumnCollection Columns { get; }
        public IReadOnlyList<TreeListColumn> VisibleColumns => m_VisibleColumns;
        public TreeListNodes Nodes => m_Root.Nodes;
        public TreeListSelection Selection { get; }
        public TreeListNodesIterator NodesIterator { get; }
        public TreeListViewInfo ViewInfo { get; }

        /// <summary>The number of nodes created so far (children are created as nodes expand).</summary>
        public int AllNodesCount => m_NodesById.Count;

        public int TreeLevelWidth { get; set; } = 18;

        /// <summary>Kept for the caller; column widths use each column's own MinWidth.</summary>
        public int MinWidth { get; set; } = 20;

        /// <summary>Children are always loaded when a node first expands; kept for the caller.</summary>
        public bool EnableDynamicLoading { get; set; }

        /// <summary>Columns fill the width (the first takes what is left), so there is no horizontal scrolling.</summary>
        public ScrollVisibility HorzScrollVisibility { get; set; }

        public ScrollVisibility VertScrollVisibility
        {
            get { return m_VertScrollVisibility; }
            set
            {
                m_VertScrollVisibility = value;
                OnStructureChanged();
            }
        }

        public BorderStyles BorderStyle
        {
            get { return m_BorderStyle; }
            set
            {
                m_BorderStyle = value;
                OnStructureChanged();
            }
        }

        /// <summary>An ImageCollection whose images GetStateImage indexes (the node icon).</summary>
        public object StateImageList
        {
            get { return m_StateImageList; }
            set
            {
                m_StateImageList = value;
                OnStructureChanged();
            }
        }

        /// <summary>An ImageCollection whose images GetSelectImage indexes (drawn after the state image).</summary>
        public object SelectImageList
        {
            get { return m_SelectImageList; }
            set
            {
                m_SelectImageList = value;
                OnStructureChanged();
            }
        }

        public ToolTipController ToolTipController
        {
            get { return m_ToolTipController; }
            set
            {
                m_ToolTipController?.Detach(this);
                m_ToolTipController = value;
                m_ToolTipController?.Attach(this);
            }
        }

        /// <summary>Mono has no Control.DeviceDpi: the tree answers it from its own graphics.</summary>
        public new int DeviceDpi
        {
            get
            {
                if (!IsHandleCreated)
                    return 96;
                using (Graphics graphics = CreateGraphics())
                {
                    return (int)Math.Round(graphics.DpiX);
                }
            }
        }

        /// <summary>Setting a data source clears the tree and asks for the top level again.</summary>
        public object DataSource
        {
            get { return m_DataSource; }
            set
            {
                ClearNodes();
                m_DataSource = value;
                m_Root.ChildrenRequested = value == null;
                if (m_InitCount == 0)
                    ForceInitialize();
            }
        }

        public void ForceInitialize()
        {
            if (!m_Root.ChildrenRequested)
                RequestChildren(m_Root);
        }

        void ISupportInitialize.BeginInit()
        {
            m_InitCount++;
        }

        void ISupportInitialize.EndInit()
        {
            if (m_InitCount > 0)
                m_InitCount--;
            if (m_InitCount == 0)
                ForceInitialize();
        }

        public void BeginUpdate()
        {
            m_UpdateCount++;
        }

        public void EndUpdate()
        {
            if (m_UpdateCount > 0)
                m_UpdateCount--;
            if (m_UpdateCount == 0)
                OnStructureChanged();
        }

        public void BeginUnboundLoad()
        {
            BeginUpdate();
        }

        public void EndUnboundLoad()
        {
            EndUpdate();
        }

        /// <summary>Removes every node; the top level is asked again only when DataSource is set.</summary>
        public void ClearNodes()
        {
            HideEditor(false);
            BeginSelection();
            foreach (TreeListNode node in m_Root.Nodes.Items)
                DetachNode(node);
            EndSelection();
            Unbind(m_Root);
            m_Root.Nodes.Items = new List<TreeListNode>();
            m_Root.ChildrenRequested = true;
            m_NextNodeId = 0;
            m_TopIndex = 0;
            OnStructureChanged();
        }

        /// <summary>The row object of a node (the item of the list given as e.Children).</summary>
        public object GetRow(int nodeId)
        {
            return m_NodesById.TryGetValue(nodeId, out TreeListNode node) ? node.Row : null;
        }

        /// <summary>Forgets the node's cell values, so they are asked again, and repaints it.</summary>
        public void RefreshNode(TreeListNode node)
        {
            if (node == null || node.TreeList != this)
                return;
            node.CellValues.Clear();
            node.Parent.Nodes.SortNeeded = true;
            OnStructureChanged();
        }

        public TreeListNode AppendNode(object nodeData, int parentNodeId)
        {
            // The stub keeps nodeData as the node's row object, and the node's cells are still
            // asked for through VirtualTreeGetCellValue. DevExpress, in unbound mode, takes an
            // array given as nodeData as the node's cell values.
            TreeListNode parent = parentNodeId < 0 ? m_Root : m_NodesById.TryGetValue(parentNodeId, out TreeListNode found) ? found : null;
            if (parent == null)
                return null;
            TreeListNode node = CreateNode(parent, nodeData);
            parent.Nodes.Items.Add(node);
            parent.Nodes.SortNeeded = true;
            OnNodesAdded(new List<TreeListNode> { node });
            OnStructureChanged();
            return node;
        }

        public void DeleteNode(TreeListNode node)
        {
            if (node == null || node.TreeList != this)
                return;
            BeginSelection();
            node.Parent.Nodes.Items.Remove(node);
            DetachNode(node);
            EndSelection();
            OnStructureChanged();
        }

        /// <summary>Expands every node, loading all children of the tree.</summary>
        public virtual void ExpandAll()
        {
            BeginUpdate();
            try
            {
                foreach (TreeListNode node in NodesIterator.All)
                    node.Expanded = true;
            }
            finally
            {
                EndUpdate();
            }
        }

        protected virtual void OnAfterAddingNode(TreeListNode node)
        {
        }

        #region Virtual data

        private void RequestChildren(TreeListNode owner)
        {
            owner.ChildrenRequested = true;
            var e = new VirtualTreeGetChildNodesInfo(owner.IsRoot ? m_DataSource : owner.Row);
            VirtualTreeGetChildNodes?.Invoke(this, e);
            if (owner.TreeList != this)
                return;
            Unbind(owner);
            owner.ChildList = e.Children;
            if (e.Children is IBindingList bindingList)
            {
                owner.ListChangedHandler = (sender, args) => OnChildListChanged(owner, args);
                bindingList.ListChanged += owner.ListChangedHandler;
            }
            SyncChildren(owner);
        }

        private void OnChildListChanged(TreeListNode owner, ListChangedEventArgs e)
        {
            if (owner.TreeList != this)
                return;
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                foreach (TreeListNode child in owner.Nodes.Items)
                    child.CellValues.Clear();
                owner.Nodes.SortNeeded = true;
                OnStructureChanged();
            }
            else if (e.ListChangedType == ListChangedType.ItemAdded || e.ListChangedType == ListChangedType.ItemDeleted
                || e.ListChangedType == ListChangedType.ItemMoved || e.ListChangedType == ListChangedType.Reset)
            {
                SyncChildren(owner);
            }
        }

        /// <summary>
        /// Makes the owner's child nodes follow its list: nodes are kept for row objects still in
        /// the list (by reference), created for new ones and removed for the rest. The whole list
        /// is compared, so one notification after several silent changes is enough.
        /// </summary>
        private void SyncChildren(TreeListNode owner)
        {
            var oldNodes = new Dictionary<object, TreeListNode>(ReferenceComparer.Instance);
            foreach (TreeListNode node in owner.Nodes.Items)
            {
                if (node.Row != null && !oldNodes.ContainsKey(node.Row))
                    oldNodes.Add(node.Row, node);
            }

            var items = new List<TreeListNode>();
            var created = new List<TreeListNode>();
            foreach (object row in owner.ChildList ?? new object[0])
            {
                if (row == null)
                    continue;
                if (oldNodes.TryGetValue(row, out TreeListNode node))
                {
                    oldNodes.Remove(row);
                }
                else
                {
                    node = CreateNode(owner, row);
                    created.Add(node);
                }
                items.Add(node);
            }

            var kept = new HashSet<TreeListNode>(items);
            BeginSelection();
            foreach (TreeListNode node in owner.Nodes.Items)
            {
                if (!kept.Contains(node))
                    DetachNode(node);
            }
            owner.Nodes.Items = items;
            owner.Nodes.SortNeeded = true;
            EndSelection();
            OnNodesAdded(created);
            if (owner.ExpandedCore)
                RequestChildren(created);
            OnStructureChanged();
        }

        /// <summary>Asks for the children of shown nodes that have not been asked yet.</summary>
        private void RequestChildren(IEnumerable<TreeListNode> shownNodes)
        {
            foreach (TreeListNode node in shownNodes.ToList())
            {
                if (node.TreeList == this && !node.ChildrenRequested)
                    RequestChildren(node);
            }
        }

        private TreeListNode CreateNode(TreeListNode parent, object row)
        {
            var node = new TreeListNode(this, m_NextNodeId++, parent, row);
            m_NodesById.Add(node.Id, node);
            return node;
        }

        private void OnNodesAdded(List<TreeListNode> nodes)
        {
            foreach (TreeListNode node in nodes)
            {
                if (m_FindWords.Length > 0 && FilterSubtree(node))
                {
                    for (TreeListNode parent = node.Parent; !parent.IsRoot; parent = parent.Parent)
                        parent.SetVisibleCore(true);
                }
            }
            // OnAfterAddingNode overrides may BeginInvoke on the tree, which needs a window
            // handle even while the tree is not shown yet.
            if (nodes.Count > 0 && !IsHandleCreated && !IsDisposed)
                CreateHandle();
            foreach (TreeListNode node in nodes)
            {
                if (node.TreeList == this)
                    OnAfterAddingNode(node);
            }
        }

        /// <summary>Removes a node and its subtree from the tree's bookkeeping.</summary>
        private void DetachNode(TreeListNode node)
        {
            foreach (TreeListNode child in node.Nodes.Items)
                DetachNode(child);
            Unbind(node);
            m_NodesById.Remove(node.Id);
            node.TreeList = null;
            Selection.Remove(node);
            if (node == m_EditorNode)
                HideEditor(false);
            if (node == m_AnchorNode)
                m_AnchorNode = null;
            if (node == m_FocusedNode)
                SetFocusedNodeCore(null, false);
        }

        private void Unbind(TreeListNode owner)
        {
            if (owner.ChildList is IBindingList bindingList && owner.ListChangedHandler != null)
                bindingList.ListChanged -= owner.ListChangedHandler;
            owner.ChildList = null;
            owner.ListChangedHandler = null;
        }

        private object GetCellValue(TreeListNode node, TreeListColumn column)
        {
            if (!node.CellValues.TryGetValue(column, out object value))
            {
                var e = new VirtualTreeGetCellValueInfo(node.Row, column);
                VirtualTreeGetCellValue?.Invoke(this, e);
                value = e.CellData;
                node.CellValues[column] = value;
            }
            return value;
        }

        internal string GetDisplayText(TreeListNode node, TreeListColumn column)
        {
            if (column == null || node.TreeList != this)
                return "";
            return Convert.ToString(GetCellValue(node, column), CultureInfo.CurrentCulture);
        }

        internal TreeListColumn FindColumn(object column)
        {
            if (column is TreeListColumn treeListColumn)
                return treeListColumn;
            if (column is string fieldName)
                return Columns[fieldName];
            if (column is int index && index >= 0 && index < Columns.Count)
                return Columns[index];
            return null;
        }

        #endregion

        #region Expand and collapse

        internal void SetExpanded(TreeListNode node, bool expand)
        {
            if (node.TreeList != this || node.IsRoot || node.ExpandedCore == expand)
                return;
            CloseEditor();
            if (expand)
            {
                if (!node.ChildrenRequested)
                    RequestChildren(node);
                if (node.TreeList != this || node.Nodes.Count == 0)
                {
                    OnStructureChanged();
                    return;
                }
                BeforeExpand?.Invoke(this, new BeforeExpandEventArgs(node));
                node.ExpandedCore = true;
                RequestChildren(node.Nodes.Items);
                OnStructureChanged();
                AfterExpand?.Invoke(this, new NodeEventArgs(node));
            }
            else
            {
                BeforeCollapse?.Invoke(this, new BeforeCollapseEventArgs(node));
                node.ExpandedCore = false;
                if (m_FocusedNode != null && IsDescendant(m_FocusedNode, node))
                    SetFocusedNodeCore(node, true);
                OnStructureChanged();
                AfterCollapse?.Invoke(this, new NodeEventArgs(node));
            }
        }

        private static bool IsDescendant(TreeListNode node, TreeListNode ancestor)
        {
            for (TreeListNode parent = node.Parent; parent != null; parent = parent.Parent)
            {
                if (parent == ancestor)
                    return true;
            }
            return false;
        }

        #endregion

        #region Focus and selection

        public TreeListNode FocusedNode
        {
            get { return m_FocusedNode; }
            set { SetFocusedNodeCore(value, true); }
        }

        public TreeListColumn FocusedColumn
        {
            get { return m_FocusedColumn; }
            set
            {
                m_FocusedColumn = value;
                RequestRepaint();
            }
        }

        /// <summary>Focuses the node and makes it the only selected node.</summary>
        public void SetFocusedNode(TreeListNode node)
        {
            SetFocusedNodeCore(node, true);
        }

        public void ClearFocusedColumn()
        {
            FocusedColumn = null;
        }

        public void SelectNode(TreeListNode node)
        {
            Selection.Add(node);
        }

        public void ClearSelection()
        {
            Selection.Set(Enumerable.Empty<TreeListNode>());
        }

        /// <summary>Selection changes between BeginSelection and EndSelection raise SelectionChanged once.</summary>
        public void BeginSelection()
        {
            m_SelectionLockCount++;
        }

        public void EndSelection()
        {
            if (m_SelectionLockCount > 0)
                m_SelectionLockCount--;
            if (m_SelectionLockCount == 0 && m_SelectionChangedPending)
            {
                m_SelectionChangedPending = false;
                OnSelectionChanged();
            }
        }

        internal void OnSelectionChanged()
        {
            if (m_SelectionLockCount > 0)
            {
                m_SelectionChangedPending = true;
                return;
            }
            RequestRepaint();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void SetFocusedNodeCore(TreeListNode node, bool select)
        {
            if (node != null && node.TreeList != this)
                return;
            if (node != m_FocusedNode)
            {
                CloseEditor();
                m_FocusedNode = node;
                if (node != null)
                    EnsureRowVisible(node);
                RequestRepaint();
                FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(node));
            }
            if (select && node != null && node.TreeList == this)
            {
                m_AnchorNode = node;
                Selection.Set(new[] { node });
            }
        }

        #endregion

        #region Sorting

        /// <summary>
        /// Orders siblings by the first column with a SortOrder: through CustomColumnSort when its
        /// SortMode is Custom, otherwise by cell value. Equal nodes keep their list order.
        /// </summary>
        internal List<TreeListNode> Sort(List<TreeListNode> nodes)
        {
            // Only one column sorts: the first in the collection that has a SortOrder, whatever
            // its SortIndex. DevExpress sorts by every sorted column, in SortIndex order.
            TreeListColumn column = Columns.FirstOrDefault(c => c.SortOrder != SortOrder.None);
            if (column == null || nodes.Count < 2)
                return nodes;
            int sign = column.SortOrder == SortOrder.Descending ? -1 : 1;
            Comparer<TreeListNode> comparer = Comparer<TreeListNode>.Create((node1, node2) => sign * CompareNodes(column, node1, node2));
            return nodes.OrderBy(node => node, comparer).ToList();
        }

        private int CompareNodes(TreeListColumn column, TreeListNode node1, TreeListNode node2)
        {
            if (column.SortMode == ColumnSortMode.Custom)
            {
                var e = new CustomColumnSortEventArgs(node1, node2);
                CustomColumnSort?.Invoke(this, e);
                return e.Result;
            }
            object value1 = GetCellValue(node1, column);
            object value2 = GetCellValue(node2, column);
            if (value1 is IComparable comparable && value2 != null && value1.GetType() == value2.GetType())
                return comparable.CompareTo(value2);
            return string.Compare(Convert.ToString(value1), Convert.ToString(value2), StringComparison.CurrentCulture);
        }

        internal void OnSortChanged()
        {
            m_Root.Nodes.SortNeeded = true;
            foreach (TreeListNode node in m_NodesById.Values)
                node.Nodes.SortNeeded = true;
            OnStructureChanged();
        }

        #endregion

        #region Find filter

        /// <summary>
        /// With OptionsFind.Behavior = Filter, only nodes whose visible cells contain every word of
        /// the text ("quoted phrases" count as one word) are shown, with their ancestors.
        /// CustomRowFilter can override the decision per node. An empty text shows all nodes.
        /// </summary>
        public string FindFilterText
        {
            get { return m_FindFilterText; }
            set
            {
                m_FindFilterText = value ?? "";
                m_FindWords = OptionsFind.Behavior == FindPanelBehavior.Filter ? SplitWords(m_FindFilterText) : new string[0];
                foreach (TreeListNode node in m_Root.Nodes.Items)
                    FilterSubtree(node);
                OnStructureChanged();
            }
        }

        /// <summary>Sets the visibility of a subtree; returns whether the node stays visible.</summary>
        private bool FilterSubtree(TreeListNode node)
        {
            bool childVisible = false;
            foreach (TreeListNode child in node.Nodes.Items)
                childVisible |= FilterSubtree(child);
            bool visible = childVisible || FitsFindFilter(node);
            node.SetVisibleCore(visible);
            return visible;
        }

        private bool FitsFindFilter(TreeListNode node)
        {
            if (m_FindWords.Length == 0)
                return true;
            bool fit = m_FindWords.All(word => m_VisibleColumns.Any(column =>
                GetDisplayText(node, column).IndexOf(word, StringComparison.CurrentCultureIgnoreCase) >= 0));
            var e = new CustomRowFilterEventArgs(node.Row, fit);
            CustomRowFilter?.Invoke(this, e);
            return e.Handled ? e.Visible : fit;
        }

        /// <summary>
        /// Only whitespace and double quotes are syntax here. A leading + or - or a column-name
        /// prefix stays part of the word, while the DevExpress find panel reads these as search
        /// operators.
        /// </summary>
        private static string[] SplitWords(string text)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false;
            foreach (char c in text + " ")
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (word.Length > 0)
                        words.Add(word.ToString());
                    word.Clear();
                }
                else
                {
                    word.Append(c);
                }
            }
            if (word.Length > 0)
                words.Add(word.ToString());
            return words.ToArray();
        }

        #endregion

        #region Columns and layout file

        /// <summary>Renumbers the visible columns 0..n-1 in display order.</summary>
        internal void OnColumnsChanged()
        {
            m_VisibleColumns = Columns.Where(column => column.Visible).OrderBy(column => column.VisibleIndex).ToList();
            for (int i = 0; i < m_VisibleColumns.Count; i++)
                m_VisibleColumns[i].SetVisibleIndex(i);
            OnStructureChanged();
        }

        /// <summary>Writes width and visible index of each column: &lt;TreeListLayout&gt;&lt;Column .../&gt;.</summary>
        public void SaveLayoutToXml(string xmlFile)
        {
            var document = new XmlDocument();
            XmlElement root = document.CreateElement("TreeListLayout");
            document.AppendChild(root);
            foreach (TreeListColumn column in Columns)
            {
                XmlElement element = document.CreateElement("Column");
                element.SetAttribute("FieldName", column.FieldName);
                element.SetAttribute("Width", column.Width.ToString(CultureInfo.InvariantCulture));
                element.SetAttribute("VisibleIndex", column.VisibleIndex.ToString(CultureInfo.InvariantCulture));
                root.AppendChild(element);
            }
            document.Save(xmlFile);
        }

        /// <summary>Applies a file written by SaveLayoutToXml to the columns with the same field names.</summary>
        public void RestoreLayoutFromXml(string xmlFile)
        {
            // The file holds only each column's field name, width and visible index. DevExpress
            // writes and reads its own fuller layout format, which has no Column elements of this
            // shape, so a layout file saved by the library applies nothing here.
            var document = new XmlDocument();
            try
            {
                document.Load(xmlFile);
            }
            catch (XmlException)
            {
                return;
            }
            // The visible indices are set after every width, since setting a width renumbers them.
            var visibleIndices = new Dictionary<TreeListColumn, int>();
            foreach (XmlElement element in document.DocumentElement.SelectNodes("Column"))
            {
                TreeListColumn column = Columns[element.GetAttribute("FieldName")];
                if (column == null)
                    continue;
                if (int.TryParse(element.GetAttribute("Width"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int width))
                    column.Width = width;
                if (int.TryParse(element.GetAttribute("VisibleIndex"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int visibleIndex))
                    visibleIndices[column] = visibleIndex < 0 ? -1 : visibleIndex;
            }
            foreach (KeyValuePair<TreeListColumn, int> visibleIndex in visibleIndices)
                visibleIndex.Key.SetVisibleIndex(visibleIndex.Value);
            OnColumnsChanged();
        }

        #endregion

        /// <summary>Compares row objects by reference (business nodes may override Equals).</summary>
        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
