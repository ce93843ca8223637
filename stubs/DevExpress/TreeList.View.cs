// Stand-in for DevExpress.XtraTreeList.TreeList (view part): painting of header and rows
// (indent, expand button, state and select images, cell text, focus and selection), vertical
// scrolling, hit testing, mouse and keyboard handling, the in-place TextEdit editor, the context
// menu and the hooks the drag behaviour uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Menu;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;

namespace DevExpress.XtraTreeList
{
    public partial class TreeList
    {
        private const int ButtonSize = 9;
        private const TextFormatFlags CellTextFlags = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine
            | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;

        private readonly VScrollBar m_VScrollBar = new VScrollBar { TabStop = false };
        private readonly List<TreeListNode> m_Rows = new List<TreeListNode>();
        private readonly Dictionary<FontStyle, Font> m_Fonts = new Dictionary<FontStyle, Font>();
        private bool m_RowsValid;
        private bool m_UpdatingScrollBar;
        private bool m_ScrollBarShown;
        private int m_TopIndex;
        private TreeListHitInfo m_MouseDownHit;
        private bool m_MouseDownOnFocusedRow;
        private bool m_MouseDownIsDoubleClick;
        private TreeListNode m_DeferredSelectNode;
        private TreeListNode m_DropTargetNode;
        private ContextMenuStrip m_ContextMenu;
        private TextEdit m_Editor;
        private TreeListNode m_EditorNode;
        private string m_EditorStartText;

        /// <summary>The in-place editor while a cell is edited, otherwise null.</summary>
        public BaseEdit ActiveEditor => m_Editor;

        /// <summary>The first node shown at the top of the rows area.</summary>
        public TreeListNode TopVisibleNode => m_TopIndex < Rows.Count ? Rows[m_TopIndex] : null;

        /// <summary>Set by the drag behaviour when a press turned into a drag (no click follows).</summary>
        internal bool DragStarted { get; set; }

        private void InitializeView()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint
                | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            m_VScrollBar.ValueChanged += (sender, e) =>
            {
                if (!m_UpdatingScrollBar)
                    SetTopIndex(m_VScrollBar.Value);
            };
            Controls.Add(m_VScrollBar);
        }

        #region Layout

        private int RowHeight => Math.Max(Font.Height + 4, ImageSize(m_StateImageList).Height + 4);

        private int HeaderHeight => OptionsView.ShowColumns ? Font.Height + 8 : 0;

        private Rectangle InnerBounds
        {
            get
            {
                Rectangle bounds = ClientRectangle;
                if (m_BorderStyle != BorderStyles.NoBorder)
                    bounds.Inflate(-1, -1);
                return bounds;
            }
        }

        /// <summary>The area of header and rows (inside the border, left of the scroll bar).</summary>
        private Rectangle ContentBounds
        {
            get
            {
                Rectangle bounds = InnerBounds;
                if (m_ScrollBarShown)
                    bounds.Width -= m_VScrollBar.Width;
                return bounds;
            }
        }

        private Rectangle RowsBounds
        {
            get
            {
                Rectangle content = ContentBounds;
                return new Rectangle(content.X, content.Y + HeaderHeight, content.Width, Math.Max(0, content.Height - HeaderHeight));
            }
        }

        private int VisibleRowCount => Math.Max(1, RowsBounds.Height / RowHeight);

        /// <summary>The nodes shown as rows: visible nodes whose ancestors are expanded, in order.</summary>
        private List<TreeListNode> Rows
        {
            get
            {
                if (!m_RowsValid)
                {
                    m_RowsValid = true;
                    m_Rows.Clear();
                    AddRows(m_Root);
                    UpdateScrollBar();
                }
                return m_Rows;
            }
        }

        private void AddRows(TreeListNode parent)
        {
            parent.Nodes.EnsureSorted();
            foreach (TreeListNode node in parent.Nodes.Items)
            {
                if (!node.Visible)
                    continue;
                m_Rows.Add(node);
                if (node.ExpandedCore)
                    AddRows(node);
            }
        }

        internal void OnStructureChanged()
        {
            m_RowsValid = false;
            RequestRepaint();
        }

        private void RequestRepaint()
        {
            if (m_UpdateCount == 0)
                Invalidate();
        }

