// Stand-in for DevExpress XtraTreeList columns: TreeListColumn with its options and the Columns
// collection of the TreeList; also ColumnSortMode (DevExpress.XtraGrid) and UnboundColumnType
// (DevExpress.XtraTreeList.Data). A column is shown when its VisibleIndex is 0 or more.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraTreeList.Data;

namespace DevExpress.XtraGrid
{
    public enum ColumnSortMode
    {
        /// <summary>
        /// Only Default and Custom exist in this stub, while the DevExpress enum also offers Value
        /// and DisplayText.
        /// </summary>
        Default,
        Custom
    }
}

namespace DevExpress.XtraTreeList.Data
{
    public enum UnboundColumnType
    {
        /// <summary>
        /// Only Bound, Integer and DateTime exist in this stub, while the DevExpress enum also has
        /// Decimal, String, Boolean and Object.
        /// </summary>
        Bound,
        Integer,
        DateTime
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    public enum AutoFilterCondition
    {
        /// <summary>
        /// The DevExpress enum offers more filter conditions, such as BeginsWith and EndsWith, than
        /// these four.
        /// </summary>
        Default,
        Like,
        Equals,
        Contains
    }

    public class TreeListOptionsColumn
    {
        public bool AllowMoveToCustomizationForm { get; set; } = true;
        public bool AllowMove { get; set; } = true;
        public bool AllowEdit { get; set; } = true;
        public bool AllowSize { get; set; } = true;
        public bool AllowSort { get; set; } = true;
    }

    public class TreeListOptionsColumnFilter
    {
        public bool AllowFilter { get; set; } = true;
        public FilterPopupMode FilterPopupMode { get; set; }
        public AutoFilterCondition AutoFilterCondition { get; set; }
    }

    public class TreeListColumn
    {
        private int m_VisibleIndex = -1;
        private int m_Width = 75;
        private SortOrder m_SortOrder;

        public string Caption { get; set; } = "";
        public string FieldName { get; set; } = "";
        public int MinWidth { get; set; } = 20;
        public ColumnSortMode SortMode { get; set; }
        public UnboundColumnType UnboundType { get; set; }
        public TreeListOptionsColumn OptionsColumn { get; } = new TreeListOptionsColumn();
        public TreeListOptionsColumnFilter OptionsFilter { get; } = new TreeListOptionsColumnFilter();
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();

        internal TreeList TreeList { get; set; }

        public int VisibleIndex
        {
            get { return m_VisibleIndex; }
            set
            {
                m_VisibleIndex = value < 0 ? -1 : value;
                TreeList?.OnColumnsChanged();
            }
        }

        public bool Visible
        {
            get { return m_VisibleIndex >= 0; }
            set
            {
                if (value != Visible)
                    VisibleIndex = value ? int.MaxValue : -1;
            }
        }

        public int Width
        {
            get { return m_Width; }
            set
            {
                m_Width = value;
                TreeList?.OnColumnsChanged();
            }
        }

        public SortOrder SortOrder
        {
            get { return m_SortOrder; }
            set
            {
                m_SortOrder = value;
                TreeList?.OnSortChanged();
            }
        }

        /// <summary>Sets the index without a layout pass (used when visible indexes are renumbered).</summary>
        internal void SetVisibleIndex(int index)
        {
            m_VisibleIndex = index;
        }
    }

    public class TreeListColumnCollection : IEnumerable<TreeListColumn>
    {
        private readonly TreeList m_TreeList;
        private readonly List<TreeListColumn> m_Columns = new List<TreeListColumn>();

        internal TreeListColumnCollection(TreeList treeList)
        {
            m_TreeList = treeList;
        }

        public int Count => m_Columns.Count;

        public TreeListColumn this[int index] => m_Columns[index];

        /// <summary>The column with the given field name, or null.</summary>
        public TreeListColumn this[string fieldName] => m_Columns.FirstOrDefault(column => column.FieldName == fieldName);

        public void Add(TreeListColumn column)
        {
            AddRange(new[] { column });
        }

        public void AddRange(TreeListColumn[] columns)
        {
            foreach (TreeListColumn column in columns)
            {
                column.TreeList = m_TreeList;
                m_Columns.Add(column);
            }
            m_TreeList.OnColumnsChanged();
            m_TreeList.OnSortChanged();
        }

        public IEnumerator<TreeListColumn> GetEnumerator()
        {
            return m_Columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
