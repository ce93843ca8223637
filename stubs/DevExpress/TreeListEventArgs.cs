// Stand-in for DevExpress XtraTreeList: the event arguments, event handler delegates, hit
// information and enumerations the Model Explorer uses with its TreeList.
using System;
using System.Collections;
using System.Drawing;
using DevExpress.Utils;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Menu;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
    public enum ScrollVisibility
    {
        Auto,
        Always,
        Never
    }

    public enum FindPanelBehavior
    {
        Default,
        Filter,
        Search
    }

    public enum FilterMode
    {
        Default,
        FindNode
    }

    public enum TreeListMultiSelectMode
    {
        RowSelect,
        CellSelect
    }

    public enum DrawFocusRectStyle
    {
        None,
        RowFocus,
        CellFocus
    }

    /// <summary>Both open the editor when the already focused row is clicked (on mouse up).</summary>
    public enum TreeListEditorShowMode
    {
        Default,
        MouseUp
    }

    public enum FilterPopupMode
    {
        Default,
        DateSmart
    }

    /// <summary>What lies under a point of the tree list (see TreeList.CalcHitInfo).</summary>
    public enum HitInfoType
    {
        None,
        Empty,
        ColumnPanel,
        ColumnEdge,
        Button,
        StateImage,
        SelectImage,
        Cell
    }

    public class TreeListHitInfo
    {
        public TreeListNode Node { get; internal set; }
        public TreeListColumn Column { get; internal set; }
        public HitInfoType HitInfoType { get; internal set; }
    }

    /// <summary>
    /// Asks for the children of a row object in virtual mode. For the first (root) request Node
    /// is the tree's DataSource, afterwards it is the row object of the node being expanded.
    /// </summary>
    public class VirtualTreeGetChildNodesInfo
    {
        public VirtualTreeGetChildNodesInfo(object node)
        {
            Node = node;
        }

        public object Node { get; }
        public IList Children { get; set; }
    }

    public class VirtualTreeGetCellValueInfo
    {
        public VirtualTreeGetCellValueInfo(object node, TreeListColumn column)
        {
            Node = node;
            Column = column;
        }

        public object Node { get; }
        public TreeListColumn Column { get; }
        public object CellData { get; set; }
    }

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(TreeListNode node)
        {
            Node = node;
        }

        public TreeListNode Node { get; }
    }

    public class BeforeExpandEventArgs : NodeEventArgs
    {
        public BeforeExpandEventArgs(TreeListNode node) : base(node)
        {
        }
    }

    public class BeforeCollapseEventArgs : NodeEventArgs
    {
        public BeforeCollapseEventArgs(TreeListNode node) : base(node)
        {
        }
    }

    public class FocusedNodeChangedEventArgs : NodeEventArgs
    {
        public FocusedNodeChangedEventArgs(TreeListNode node) : base(node)
        {
        }
    }

    public class RowClickEventArgs : NodeEventArgs
    {
        public RowClickEventArgs(TreeListNode node) : base(node)
        {
        }
    }

    public class CellValueChangedEventArgs : NodeEventArgs
    {
        public CellValueChangedEventArgs(TreeListNode node, object value) : base(node)
        {
            Value = value;
        }

        public object Value { get; }
    }

    /// <summary>Asks for an image index of a node; -1 shows no image.</summary>
    public class GetStateImageEventArgs : NodeEventArgs
    {
        public GetStateImageEventArgs(TreeListNode node) : base(node)
        {
        }

        public int NodeImageIndex { get; set; } = -1;
    }

    public class GetSelectImageEventArgs : GetStateImageEventArgs
    {
        public GetSelectImageEventArgs(TreeListNode node) : base(node)
        {
        }
    }

    /// <summary>Lets the handler change how one cell is painted (colour and font style).</summary>
    public class CustomDrawNodeCellEventArgs : NodeEventArgs
    {
        public CustomDrawNodeCellEventArgs(TreeListNode node, AppearanceObject appearance) : base(node)
        {
            Appearance = appearance;
        }

        public AppearanceObject Appearance { get; }
    }

    /// <summary>Raised before an expand button is painted; Handled skips the default painting.</summary>
    public class CustomDrawNodeButtonEventArgs : NodeEventArgs
    {
        public CustomDrawNodeButtonEventArgs(TreeListNode node) : base(node)
        {
        }

        public bool Handled { get; set; }
    }

    /// <summary>The stand-in has no filter popups: this is never raised.</summary>
    public class FilterPopupExcelDataEventArgs : EventArgs
    {
        private FilterPopupExcelDataEventArgs()
        {
        }

        public TreeListColumn Column { get; }

        public void AddFilter(string text, string criteria, bool isDefault)
        {
        }
    }

    public class FilterPopupCheckedListBoxEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raised for each node while the find filter is applied. IsFitDefaultFilter tells whether the
    /// node's text matches; a handler that sets Handled decides visibility through Visible.
    /// </summary>
    public class CustomRowFilterEventArgs : EventArgs
    {
        public CustomRowFilterEventArgs(object row, bool isFitDefaultFilter)
        {
            Row = row;
            IsFitDefaultFilter = isFitDefaultFilter;
            Visible = isFitDefaultFilter;
        }

        public object Row { get; }
        public bool IsFitDefaultFilter { get; }
        public bool Visible { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>Raised before the context menu opens; items added to Menu.Items are shown at Point.</summary>
    public class PopupMenuShowingEventArgs : EventArgs
    {
        public PopupMenuShowingEventArgs(TreeListMenu menu, Point point)
        {
            Menu = menu;
            Point = point;
        }

        public TreeListMenu Menu { get; }
        public Point Point { get; }
    }

    /// <summary>Compares two sibling rows for a column whose SortMode is Custom.</summary>
    public class CustomColumnSortEventArgs : EventArgs
    {
        public CustomColumnSortEventArgs(TreeListNode node1, TreeListNode node2)
        {
            Node1 = node1;
            Node2 = node2;
        }

        public TreeListNode Node1 { get; }
        public TreeListNode Node2 { get; }
        public object RowObject1 => Node1.Row;
        public object RowObject2 => Node2.Row;
        public int Result { get; set; }
    }

    /// <summary>Where dragged rows would be dropped: Index is the insert position among the target's siblings.</summary>
    public class DragObjectDropInfo
    {
        public int Index { get; internal set; }
        public bool Valid { get; set; } = true;
    }

    public class DragObjectOverEventArgs : EventArgs
    {
        public DragObjectOverEventArgs(DragObjectDropInfo dropInfo)
        {
            DropInfo = dropInfo;
        }

        public DragObjectDropInfo DropInfo { get; }
    }

    public delegate void VirtualTreeGetChildNodesEventHandler(object sender, VirtualTreeGetChildNodesInfo e);
    public delegate void VirtualTreeGetCellValueEventHandler(object sender, VirtualTreeGetCellValueInfo e);
    public delegate void NodeEventHandler(object sender, NodeEventArgs e);
    public delegate void BeforeExpandEventHandler(object sender, BeforeExpandEventArgs e);
    public delegate void BeforeCollapseEventHandler(object sender, BeforeCollapseEventArgs e);
    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);
    public delegate void RowClickEventHandler(object sender, RowClickEventArgs e);
    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
    public delegate void GetStateImageEventHandler(object sender, GetStateImageEventArgs e);
    public delegate void GetSelectImageEventHandler(object sender, GetSelectImageEventArgs e);
    public delegate void CustomDrawNodeCellEventHandler(object sender, CustomDrawNodeCellEventArgs e);
    public delegate void CustomDrawNodeButtonEventHandler(object sender, CustomDrawNodeButtonEventArgs e);
    public delegate void FilterPopupExcelDataEventHandler(object sender, FilterPopupExcelDataEventArgs e);
    public delegate void FilterPopupCheckedListBoxEventHandler(object sender, FilterPopupCheckedListBoxEventArgs e);
    public delegate void CustomRowFilterEventHandler(object sender, CustomRowFilterEventArgs e);
    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);
    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);
    public delegate void DragObjectOverEventHandler(object sender, DragObjectOverEventArgs e);
}