        private Rectangle GetRowBounds(int rowIndex)
        {
            Rectangle rows = RowsBounds;
            return new Rectangle(rows.X, rows.Y + (rowIndex - m_TopIndex) * RowHeight, rows.Width, RowHeight);
        }

        /// <summary>Visible columns side by side; the first (tree) column takes the width left over.</summary>
        private List<ColumnSpan> LayoutColumns()
        {
            Rectangle content = ContentBounds;
            var spans = m_VisibleColumns.Select(column => new ColumnSpan { Column = column, Width = column.Width }).ToList();
            if (spans.Count > 0)
                spans[0].Width = Math.Max(spans[0].Column.MinWidth, spans[0].Width + content.Width - spans.Sum(span => span.Width));
            int x = content.X;
            foreach (ColumnSpan span in spans)
            {
                span.Left = x;
                x += span.Width;
            }
            return spans;
        }

        /// <summary>Lays out a cell; in the tree column: indent, button, state image, select image, text.</summary>
        private CellLayout LayoutCell(TreeListNode node, ColumnSpan span, Rectangle row, bool treeColumn)
        {
            var layout = new CellLayout();
            int x = span.Left + 2;
            if (treeColumn)
            {
                x += node.Level * TreeLevelWidth;
                layout.Button = new Rectangle(x, row.Y, TreeLevelWidth, row.Height);
                x += TreeLevelWidth;
                if (m_StateImageList is ImageCollection stateImages)
                {
                    var e = new GetStateImageEventArgs(node);
                    GetStateImage?.Invoke(this, e);
                    layout.StateImageIndex = e.NodeImageIndex;
                    layout.StateImage = ImageBounds(x, row, stateImages.ImageSize);
                    x += stateImages.ImageSize.Width + 3;
                }
                if (m_SelectImageList is ImageCollection selectImages)
                {
                    var e = new GetSelectImageEventArgs(node);
                    GetSelectImage?.Invoke(this, e);
                    layout.SelectImageIndex = e.NodeImageIndex;
                    if (e.NodeImageIndex >= 0 && e.NodeImageIndex < selectImages.Images.Count)
                    {
                        layout.SelectImage = ImageBounds(x, row, selectImages.ImageSize);
                        x += selectImages.ImageSize.Width + 3;
                    }
                }
            }
            layout.Text = new Rectangle(x, row.Y, Math.Max(0, span.Left + span.Width - x - 2), row.Height);
            return layout;
        }

        private static Rectangle ImageBounds(int x, Rectangle row, Size size)
        {
            return new Rectangle(x, row.Y + (row.Height - size.Height) / 2, size.Width, size.Height);
        }

        private static Size ImageSize(object images)
        {
            return (images as ImageCollection)?.ImageSize ?? Size.Empty;
        }

        internal RowInfo GetRowInfo(TreeListNode node)
        {
            int index = node == null ? -1 : Rows.IndexOf(node);
            if (index < m_TopIndex || index >= m_TopIndex + VisibleRowCount)
                return null;
            Rectangle row = GetRowBounds(index);
            List<CellInfo> cells = LayoutColumns().Select((span, i) => new CellInfo(LayoutCell(node, span, row, i == 0).Text)).ToList();
            return new RowInfo(row, cells);
        }

        #endregion

        #region Scrolling

        private void UpdateScrollBar()
        {
            if (m_Root == null)
                return;
            int rowCount = Rows.Count;
            int page = VisibleRowCount;
            bool needed = rowCount > page;
            m_TopIndex = Math.Max(0, Math.Min(m_TopIndex, rowCount - page));
            m_UpdatingScrollBar = true;
            try
            {
                Rectangle inner = InnerBounds;
                m_VScrollBar.Bounds = new Rectangle(inner.Right - m_VScrollBar.Width, inner.Top, m_VScrollBar.Width, inner.Height);
                m_ScrollBarShown = m_VertScrollVisibility == ScrollVisibility.Always || (m_VertScrollVisibility == ScrollVisibility.Auto && needed);
                m_VScrollBar.Visible = m_ScrollBarShown;
                m_VScrollBar.Enabled = needed;
                m_VScrollBar.Minimum = 0;
                m_VScrollBar.Maximum = Math.Max(0, rowCount - 1);
                m_VScrollBar.LargeChange = page;
                m_VScrollBar.SmallChange = 1;
                m_VScrollBar.Value = Math.Min(m_TopIndex, Math.Max(0, m_VScrollBar.Maximum - page + 1));
            }
            finally
            {
                m_UpdatingScrollBar = false;
            }
        }

