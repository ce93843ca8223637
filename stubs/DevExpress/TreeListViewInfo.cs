// Stand-in for DevExpress XtraTreeList view information and menus: TreeListViewInfo with the
// on-screen rows (RowsInfo[node].Cells[i].Bounds), TreeListHitTest (a point for the context
// menu) and TreeListMenu (the items shown by TreeList.DoShowTreeListMenu).
using System.Collections.Generic;
using System.Drawing;
using DevExpress.Utils.Menu;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList.ViewInfo
{
    public class TreeListViewInfo
    {
        internal TreeListViewInfo(TreeList treeList)
        {
            RowsInfo = new TreeListRowsInfo(treeList);
        }

        public TreeListRowsInfo RowsInfo { get; }
    }

    public class TreeListRowsInfo
    {
        private readonly TreeList m_TreeList;

        internal TreeListRowsInfo(TreeList treeList)
        {
            m_TreeList = treeList;
        }

        /// <summary>The row of a node as laid out now; null when the node is not on screen.</summary>
        public RowInfo this[TreeListNode node] => m_TreeList.GetRowInfo(node);
    }

    public class RowInfo
    {
        internal RowInfo(Rectangle bounds, List<CellInfo> cells)
        {
            Bounds = bounds;
            Cells = cells;
        }

        public Rectangle Bounds { get; }

        /// <summary>One cell per visible column, in display order.</summary>
        public List<CellInfo> Cells { get; }
    }

    public class CellInfo
    {
        internal CellInfo(Rectangle bounds)
        {
            Bounds = bounds;
        }

        /// <summary>The data area of the cell (after indent, button and images in the tree column).</summary>
        public Rectangle Bounds { get; }
    }

    public class TreeListHitTest
    {
        public Point MousePoint { get; set; }
    }
}

namespace DevExpress.XtraTreeList.Menu
{
    public class TreeListMenu
    {
        public TreeListMenu(TreeList treeList)
        {
        }

        public DXMenuItemCollection Items { get; } = new DXMenuItemCollection();
    }
}
