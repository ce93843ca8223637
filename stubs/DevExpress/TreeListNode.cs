// Stand-in for DevExpress XtraTreeList nodes: TreeListNode (one row of the tree, holding the row
// object of the virtual data), the TreeListNodes collection, the NodesIterator and the
// TreeListSelection. Nodes are created by the TreeList only.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode
    {
        private bool m_Visible = true;

        internal TreeListNode(TreeList treeList, int id, TreeListNode parent, object row)
        {
            TreeList = treeList;
            Id = id;
            Parent = parent;
            Row = row;
            Nodes = new TreeListNodes(this);
        }

        public int Id { get; }

        /// <summary>The owning tree; null once the node has been removed from it.</summary>
        public TreeList TreeList { get; internal set; }

        /// <summary>The parent node; null for nodes on the top level.</summary>
        public TreeListNode ParentNode => Parent != null && Parent.IsRoot ? null : Parent;

        public TreeListNodes Nodes { get; }

        public bool Expanded
        {
            get { return ExpandedCore; }
            set { TreeList?.SetExpanded(this, value); }
        }

        public bool Visible
        {
            get { return m_Visible; }
            set
            {
                if (m_Visible == value)
                    return;
                m_Visible = value;
                TreeList?.OnStructureChanged();
            }
        }

        internal TreeListNode Parent { get; }
        internal object Row { get; }
        internal bool IsRoot => Id < 0;
        internal bool ExpandedCore { get; set; }
        internal bool ChildrenRequested { get; set; }
        internal IList ChildList { get; set; }
        internal ListChangedEventHandler ListChangedHandler { get; set; }
        internal Dictionary<TreeListColumn, object> CellValues { get; } = new Dictionary<TreeListColumn, object>();
        internal int Level => Parent == null || Parent.IsRoot ? 0 : Parent.Level + 1;

        /// <summary>Shown while the children are unknown, and while there are visible children.</summary>
        internal bool HasButton => !ChildrenRequested || Nodes.Items.Any(child => child.m_Visible);

        internal void SetVisibleCore(bool visible)
        {
            m_Visible = visible;
        }

        /// <summary>
        /// The display text of a cell. The column is given as a TreeListColumn, a field name or an
        /// index into the tree's Columns.
        /// </summary>
        public string GetDisplayText(object column)
        {
            return TreeList?.GetDisplayText(this, TreeList.FindColumn(column)) ?? "";
        }

        public void Expand()
        {
            Expanded = true;
        }

        /// <summary>Expands the node; there is no animation, so the flag is ignored.</summary>
        public void Expand(bool animate)
        {
            Expanded = true;
        }

        public void Collapse()
        {
            Expanded = false;
        }

        public void Collapse(bool animate)
        {
            Expanded = false;
        }
    }

    /// <summary>The child nodes of a node, kept in the order of the tree's sort column.</summary>
    public class TreeListNodes : IEnumerable<TreeListNode>
    {
        private readonly TreeListNode m_Owner;

        internal TreeListNodes(TreeListNode owner)
        {
            m_Owner = owner;
        }

        public int Count => Items.Count;

        public TreeListNode this[int index]
        {
            get
            {
                EnsureSorted();
                return Items[index];
            }
        }

        internal List<TreeListNode> Items { get; set; } = new List<TreeListNode>();
        internal bool SortNeeded { get; set; }

        internal void EnsureSorted()
        {
            if (!SortNeeded)
                return;
            SortNeeded = false;
            Items = m_Owner.TreeList?.Sort(Items) ?? Items;
        }

        /// <summary>Enumerates a copy, so handlers may change the tree while it is walked.</summary>
        public IEnumerator<TreeListNode> GetEnumerator()
        {
            EnsureSorted();
            return Items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class TreeListNodesIterator
    {
        private readonly TreeList m_TreeList;

        internal TreeListNodesIterator(TreeList treeList)
        {
            m_TreeList = treeList;
        }

        /// <summary>
        /// Every node of the tree, parents before children. Children that appear while the walk
        /// runs (a node expanded by the caller) are visited too.
        /// </summary>
        public IEnumerable<TreeListNode> All => Walk(m_TreeList.Nodes);

        private static IEnumerable<TreeListNode> Walk(TreeListNodes nodes)
        {
            nodes.EnsureSorted();
            List<TreeListNode> items = nodes.Items;
            for (int i = 0; i < items.Count; i++)
            {
                TreeListNode node = items[i];
                yield return node;
                foreach (TreeListNode child in Walk(node.Nodes))
                    yield return child;
            }
        }
    }
}

namespace DevExpress.XtraTreeList
{
    /// <summary>The selected nodes. Changes raise the tree's SelectionChanged.</summary>
    public class TreeListSelection : IEnumerable<TreeListNode>
    {
        private readonly TreeList m_TreeList;
        private readonly List<TreeListNode> m_Nodes = new List<TreeListNode>();

        internal TreeListSelection(TreeList treeList)
        {
            m_TreeList = treeList;
        }

        public int Count => m_Nodes.Count;

        public TreeListNode this[int index] => m_Nodes[index];

        public bool Contains(TreeListNode node)
        {
            return m_Nodes.Contains(node);
        }

        public void Add(TreeListNode node)
        {
            if (node == null || node.TreeList != m_TreeList || m_Nodes.Contains(node))
                return;
            if (!m_TreeList.OptionsSelection.MultiSelect)
                m_Nodes.Clear();
            m_Nodes.Add(node);
            m_TreeList.OnSelectionChanged();
        }

        internal void Remove(TreeListNode node)
        {
            if (m_Nodes.Remove(node))
                m_TreeList.OnSelectionChanged();
        }

        internal void Set(IEnumerable<TreeListNode> nodes)
        {
            List<TreeListNode> newNodes = nodes.Where(node => node != null).Distinct().ToList();
            if (newNodes.SequenceEqual(m_Nodes))
                return;
            m_Nodes.Clear();
            m_Nodes.AddRange(newNodes);
            m_TreeList.OnSelectionChanged();
        }

        public IEnumerator<TreeListNode> GetEnumerator()
        {
            return m_Nodes.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