        private void SetTopIndex(int index)
        {
            index = Math.Max(0, Math.Min(index, Rows.Count - VisibleRowCount));
            if (index == m_TopIndex)
                return;
            CloseEditor();
            m_TopIndex = index;
            UpdateScrollBar();
            Invalidate();
        }

        private void EnsureRowVisible(TreeListNode node)
        {
            int index = Rows.IndexOf(node);
            if (index < 0)
                return;
            if (index < m_TopIndex)
                SetTopIndex(index);
            else if (index >= m_TopIndex + VisibleRowCount)
                SetTopIndex(index - VisibleRowCount + 1);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateScrollBar();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            SetTopIndex(m_TopIndex - Math.Sign(e.Delta) * 3);
        }

        #endregion

        #region Painting

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            List<TreeListNode> rows = Rows;
            List<ColumnSpan> spans = LayoutColumns();
            using (var brush = new SolidBrush(Appearance.Empty.BackColor))
                graphics.FillRectangle(brush, ClientRectangle);
            if (OptionsView.ShowColumns)
                PaintHeader(graphics, spans);

            Rectangle rowsBounds = RowsBounds;
            graphics.SetClip(rowsBounds);
            for (int i = m_TopIndex; i < rows.Count; i++)
            {
                Rectangle row = GetRowBounds(i);
                if (row.Y >= rowsBounds.Bottom)
                    break;
                PaintRow(graphics, rows[i], row, spans);
            }
            graphics.ResetClip();

            if (m_BorderStyle != BorderStyles.NoBorder)
                ControlPaint.DrawBorder(graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
            base.OnPaint(e);
        }

        private void PaintHeader(Graphics graphics, List<ColumnSpan> spans)
        {
            Rectangle content = ContentBounds;
            var header = new Rectangle(content.X, content.Y, content.Width, HeaderHeight);
            graphics.FillRectangle(SystemBrushes.Control, header);
            foreach (ColumnSpan span in spans)
            {
                var bounds = new Rectangle(span.Left + 4, header.Y, span.Width - 8, header.Height);
                TextRenderer.DrawText(graphics, span.Column.Caption, Font, bounds, SystemColors.ControlText, CellTextFlags);
                graphics.DrawLine(SystemPens.ControlDark, span.Left + span.Width - 1, header.Y + 3, span.Left + span.Width - 1, header.Bottom - 4);
            }
            graphics.DrawLine(SystemPens.ControlDark, header.Left, header.Bottom - 1, header.Right, header.Bottom - 1);
        }

