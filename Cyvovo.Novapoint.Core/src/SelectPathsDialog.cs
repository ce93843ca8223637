/*
 * Edits an ordered list of folder paths that goes in and out as one string joined by the platform
 * path separator. The FilePaths setter splits that string into a BindingList of PathGridViewItem
 * rows. The grid binds to that list, so each button handler edits the list and then refreshes the
 * grid and rebuilds the list view by hand. The list view below shows each non-blank row as
 * translated by FilePathHelper.TranslatePath and lets the user open one. SelectedRow and
 * ActualRowCount turn the grid selection and any trailing blank rows into indices that each button
 * checks before it acts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cyvovo.Core.UI;
using Cyvovo.Novapoint.Core.Properties;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>
    /// m_AcceptButton and m_CancelButton carry DialogResult OK and Cancel and are the form's
    /// AcceptButton and CancelButton, so either one closes a modal dialog with its result.
    /// </summary>
    public class SelectPathsDialog : Form
    {
        /// <summary>
        /// Created by the Variables button and kept for reuse. It is null until the first click,
        /// and once the user closes the modeless window it holds a disposed instance.
        /// </summary>
        private EnvironmentVariablesDialog m_EnvironmentVariablesDialog;
        private SplitContainer splitContainer1;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private Button m_CancelButton;
        private Button m_AcceptButton;
        private Button m_NewButton;
        private ListView m_PathListView;
        private Button m_MoveDownButton;
        private Button m_MoveUpButton;
        private Button m_RemoveButton;
        private Button m_BrowseButton;
        private Button m_EditButton;
        private Button m_ExploreButton;
        private DataGridView m_PathGridView;
        private Button m_VariablesButton;
        private ColumnHeader columnHeader1;

        /// <summary>
        /// Holds the rows for the grid (its DataSource), FilePaths, GetPath, SetPath and the list
        /// view rebuild. An index into it equals a grid row index, and the grid's new-row line sits
        /// at index Count.
        /// </summary>
        private readonly BindingList<PathGridViewItem> m_FilePaths = new BindingList<PathGridViewItem>();

        private System.ComponentModel.IContainer components = null;

        // ===============================================

        public SelectPathsDialog()
        {
            // InitializeComponent sets the default texts, so the resource strings below must be
            // assigned after it or they would be overwritten.
            InitializeComponent();

            m_NewButton.Text = NovapointConfigurationResources.SelectPaths_New;
            m_EditButton.Text = NovapointConfigurationResources.SelectPaths_Edit;
            m_BrowseButton.Text = NovapointConfigurationResources.SelectPaths_Browse;
            m_RemoveButton.Text = NovapointConfigurationResources.SelectPaths_Remove;
            m_MoveUpButton.Text = NovapointConfigurationResources.SelectPaths_MoveUp;
            m_MoveDownButton.Text = NovapointConfigurationResources.SelectPaths_MoveDown;
            m_ExploreButton.Text = NovapointConfigurationResources.SelectPaths_Explore;
            m_VariablesButton.Text = NovapointConfigurationResources.SelectPaths_Variables;
            m_AcceptButton.Text = NovapointConfigurationResources.SelectPaths_Accept;
            m_CancelButton.Text = NovapointConfigurationResources.SelectPaths_Cancel;

            m_PathListView.Columns[0].Text = NovapointConfigurationResources.SelectPaths_RealPath;
        }

        /// <summary>
        /// The getter keeps blank rows, so rows ["C:\A", ""] give "C:\A;" on Windows. Passing that
        /// back to the setter yields one row, because empty entries are dropped.
        /// </summary>
        public string FilePaths
        {
            get
            {
                // The output order is the row order. The separator (';' on Windows, ':' under
                // Mono on Linux) is the one the setter and FilePathHelper.TranslatePaths split on.
                return string.Join(Path.PathSeparator.ToString(),
                                   m_FilePaths.Select(item => item.Path));
            }
            set
            {
                m_FilePaths.Clear();
                
                // Empty entries are dropped, so "a;;b" yields two rows. The value must not be
                // null, since Split is called on it.
                foreach (var path in value.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries))
                    m_FilePaths.Add(new PathGridViewItem { Path = path });

                // The grid follows m_FilePaths through the binding set up in Load, but the list
                // view is filled only by UpdatePathListView.
                UpdatePathListView();
            }
        }

        private void FilePathDialog_Load(object sender, EventArgs e)
        {
            // This must be set before DataSource, or the grid would add its own column for Path
            // next to the explicit one.
            m_PathGridView.AutoGenerateColumns = false;
            // Binding happens at Load, so rows set through FilePaths before the form is shown are
            // already in the list when the grid first reads it.
            m_PathGridView.DataSource = m_FilePaths;

            // "Path" binds the column by name to PathGridViewItem.Path. Renaming that property
            // breaks the binding without a compile error.
            var pathColumn = AddTextBoxColumn(m_PathGridView, NovapointConfigurationResources.SelectPaths_Folder, "Path");
            pathColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            // Selects the row just after the last real path. If that index is past the end, the
            // selection is cleared.
            SelectedRow = ActualRowCount;
        }

        private void FilePathDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The variables window is modeless and is not in components. It is closed and disposed
            // here so it does not outlive this dialog.
            if (m_EnvironmentVariablesDialog != null && !m_EnvironmentVariablesDialog.IsDisposed)
            {
                if (m_EnvironmentVariablesDialog.Visible)
                    m_EnvironmentVariablesDialog.Close();

                m_EnvironmentVariablesDialog.Dispose();
            }
        }

        private void m_VariablesButton_Click(object sender, EventArgs e)
        {
            // A single instance is reused. A new one is made only after the previous one has been
            // disposed.
            if (m_EnvironmentVariablesDialog == null || m_EnvironmentVariablesDialog.IsDisposed)
                m_EnvironmentVariablesDialog = new EnvironmentVariablesDialog();

            // The window is shown modeless with an owner: GetOwnerWindow's result if it is not
            // null, otherwise this dialog.
            if (m_EnvironmentVariablesDialog.Visible)
                m_EnvironmentVariablesDialog.BringToFront();
            else
                m_EnvironmentVariablesDialog.Show(this.GetOwnerWindow() ?? this);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                // Escape during a cell edit only cancels the edit. Returning true consumes the
                // key, so CancelButton does not close the dialog.
                if (m_PathGridView.IsCurrentCellInEditMode)
                {
                    m_PathGridView.CancelEdit();
                    return true;
                }
            }

            // Other keys, and Escape outside a cell edit, take the base path, where Escape
            // triggers CancelButton.
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Activating a list item opens it exactly as the Explore button does.
        /// </summary>
        private void m_PathListView_ItemActivate(object sender, EventArgs e)
        {
            this.m_ExploreButton_Click(sender, e);
        }

        private void m_PathListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This mirrors the fallback in m_ExploreButton_Click: one selected item, or a list of
            // exactly one item. With an empty list both counts are zero, so the button is
            // disabled.
            m_ExploreButton.Enabled = (m_PathListView.Items.Count == 1 || m_PathListView.SelectedItems.Count == 1);
        }

        private void m_ExploreButton_Click(object sender, EventArgs e)
        {
            // If the list holds exactly one item, Explore works without a selection.
            var selectedItem = m_PathListView.SelectedItems.Count == 1 ? m_PathListView.SelectedItems[0] :
                               m_PathListView.Items.Count == 1 ? m_PathListView.Items[0] : null;
            if (selectedItem != null)
            {
                // The item text has already been through TranslatePath in UpdatePathListView, so
                // it is used as it stands.
                var path = selectedItem.Text;
                if (FilePathHelper.EnsureDirectoryExists(path, this))
                    Process.Start(path);
            }
        }

        private void UpdatePathListView()
        {
            // The list is rebuilt from scratch each time, so any selection in it is lost.
            m_PathListView.Items.Clear();

            foreach (PathGridViewItem item in m_FilePaths)
            {
                // Blank paths are skipped, so list indices need not match grid rows.
                if (!string.IsNullOrWhiteSpace(item.Path))
                    m_PathListView.Items.Add(new ListViewItem(FilePathHelper.TranslatePath(item.Path)));
            }

            // The column fits its content, or fits the header when the list is empty.
            m_PathListView.AutoResizeColumns(m_PathListView.Items.Count > 0 ? ColumnHeaderAutoResizeStyle.ColumnContent : ColumnHeaderAutoResizeStyle.HeaderSize);
            // Re-evaluates the Explore button after the items are rebuilt.
            m_PathListView_SelectedIndexChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Rebuilds the list view each time a cell edit ends, so a typed path shows up there in
        /// translated form.
        /// </summary>
        private void m_PathGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            UpdatePathListView();
        }

        private void m_PathGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // The stored value can be null, so it is turned into a string only when present before
            // being compared with the text being entered.
            var currentPath = m_PathGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value == null
                                  ? null
                                  : m_PathGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString();
            var enteredPath = e.FormattedValue.ToString();

            // Unchanged or blank values skip the folder check. When EnsureDirectoryExists returns
            // false, setting Cancel keeps the editor open.
            if (currentPath == enteredPath || string.IsNullOrWhiteSpace(enteredPath))
                return;

            e.Cancel = !FilePathHelper.EnsureDirectoryExists(enteredPath, this);
        }

        private void m_PathGridView_SelectionChanged(object sender, EventArgs e)
        {
            // With nothing selected, or with the new-row line selected, selIndex is at least
            // lastIndex, so all three buttons are disabled. Trailing blank rows also lie beyond
            // lastIndex.
            var selIndex = SelectedRow;
            var lastIndex = ActualRowCount;

            // With 3 real rows, Remove is enabled for rows 0–2, Move Up for rows 1–2 and Move Down
            // for rows 0–1.
            m_RemoveButton.Enabled = (0 <= selIndex && selIndex < lastIndex);
            m_MoveUpButton.Enabled = (0 < selIndex && selIndex < lastIndex);
            m_MoveDownButton.Enabled = (0 <= selIndex && selIndex < lastIndex - 1);
        }

        private void m_NewButton_Click(object sender, EventArgs e)
        {
            // The grid's new-row line is left out: under Mono, committing an edit begun there in
            // code fails and loses the typed folder.
            var gridViewRowCount = m_PathGridView.NewRowIndex;
            // A row is appended only when the last row resolves to a folder. Otherwise the last
            // row is reused, so New never stacks several empty rows.
            if (gridViewRowCount == 0 || !string.IsNullOrWhiteSpace(GetPath(gridViewRowCount - 1)))
                m_FilePaths.Add(new PathGridViewItem());

            // NewRowIndex - 1 is the last data row, whether it was just appended or reused. For
            // example, with rows ["C:\A"] and C:\A existing, a row is appended and row 1 is
            // edited. BeginEdit(false) opens the editor without selecting its text.
            SelectedRow = m_PathGridView.NewRowIndex - 1;
            m_PathGridView.BeginEdit(false);
        }

        private void m_EditButton_Click(object sender, EventArgs e)
        {
            var rowIndex = SelectedRow;
            // With nothing selected, SelectedRow is RowCount, past the last row: nothing is edited.
            if (rowIndex < m_PathGridView.RowCount)
            {
                // BeginEdit acts on the current cell, so CurrentCell must be set first.
                m_PathGridView.CurrentCell = m_PathGridView.Rows[rowIndex].Cells[0];
                m_PathGridView.BeginEdit(false);
            }
        }

        private void m_BrowseButton_Click(object sender, EventArgs e)
        {
            // When the new-row line is selected, rowIndex equals m_FilePaths.Count. GetPath then
            // returns null and SetPath appends a row.
            var rowIndex = SelectedRow;
            // The browser opens at the nearest existing folder of the row, or at the Personal
            // folder when there is none.
            var path = GetPath(rowIndex) ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            using var shellFolderBrowser = new FolderBrowserDialog { SelectedPath = path, ShowNewFolderButton = true };
            
            if (shellFolderBrowser.ShowDialog(this) == DialogResult.OK)
            {
                // When nothing is selected, rowIndex equals RowCount, and SetPath appends the
                // chosen folder as a new row.
                SetPath(rowIndex, shellFolderBrowser.SelectedPath);
                // PathGridViewItem raises no change notification, so the grid must be refreshed by
                // hand after Path is set.
                m_PathGridView.Refresh();
                UpdatePathListView();
            }
        }

        private void m_MoveUpButton_Click(object sender, EventArgs e)
        {
            var rowIndex = SelectedRow;
            if (rowIndex > 0)
            {
                SwapRows(rowIndex, rowIndex - 1);
                // The selection moves after the swap, so it stays on the path that was moved.
                SelectedRow = rowIndex - 1;
            }
        }

        private void m_MoveDownButton_Click(object sender, EventArgs e)
        {
            var rowIndex = SelectedRow;
            // The upper bound uses ActualRowCount, so a path is never moved down into the trailing
            // blank rows.
            if (rowIndex >= 0 && rowIndex < ActualRowCount - 1)
            {
                SwapRows(rowIndex, rowIndex + 1);
                SelectedRow = rowIndex + 1;
            }
        }

        private void m_RemoveButton_Click(object sender, EventArgs e)
        {
            var rowIndex = SelectedRow;

            // Only rows up to the last real path can be removed.
            if (0 <= rowIndex && rowIndex < ActualRowCount)
            {
                // The row leaves the grid through the BindingList. Refresh and the list view
                // rebuild follow.
                m_FilePaths.RemoveAt(rowIndex);
                m_PathGridView.Refresh();
                UpdatePathListView();
            }
        }

        /// <summary>
        /// Maps the grid selection to one row index. SelectionMode is FullRowSelect and MultiSelect
        /// is off, so the first selected cell gives the row.
        /// </summary>
        private int SelectedRow
        {
            get
            {
                DataGridViewSelectedCellCollection selections = m_PathGridView.SelectedCells;
                // With nothing selected this returns RowCount, a position past the last row.
                // Callers treat that position as "none".
                return selections.Count > 0 ? selections[0].RowIndex : m_PathGridView.RowCount;
            }
            set
            {
                // Old cells are cleared only when the index changes, so setting the row that is
                // already selected keeps its selection.
                if (SelectedRow != value)
                {
                    foreach (DataGridViewCell cell in m_PathGridView.SelectedCells)
                        cell.Selected = false;
                }
                    
                // An index at or past RowCount only clears the selection and selects no row.
                if (value < m_PathGridView.RowCount)
                {
                    m_PathGridView.Rows[value].Selected = true;
                    // Setting CurrentCell also scrolls the row into view and places the focus
                    // cell, which setting Selected alone does not.
                    m_PathGridView.CurrentCell = m_PathGridView.Rows[value].Cells[0];
                }
            }
        }

        /// <summary>
        /// This is the index of the last row whose GetPath is non-null, plus one. Trailing rows
        /// that are blank or have no existing ancestor are not counted. For example, rows ["C:\A",
        /// "", " "] give 1.
        /// </summary>
        private int ActualRowCount
        {
            get
            {
                // RowCount includes the new-row line. GetPath returns null for it, so that line is
                // never counted.
                var count = m_PathGridView.RowCount;
                // The test happens before the decrement, so the body sees RowCount - 1 down to 0.
                while (count-- > 0)
                {
                    if (!string.IsNullOrWhiteSpace(GetPath(count)))
                        return count + 1;
                }
                return 0;
            }
        }

        // ===============================================
        // DataGridView helpers

        private DataGridViewTextBoxColumn AddTextBoxColumn(DataGridView gridView, string title, string prop)
        {
            // ReadOnly false lets the user type a path into the cell.
            var column = new DataGridViewTextBoxColumn
                {
                    HeaderText = title,
                    DataPropertyName = prop,
                    ReadOnly = false
                };
            gridView.Columns.Add(column);
            return column;
        }

        /// <summary>
        /// Returns the translated row path, or its nearest existing ancestor. It returns null for
        /// an out-of-range index, a blank row, or a path with no existing ancestor. The result can
        /// differ from the typed text, so callers use it for existence tests and as a starting
        /// folder, not to read the row back.
        /// </summary>
        private string GetPath(int rowIndex)
        {
            // The range is checked against m_FilePaths rather than RowCount, which makes the
            // new-row index return null.
            if (!(0 <= rowIndex && rowIndex < m_FilePaths.Count))
                return null;

            var pathItem = m_FilePaths[rowIndex];
            if (string.IsNullOrWhiteSpace(pathItem.Path))
                return null;

            var path = FilePathHelper.TranslatePath(pathItem.Path);

            // Walks up to the nearest existing folder. For example, "C:\Data\Missing\Sub" gives
            // "C:\Data" when only that folder exists. Returns null when no ancestor exists.
            while (!Directory.Exists(path))
            {
                var parentDir = Path.GetDirectoryName(path);
                // For a missing root such as "Q:\", GetDirectoryName returns null, so path becomes
                // null. Directory.Exists(null) is false and GetDirectoryName(null) is null, so
                // this test then matches and the method returns null.
                if (parentDir == path)
                    return null;
                path = parentDir;
            }

            return path;
        }

        private void SetPath(int rowIndex, string path)
        {
            // A negative index is ignored. Any index at or past the end appends one row; it does
            // not pad with blank rows.
            if (!(0 <= rowIndex))
                return;

            if (!(rowIndex < m_FilePaths.Count))
            {
                m_FilePaths.Add(new PathGridViewItem { Path = path });
            }
            else
            {
                // The append branch reaches the grid through the BindingList. Assigning Path here
                // raises no notification, so the caller refreshes.
                m_FilePaths[rowIndex].Path = path;
            }
        }

        private void SwapRows(int row1, int row2)
        {
            // Out-of-range indices are ignored.
            if (!(0 <= row1 && row1 < m_FilePaths.Count) || !(0 <= row2 && row2 < m_FilePaths.Count))
                return;

            (m_FilePaths[row1], m_FilePaths[row2]) = (m_FilePaths[row2], m_FilePaths[row1]);
            // Both views are refreshed so the list view order matches the new row order.
            m_PathGridView.Refresh();
            UpdatePathListView();
        }

        // Binds to grid view directly
        private class PathGridViewItem
        {
            /// <summary>
            /// The default is empty rather than null, so rows added by New start blank.
            /// </summary>
            public string Path { get; set; } = string.Empty;
        }

        /// <summary>
        /// InitializeComponent never assigns components, so this branch is skipped and only
        /// base.Dispose runs. It disposes the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_PathGridView = new System.Windows.Forms.DataGridView();
            this.m_MoveDownButton = new System.Windows.Forms.Button();
            this.m_MoveUpButton = new System.Windows.Forms.Button();
            this.m_RemoveButton = new System.Windows.Forms.Button();
            this.m_BrowseButton = new System.Windows.Forms.Button();
            this.m_EditButton = new System.Windows.Forms.Button();
            this.m_NewButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.m_PathListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.m_ExploreButton = new System.Windows.Forms.Button();
            this.m_CancelButton = new System.Windows.Forms.Button();
            this.m_AcceptButton = new System.Windows.Forms.Button();
            this.m_VariablesButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_PathGridView)).BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tableLayoutPanel1);
            this.splitContainer1.Panel1MinSize = 200;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tableLayoutPanel2);
            this.splitContainer1.Panel2MinSize = 100;
            this.splitContainer1.Size = new System.Drawing.Size(610, 398);
            this.splitContainer1.SplitterDistance = 221;
            this.splitContainer1.TabIndex = 1;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.tableLayoutPanel1.Controls.Add(this.m_PathGridView, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_MoveDownButton, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.m_MoveUpButton, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.m_RemoveButton, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.m_BrowseButton, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_EditButton, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_NewButton, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.tableLayoutPanel1.RowCount = 7;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(610, 221);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // m_PathGridView
            // 
            this.m_PathGridView.AllowUserToResizeColumns = false;
            this.m_PathGridView.AllowUserToResizeRows = false;
            this.m_PathGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_PathGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_PathGridView.Location = new System.Drawing.Point(13, 3);
            this.m_PathGridView.MultiSelect = false;
            this.m_PathGridView.Name = "m_PathGridView";
            this.m_PathGridView.RowHeadersVisible = false;
            this.m_PathGridView.RowHeadersWidth = 82;
            this.tableLayoutPanel1.SetRowSpan(this.m_PathGridView, 7);
            this.m_PathGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.m_PathGridView.Size = new System.Drawing.Size(474, 215);
            this.m_PathGridView.StandardTab = true;
            this.m_PathGridView.TabIndex = 0;
            this.m_PathGridView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.m_PathGridView_CellEndEdit);
            this.m_PathGridView.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.m_PathGridView_CellValidating);
            this.m_PathGridView.SelectionChanged += new System.EventHandler(this.m_PathGridView_SelectionChanged);
            // 
            // m_MoveDownButton
            // 
            this.m_MoveDownButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_MoveDownButton.Location = new System.Drawing.Point(497, 153);
            this.m_MoveDownButton.Name = "m_MoveDownButton";
            this.m_MoveDownButton.Size = new System.Drawing.Size(100, 24);
            this.m_MoveDownButton.TabIndex = 6;
            this.m_MoveDownButton.Text = "Move &Down";
            this.m_MoveDownButton.UseVisualStyleBackColor = true;
            this.m_MoveDownButton.Click += new System.EventHandler(this.m_MoveDownButton_Click);
            // 
            // m_MoveUpButton
            // 
            this.m_MoveUpButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_MoveUpButton.Location = new System.Drawing.Point(497, 123);
            this.m_MoveUpButton.Name = "m_MoveUpButton";
            this.m_MoveUpButton.Size = new System.Drawing.Size(100, 24);
            this.m_MoveUpButton.TabIndex = 5;
            this.m_MoveUpButton.Text = "Move &Up";
            this.m_MoveUpButton.UseVisualStyleBackColor = true;
            this.m_MoveUpButton.Click += new System.EventHandler(this.m_MoveUpButton_Click);
            // 
            // m_RemoveButton
            // 
            this.m_RemoveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_RemoveButton.Location = new System.Drawing.Point(497, 93);
            this.m_RemoveButton.Name = "m_RemoveButton";
            this.m_RemoveButton.Size = new System.Drawing.Size(100, 24);
            this.m_RemoveButton.TabIndex = 4;
            this.m_RemoveButton.Text = "&Remove";
            this.m_RemoveButton.UseVisualStyleBackColor = true;
            this.m_RemoveButton.Click += new System.EventHandler(this.m_RemoveButton_Click);
            // 
            // m_BrowseButton
            // 
            this.m_BrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_BrowseButton.Location = new System.Drawing.Point(497, 63);
            this.m_BrowseButton.Name = "m_BrowseButton";
            this.m_BrowseButton.Size = new System.Drawing.Size(100, 24);
            this.m_BrowseButton.TabIndex = 3;
            this.m_BrowseButton.Text = "&Browse...";
            this.m_BrowseButton.UseVisualStyleBackColor = true;
            this.m_BrowseButton.Click += new System.EventHandler(this.m_BrowseButton_Click);
            // 
            // m_EditButton
            // 
            this.m_EditButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_EditButton.Location = new System.Drawing.Point(497, 33);
            this.m_EditButton.Name = "m_EditButton";
            this.m_EditButton.Size = new System.Drawing.Size(100, 24);
            this.m_EditButton.TabIndex = 2;
            this.m_EditButton.Text = "&Edit";
            this.m_EditButton.UseVisualStyleBackColor = true;
            this.m_EditButton.Click += new System.EventHandler(this.m_EditButton_Click);
            // 
            // m_NewButton
            // 
            this.m_NewButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_NewButton.Location = new System.Drawing.Point(497, 3);
            this.m_NewButton.Name = "m_NewButton";
            this.m_NewButton.Size = new System.Drawing.Size(100, 24);
            this.m_NewButton.TabIndex = 1;
            this.m_NewButton.Text = "&New";
            this.m_NewButton.UseVisualStyleBackColor = true;
            this.m_NewButton.Click += new System.EventHandler(this.m_NewButton_Click);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.AutoScroll = true;
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.tableLayoutPanel2.Controls.Add(this.m_PathListView, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.m_ExploreButton, 1, 1);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.tableLayoutPanel2.RowCount = 3;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(610, 173);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // m_PathListView
            // 
            this.m_PathListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.m_PathListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_PathListView.HideSelection = false;
            this.m_PathListView.Location = new System.Drawing.Point(13, 3);
            this.m_PathListView.MultiSelect = false;
            this.m_PathListView.Name = "m_PathListView";
            this.tableLayoutPanel2.SetRowSpan(this.m_PathListView, 3);
            this.m_PathListView.Size = new System.Drawing.Size(474, 167);
            this.m_PathListView.TabIndex = 0;
            this.m_PathListView.UseCompatibleStateImageBehavior = false;
            this.m_PathListView.View = System.Windows.Forms.View.Details;
            this.m_PathListView.ItemActivate += new System.EventHandler(this.m_PathListView_ItemActivate);
            this.m_PathListView.SelectedIndexChanged += new System.EventHandler(this.m_PathListView_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Actual path";
            this.columnHeader1.Width = 168;
            // 
            // m_ExploreButton
            // 
            this.m_ExploreButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ExploreButton.Location = new System.Drawing.Point(497, 31);
            this.m_ExploreButton.Name = "m_ExploreButton";
            this.m_ExploreButton.Size = new System.Drawing.Size(100, 24);
            this.m_ExploreButton.TabIndex = 1;
            this.m_ExploreButton.Text = "E&xplore...";
            this.m_ExploreButton.UseVisualStyleBackColor = true;
            this.m_ExploreButton.Click += new System.EventHandler(this.m_ExploreButton_Click);
            // 
            // m_CancelButton
            // 
            this.m_CancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_CancelButton.Location = new System.Drawing.Point(491, 406);
            this.m_CancelButton.Name = "m_CancelButton";
            this.m_CancelButton.Size = new System.Drawing.Size(100, 32);
            this.m_CancelButton.TabIndex = 0;
            this.m_CancelButton.Text = "Cancel";
            this.m_CancelButton.UseVisualStyleBackColor = true;
            // 
            // m_AcceptButton
            // 
            this.m_AcceptButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_AcceptButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_AcceptButton.Location = new System.Drawing.Point(385, 406);
            this.m_AcceptButton.Name = "m_AcceptButton";
            this.m_AcceptButton.Size = new System.Drawing.Size(100, 32);
            this.m_AcceptButton.TabIndex = 2;
            this.m_AcceptButton.Text = "OK";
            this.m_AcceptButton.UseVisualStyleBackColor = true;
            // 
            // m_VariablesButton
            // 
            this.m_VariablesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_VariablesButton.Location = new System.Drawing.Point(12, 406);
            this.m_VariablesButton.Name = "m_VariablesButton";
            this.m_VariablesButton.Size = new System.Drawing.Size(120, 32);
            this.m_VariablesButton.TabIndex = 3;
            this.m_VariablesButton.Text = "Show &Variables...";
            this.m_VariablesButton.UseVisualStyleBackColor = true;
            this.m_VariablesButton.Click += new System.EventHandler(this.m_VariablesButton_Click);
            // 
            // SelectPathsDialog
            // 
            this.AcceptButton = this.m_AcceptButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_CancelButton;
            this.ClientSize = new System.Drawing.Size(610, 450);
            this.Controls.Add(this.m_VariablesButton);
            this.Controls.Add(this.m_AcceptButton);
            this.Controls.Add(this.m_CancelButton);
            this.Controls.Add(this.splitContainer1);
            this.Name = "SelectPathsDialog";
            this.Text = "FilePathDialog";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FilePathDialog_FormClosing);
            this.Load += new System.EventHandler(this.FilePathDialog_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_PathGridView)).EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
