// Stand-in for DevExpress XtraTreeList: the option groups and the appearance collection of the
// TreeList, with the settings the Model Explorer makes. The TreeList stand-in reads the ones it
// acts on (columns/lines/focus rectangle, multi-select, editing, find filter).
using System.Drawing;
using DevExpress.Utils;

namespace DevExpress.XtraTreeList
{
    public class TreeListOptionsView
    {
        public bool ShowColumns { get; set; } = true;
        public bool ShowHorzLines { get; set; } = true;
        public bool ShowVertLines { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
        public DrawFocusRectStyle FocusRectStyle { get; set; } = DrawFocusRectStyle.RowFocus;
    }

    public class TreeListOptionsFilter
    {
        public DefaultBoolean AllowAutoFilterConditionChange { get; set; }
        public bool ExpandNodesOnFiltering { get; set; }
        public FilterMode FilterMode { get; set; }
    }

    public class TreeListOptionsBehavior
    {
        public TreeListEditorShowMode EditorShowMode { get; set; }
        public bool Editable { get; set; } = true;
    }

    public class TreeListOptionsSelection
    {
        public bool MultiSelect { get; set; }
        public TreeListMultiSelectMode MultiSelectMode { get; set; }
    }

    public class TreeListOptionsMenu
    {
        public bool ShowExpandCollapseItems { get; set; } = true;
        public bool ShowAutoFilterRowItem { get; set; } = true;
    }

    public class TreeListOptionsFind
    {
        public FindPanelBehavior Behavior { get; set; } = FindPanelBehavior.Filter;
        public bool AllowFindPanel { get; set; }
    }

    public class TreeListOptionsCustomization
    {
        public DefaultBoolean UseAdvancedCustomizationForm { get; set; }
        public bool AllowQuickHideColumns { get; set; }
    }

    /// <summary>Colours of the tree's states; an empty colour falls back to Row.</summary>
    public class TreeListAppearanceCollection
    {
        /// <summary>
        /// Fixed system colours are set here, unlike DevExpress, where these appearance colours
        /// start empty and the skin supplies the colours that are painted.
        /// </summary>
        public TreeListAppearanceCollection()
        {
            Empty.BackColor = SystemColors.Window;
            Row.BackColor = SystemColors.Window;
            Row.ForeColor = SystemColors.WindowText;
            FocusedRow.BackColor = SystemColors.Highlight;
            FocusedRow.ForeColor = SystemColors.HighlightText;
            FocusedCell.Assign(FocusedRow);
            SelectedRow.Assign(FocusedRow);
            HideSelectionRow.BackColor = SystemColors.Control;
        }

        public AppearanceObject Empty { get; } = new AppearanceObject();
        public AppearanceObject Row { get; } = new AppearanceObject();
        public AppearanceObject FocusedRow { get; } = new AppearanceObject();
        public AppearanceObject FocusedCell { get; } = new AppearanceObject();
        public AppearanceObject SelectedRow { get; } = new AppearanceObject();
        public AppearanceObject HideSelectionRow { get; } = new AppearanceObject();
    }
}