        private void PaintRow(Graphics graphics, TreeListNode node, Rectangle row, List<ColumnSpan> spans)
        {
            bool focused = node == m_FocusedNode;
            bool highlighted = focused || Selection.Contains(node);
            AppearanceObject state = !highlighted ? Appearance.Row
                : !ContainsFocus ? Appearance.HideSelectionRow
                : focused ? Appearance.FocusedRow : Appearance.SelectedRow;
            Color backColor = Pick(state.BackColor, Appearance.Row.BackColor);
            Color foreColor = Pick(state.ForeColor, Appearance.Row.ForeColor);
            using (var brush = new SolidBrush(backColor))
                graphics.FillRectangle(brush, row);

            for (int i = 0; i < spans.Count; i++)
            {
                ColumnSpan span = spans[i];
                var cell = new Rectangle(span.Left, row.Y, span.Width, row.Height);
                bool focusedCell = focused && span.Column == m_FocusedColumn && ContainsFocus;
                var appearance = new AppearanceObject { BackColor = backColor, ForeColor = foreColor };
                if (focusedCell)
                {
                    appearance.BackColor = Pick(Appearance.FocusedCell.BackColor, backColor);
                    appearance.ForeColor = Pick(Appearance.FocusedCell.ForeColor, foreColor);
                }
                appearance.TextOptions.HAlignment = span.Column.AppearanceCell.TextOptions.HAlignment;
                CellLayout layout = LayoutCell(node, span, row, i == 0);
                CustomDrawNodeCell?.Invoke(this, new CustomDrawNodeCellEventArgs(node, appearance));

                using (var brush = new SolidBrush(appearance.BackColor))
                    graphics.FillRectangle(brush, cell);
                if (i == 0)
                    PaintTreeParts(graphics, node, layout);
                TextRenderer.DrawText(graphics, GetDisplayText(node, span.Column), GetFont(appearance), layout.Text,
                    appearance.ForeColor, CellTextFlags | AlignmentFlags(appearance.TextOptions.HAlignment));
                if (focusedCell && !Appearance.FocusedCell.BorderColor.IsEmpty)
                {
                    using (var pen = new Pen(Appearance.FocusedCell.BorderColor))
                        graphics.DrawRectangle(pen, cell.X, cell.Y, cell.Width - 1, cell.Height - 1);
                }
                if (OptionsView.ShowVertLines)
                    graphics.DrawLine(SystemPens.ControlLight, cell.Right - 1, cell.Top, cell.Right - 1, cell.Bottom - 1);
            }

            if (OptionsView.ShowHorzLines)
                graphics.DrawLine(SystemPens.ControlLight, row.Left, row.Bottom - 1, row.Right, row.Bottom - 1);
            if (focused && Focused && OptionsView.FocusRectStyle != DrawFocusRectStyle.None)
                ControlPaint.DrawFocusRectangle(graphics, row);
            if (node == m_DropTargetNode)
                graphics.DrawRectangle(SystemPens.Highlight, row.X, row.Y, row.Width - 1, row.Height - 1);
        }

        private void PaintTreeParts(Graphics graphics, TreeListNode node, CellLayout layout)
        {
            if (node.HasButton)
            {
                var e = new CustomDrawNodeButtonEventArgs(node);
                CustomDrawNodeButton?.Invoke(this, e);
                if (!e.Handled)
                    PaintExpandButton(graphics, layout.Button, node.ExpandedCore);
            }
            PaintImage(graphics, m_StateImageList as ImageCollection, layout.StateImageIndex, layout.StateImage);
            PaintImage(graphics, m_SelectImageList as ImageCollection, layout.SelectImageIndex, layout.SelectImage);
        }

        private static void PaintExpandButton(Graphics graphics, Rectangle area, bool expanded)
        {
            var box = new Rectangle(area.X + (area.Width - ButtonSize) / 2, area.Y + (area.Height - ButtonSize) / 2, ButtonSize - 1, ButtonSize - 1);
            graphics.FillRectangle(Brushes.White, box);
            graphics.DrawRectangle(Pens.Gray, box);
            int middleY = box.Y + box.Height / 2;
            int middleX = box.X + box.Width / 2;
            graphics.DrawLine(Pens.Black, box.X + 2, middleY, box.Right - 2, middleY);
            if (!expanded)
                graphics.DrawLine(Pens.Black, middleX, box.Y + 2, middleX, box.Bottom - 2);
        }

        private static void PaintImage(Graphics graphics, ImageCollection images, int index, Rectangle bounds)
        {
            if (images != null && index >= 0 && index < images.Images.Count && images.Images[index] != null && !bounds.IsEmpty)
                graphics.DrawImage(images.Images[index], bounds);
        }

        /// <summary>The control's font with the appearance's FontStyleDelta added (cached per style).</summary>
        private Font GetFont(AppearanceObject appearance)
        {
            FontStyle style = Font.Style | appearance.FontStyleDelta;
            if (style == Font.Style)
                return Font;
            if (!m_Fonts.TryGetValue(style, out Font font))
            {
                font = new Font(Font, style);
                m_Fonts.Add(style, font);
            }
            return font;
        }

        private static Color Pick(Color color, Color fallback)
        {
            return color.IsEmpty ? fallback : color;
        }

        private static TextFormatFlags AlignmentFlags(HorzAlignment alignment)
        {
            switch (alignment)
            {
                case HorzAlignment.Center:
                    return TextFormatFlags.HorizontalCenter;
                case HorzAlignment.Far:
                    return TextFormatFlags.Right;
                default:
                    return TextFormatFlags.Left;
            }
        }

        protected override void OnFontChanged(EventArgs e)
        {
            foreach (Font font in m_Fonts.Values)
                font.Dispose();
            m_Fonts.Clear();
            base.OnFontChanged(e);
            UpdateScrollBar();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        #endregion

        #region Hit testing

        public TreeListHitInfo CalcHitInfo(Point point)
        {
            var info = new TreeListHitInfo();
            Rectangle content = ContentBounds;
            if (!content.Contains(point))
                return info;
            List<ColumnSpan> spans = LayoutColumns();
            ColumnSpan span = spans.FirstOrDefault(s => point.X >= s.Left && point.X < s.Left + s.Width);
            info.Column = span?.Column;
            if (point.Y < content.Y + HeaderHeight)
            {
                bool onEdge = spans.Any(s => Math.Abs(point.X - (s.Left + s.Width)) <= 3);
                info.HitInfoType = onEdge ? HitInfoType.ColumnEdge : HitInfoType.ColumnPanel;
                return info;
            }
            int index = m_TopIndex + (point.Y - RowsBounds.Y) / RowHeight;
            if (index >= Rows.Count)
            {
                info.HitInfoType = HitInfoType.Empty;
                return info;
            }
            info.Node = Rows[index];
            info.HitInfoType = HitInfoType.Cell;
            if (span != null && span == spans[0])
            {
                CellLayout layout = LayoutCell(info.Node, span, GetRowBounds(index), true);
                if (info.Node.HasButton && layout.Button.Contains(point))
                    info.HitInfoType = HitInfoType.Button;
                else if (layout.StateImage.Contains(point))
                    info.HitInfoType = HitInfoType.StateImage;
                else if (layout.SelectImage.Contains(point))
                    info.HitInfoType = HitInfoType.SelectImage;
            }
            return info;
        }

        public TreeListNode GetNodeAt(int x, int y)
        {
            return CalcHitInfo(new Point(x, y)).Node;
        }

        #endregion

        #region Mouse and keyboard

        /// <summary>
        /// A left press focuses and selects the row (Ctrl toggles, Shift selects a range when
        /// MultiSelect is on); a press on the button expands or collapses. The MouseDown event is
        /// raised first.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            DragStarted = false;
            m_DeferredSelectNode = null;
            TreeListHitInfo hit = CalcHitInfo(e.Location);
            m_MouseDownHit = hit;
            m_MouseDownOnFocusedRow = hit.Node != null && hit.Node == m_FocusedNode;
            m_MouseDownIsDoubleClick = e.Clicks > 1;
            if (e.Button != MouseButtons.Left || hit.Node == null)
                return;
            if (hit.HitInfoType == HitInfoType.Button)
            {
                m_MouseDownHit = null;
                hit.Node.Expanded = !hit.Node.Expanded;
                return;
            }
            if (hit.Column != null)
                FocusedColumn = hit.Column;
            SelectByClick(hit.Node, ModifierKeys);
        }

        /// <summary>
        /// A completed left click raises RowClick; a click on the row that was already focused
        /// then opens the editor (OptionsBehavior.Editable). A right click shows the context menu.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            TreeListHitInfo down = m_MouseDownHit;
            m_MouseDownHit = null;
            TreeListHitInfo hit = CalcHitInfo(e.Location);
            if (e.Button == MouseButtons.Right)
            {
                if (hit.Node != null || hit.HitInfoType == HitInfoType.Empty)
                    DoShowTreeListMenu(new TreeListMenu(this), new TreeListHitTest { MousePoint = e.Location });
                return;
            }
            if (e.Button != MouseButtons.Left || down?.Node == null || DragStarted || hit.Node != down.Node)
                return;
            if (m_DeferredSelectNode == hit.Node && ModifierKeys == Keys.None)
                SetFocusedNodeCore(hit.Node, true);
            RowClick?.Invoke(this, new RowClickEventArgs(hit.Node));
            if (m_MouseDownOnFocusedRow && !m_MouseDownIsDoubleClick && hit.HitInfoType == HitInfoType.Cell && ModifierKeys == Keys.None)
                ShowEditor();
        }

        private void SelectByClick(TreeListNode node, Keys modifiers)
        {
            bool multiSelect = OptionsSelection.MultiSelect;
            if (multiSelect && (modifiers & Keys.Control) != 0)
            {
                if (Selection.Contains(node))
                    Selection.Remove(node);
                else
                    Selection.Add(node);
                m_AnchorNode = node;
                SetFocusedNodeCore(node, false);
            }
            else if (multiSelect && (modifiers & Keys.Shift) != 0 && m_AnchorNode != null)
            {
                SetFocusedNodeCore(node, false);
                SelectRange(m_AnchorNode, node);
            }
            else if (multiSelect && Selection.Count > 1 && Selection.Contains(node))
            {
                // Kept until the button is released, so the whole selection can be dragged.
                m_DeferredSelectNode = node;
                SetFocusedNodeCore(node, false);
            }
            else
            {
                SetFocusedNodeCore(node, true);
            }
        }

        private void SelectRange(TreeListNode from, TreeListNode to)
        {
            int first = Rows.IndexOf(from);
            int last = Rows.IndexOf(to);
            if (first < 0 || last < 0)
            {
                Selection.Set(new[] { to });
                return;
            }
            Selection.Set(Rows.GetRange(Math.Min(first, last), Math.Abs(last - first) + 1));
        }

        /// <summary>
        /// The KeyDown event is raised first. Up/Down/PageUp/PageDown/Home/End then move the focus
        /// (Shift extends the selection); other keys are left to the KeyDown handlers.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;
            switch (e.KeyCode)
            {
                case Keys.Up:
                    MoveFocus(-1, e.Shift);
                    break;
                case Keys.Down:
                    MoveFocus(1, e.Shift);
                    break;
                case Keys.PageUp:
                    MoveFocus(-VisibleRowCount, e.Shift);
                    break;
                case Keys.PageDown:
                    MoveFocus(VisibleRowCount, e.Shift);
                    break;
                case Keys.Home:
                    MoveFocus(-Rows.Count, e.Shift);
                    break;
                case Keys.End:
                    MoveFocus(Rows.Count, e.Shift);
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                case Keys.PageUp:
                case Keys.PageDown:
                case Keys.Home:
                case Keys.End:
                    return true;
                default:
                    return base.IsInputKey(keyData);
            }
        }

        private void MoveFocus(int delta, bool extendSelection)
        {
            List<TreeListNode> rows = Rows;
            if (rows.Count == 0)
                return;
            int index = m_FocusedNode == null ? -1 : rows.IndexOf(m_FocusedNode);
            TreeListNode node = rows[Math.Max(0, Math.Min(rows.Count - 1, index < 0 ? 0 : index + delta))];
            if (extendSelection && OptionsSelection.MultiSelect && m_AnchorNode != null)
            {
                SetFocusedNodeCore(node, false);
                SelectRange(m_AnchorNode, node);
            }
            else
            {
                SetFocusedNodeCore(node, true);
            }
        }

        #endregion

        #region Editor

        /// <summary>
        /// Opens a TextEdit over the focused cell (FocusedColumn, or the first visible column) when
        /// OptionsBehavior.Editable and the column's AllowEdit allow it, then raises ShownEditor.
        /// Enter or leaving the editor commits (CellValueChanged when the text changed); Escape cancels.
        /// </summary>
        public void ShowEditor()
        {
            if (m_Editor != null || m_FocusedNode == null || !OptionsBehavior.Editable)
                return;
            if (m_FocusedColumn == null)
                m_FocusedColumn = m_VisibleColumns.FirstOrDefault();
            TreeListColumn column = m_FocusedColumn;
            int columnIndex = m_VisibleColumns.IndexOf(column);
            if (columnIndex < 0 || !column.OptionsColumn.AllowEdit)
                return;
            EnsureRowVisible(m_FocusedNode);
            RowInfo row = GetRowInfo(m_FocusedNode);
            if (row == null)
                return;

            Rectangle text = row.Cells[columnIndex].Bounds;
            m_EditorNode = m_FocusedNode;
            m_EditorStartText = GetDisplayText(m_FocusedNode, column);
            var editor = new TextEdit
            {
                AutoSize = false,
                BorderStyle = BorderStyles.Simple,
                Font = Font,
                Bounds = new Rectangle(text.X - 2, row.Bounds.Y, Math.Max(40, text.Width + 2), row.Bounds.Height),
                Text = m_EditorStartText
            };
            editor.KeyDown += Editor_KeyDown;
            editor.LostFocus += Editor_LostFocus;
            m_Editor = editor;
            Controls.Add(editor);
            editor.Focus();
            editor.SelectAll();
            ShownEditor?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Closes the editor, committing its text.</summary>
        public void CloseEditor()
        {
            HideEditor(true);
        }

        public void EndCurrentEdit()
        {
            HideEditor(true);
        }

        private void HideEditor(bool commit)
        {
            TextEdit editor = m_Editor;
            if (editor == null)
                return;
            m_Editor = null;
            TreeListNode node = m_EditorNode;
            m_EditorNode = null;
            string text = editor.Text;
            editor.LostFocus -= Editor_LostFocus;
            if (editor.Focused)
                Focus();
            Controls.Remove(editor);
            editor.Dispose();
            if (commit && node.TreeList == this && text != m_EditorStartText)
            {
                CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(node, text));
                RefreshNode(node);
            }
        }

        private void Editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                HideEditor(true);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                HideEditor(false);
            }
        }

        private void Editor_LostFocus(object sender, EventArgs e)
        {
            // Closed after the focus change has finished; the control cannot be removed inside it.
            BeginInvoke((MethodInvoker)delegate
            {
                if (m_Editor == sender)
                    HideEditor(true);
            });
        }

        #endregion

        #region Context menu and drag support

        /// <summary>Raises PopupMenuShowing for the point and shows the items added to the menu.</summary>
        protected void DoShowTreeListMenu(TreeListMenu menu, TreeListHitTest hitTest)
        {
            var e = new PopupMenuShowingEventArgs(menu, hitTest.MousePoint);
            PopupMenuShowing?.Invoke(this, e);
            if (e.Menu.Items.Count == 0)
                return;
            m_ContextMenu?.Dispose();
            m_ContextMenu = new ContextMenuStrip { Font = Font };
            m_ContextMenu.Items.AddRange(e.Menu.Items.CreateToolStripItems());
            m_ContextMenu.Show(this, e.Point);
        }

        /// <summary>The nodes a drag started on this node carries: the selection if it holds the node.</summary>
        internal TreeListNode[] GetDragNodes(TreeListNode pressed)
        {
            if (!Selection.Contains(pressed))
                return new[] { pressed };
            return Rows.Where(Selection.Contains).Union(Selection).ToArray();
        }

        /// <summary>Raises DragObjectOver for a drop before (or, below the middle, after) the target.</summary>
        internal bool IsValidDropTarget(TreeListNode target, Point point)
        {
            int index = Rows.IndexOf(target);
            bool after = index >= 0 && point.Y >= GetRowBounds(index).Y + RowHeight / 2;
            var dropInfo = new DragObjectDropInfo { Index = target.Parent.Nodes.Items.IndexOf(target) + (after ? 1 : 0) };
            DragObjectOver?.Invoke(this, new DragObjectOverEventArgs(dropInfo));
            return dropInfo.Valid;
        }

        /// <summary>The row marked as drop target while dragging (null: none).</summary>
        internal void SetDropTarget(TreeListNode node)
        {
            if (m_DropTargetNode == node)
                return;
            m_DropTargetNode = node;
            Invalidate();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                HideEditor(false);
                ToolTipController = null;
                m_ContextMenu?.Dispose();
                foreach (Font font in m_Fonts.Values)
                    font.Dispose();
                m_Fonts.Clear();
            }
            base.Dispose(disposing);
        }

        private sealed class ColumnSpan
        {
            public TreeListColumn Column;
            public int Left;
            public int Width;
        }

        private sealed class CellLayout
        {
            public Rectangle Button;
            public Rectangle StateImage;
            public Rectangle SelectImage;
            public Rectangle Text;
            public int StateImageIndex = -1;
            public int SelectImageIndex = -1;
        }
    }
}
