/*
 * An options panel that lists path settings in a two-column grid (name, then path) bound to
 * BindingSource, and floats a "..." browse button over the path cell of the current row. SetupGrid
 * is protected and has to run before the grid shows data, because it adds both columns and binds
 * BindingSource. When an edit ends or a browse dialog returns, the path is checked: a file must
 * exist, and every folder must pass FilePathHelper.EnsureDirectoryExists. A failed value is
 * cleared and the cell gets error text. The button is hidden during editing and is placed again
 * when the current cell, the grid size or a column divider changes.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using Cyvovo.Core.Application.ApplicationOptions;
using Cyvovo.Core.UI;
using Cyvovo.Core.UI.Dialogs;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.Properties;

namespace Cyvovo.Novapoint.Core
{
	/// <summary>
	/// Summary description for FilePathPanelBase.
	/// </summary>
	public class FilePathPanelBase : OptionsPanel
	{
		private readonly System.Windows.Forms.Button m_BrowseButton;
		private System.Windows.Forms.ImageList imageList1;

		public System.Windows.Forms.DataGridView m_DataGrid;

		/// <summary>
		/// Scales a pixel value given at 96 dpi using integer arithmetic, which truncates: 25 at
		/// 144 dpi gives 3600 / 96 = 37.
		/// </summary>
		private int DpiAdjust(int value, int dpi) { return (value * dpi / 96); }


		#region Data Binding Stuff

		protected BindingSource BindingSource { get; } = new BindingSource();
		private readonly ErrorProvider m_ErrorProvider = new ErrorProvider();

		#endregion Data Binding Stuff

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FilePathPanelBase(ApplicationSettingsBase settings, string menuText, string headerText)
			: base(settings)
		{
			MenuText = menuText;
			HeaderText = headerText;

			InitializeComponent();
			// imageList1 is created and loaded from resources inside InitializeComponent, so this
			// line must come after that call.
			m_HeaderIcon = imageList1.Images[0];

			// The dpi is read from the application's main form, not from this panel.
			var dpi = Cyvovo.Core.Application.ApplicationBase.Instance.MainForm.DeviceDpi;
			m_BrowseButton = new System.Windows.Forms.Button
			{
				Text = "...",
				Width = DpiAdjust(25, dpi),
				Visible = false,
			};
			m_BrowseButton.Click += new EventHandler(BrowseButton_Click);
			// The button is a child of the grid, so its Location uses grid coordinates, the same
			// ones GetCellDisplayRectangle returns.
			DataGrid.Controls.Add(m_BrowseButton);

			DataGrid.CellEndEdit += m_DataGridView1CellEndEdit;
			DataGrid.CellBeginEdit += m_DataGridView1CellBeginEdit;

			m_ErrorProvider.SetIconAlignment(m_DataGrid, ErrorIconAlignment.MiddleRight);
			m_ErrorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
		}

		protected DataGridView DataGrid
		{
			get { return m_DataGrid; }
		}

		protected void SetupGrid()
		{
			// With automatic columns off, only the two columns below appear, whatever properties
			// the bound items have.
			DataGrid.AutoGenerateColumns = false;
			DataGrid.AutoSize = true;
			DataGridViewColumn column;
			column = new DataGridViewTextBoxColumn
			{
				DataPropertyName = "Name",
				Name = NovapointConfigurationResources.FilePathPanel_Column1,
				AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells
			};

			DataGrid.Columns.Add(column);

			// This path column has index 1, and every other method in the class reaches the path
			// through that index.
			column = new DataGridViewTextBoxColumn
			{
				DataPropertyName = "Folder",
				Name = NovapointConfigurationResources.FilePathPanel_Column2
			};

			DataGrid.Columns.Add(column);
			// Bound only once both columns exist: Mono makes a cell current as soon as a bound grid gets
			// a column, and CurrentCellChanged places the "..." button against column 1.
			DataGrid.DataSource = BindingSource;
			DataGrid.Dock = DockStyle.Fill;
		}

		private void m_DataGridView1CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			// Hidden so the button does not cover the editing control.
			m_BrowseButton.Visible = false;
		}

		private void m_DataGridView1CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			m_BrowseButton.Visible = true;

			// see if the name is appropriate type for the setting.
			var item = BindingSource[e.RowIndex] as FilePathSettingsItem;
			// Clears earlier error text first. The value checked is always the path in column 1,
			// whichever column finished editing.
			m_DataGrid[e.ColumnIndex, e.RowIndex].ErrorText = "";
			// Any row that is not a FilePathSettingsItem, or is not a folder, goes through the
			// file check.
			if (item != null && item.IsFolder)
			{
				if (!VerifyFolderName(m_DataGrid[1, e.RowIndex].Value as string))
				{
					m_DataGrid[e.ColumnIndex, e.RowIndex].ErrorText = NovapointConfigurationResources.Error_InvalidFolderName;
					// The cleared value is empty, and an empty value passes both checks next time.
					m_DataGrid[e.ColumnIndex, e.RowIndex].Value = "";
				}
			}
			else
			{
				if (!VerifyFileName(m_DataGrid[1, e.RowIndex].Value as string))
				{
					m_DataGrid[e.ColumnIndex, e.RowIndex].ErrorText = NovapointConfigurationResources.Error_InvalidFileName;
					m_DataGrid[e.ColumnIndex, e.RowIndex].Value = "";
				}
			}
		}

		private bool VerifyFileName(string fileName)
		{
			// An empty or null name counts as valid; otherwise the file must already exist.
			return string.IsNullOrEmpty(fileName) || File.Exists(fileName);
		}

		private bool VerifyFolderName(string folderName)
		{
			if (string.IsNullOrEmpty(folderName)) return true;
			// Each path that TranslatePaths yields for the value must pass EnsureDirectoryExists,
			// which is given ParentForm; the first failure returns false.
			foreach (var path in FilePathHelper.TranslatePaths(folderName))
			{
				if (!FilePathHelper.EnsureDirectoryExists(path, ParentForm)) return false;
			}
			return true;
		}

		private void m_DataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			// Passing true selects all of the cell's text when editing starts.
			m_DataGrid.BeginEdit(true);
		}

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            // Uses the current cell's row, which is where PositionBrowseButton placed the button.
            var item = BindingSource[m_DataGrid.CurrentCell.RowIndex] as FilePathSettingsItem;
            if (item != null && item.IsFolder)
            {
                // The dialog opens with the item's existing Folder value and uses its Name as the
                // title; column 1 changes only on OK.
                using var selectPathsDialog = new SelectPathsDialog
                {
                    FilePaths = item.Folder ?? string.Empty,
                    Text = item.Name
                };
                if (selectPathsDialog.ShowDialog(ParentForm) == DialogResult.OK)
                {
                    m_DataGrid[1, m_DataGrid.CurrentCell.RowIndex].Value = selectPathsDialog.FilePaths;
                    m_DataGrid[1, m_DataGrid.CurrentCell.RowIndex].ErrorText = "";
                }
            }
            else if (item != null)
            {
                // CheckFileExists is off, so the dialog can return a name that does not exist;
                // VerifyFileName below then rejects it and clears the cell.
                using var openFileDialog1 = new OpenFileDialog
                {
                    Title = NovapointConfigurationResources.FileBrowserDialog_Title,
                    Multiselect = false,
                    CheckFileExists = false
                };

                if (!string.IsNullOrWhiteSpace(item.Folder) && Directory.Exists(item.Folder))
                {
                    openFileDialog1.InitialDirectory = item.Folder;
                }

                // A null filter becomes empty.
                openFileDialog1.Filter = item.DialogFilter ?? string.Empty;

                var dialogResult = openFileDialog1.ShowDialog(ParentForm);

                if (dialogResult == DialogResult.OK)
                {
                    if (VerifyFileName(openFileDialog1.FileName))
                    {
                        m_DataGrid[1, m_DataGrid.CurrentCell.RowIndex].Value = openFileDialog1.FileName;
                        m_DataGrid[1, m_DataGrid.CurrentCell.RowIndex].ErrorText = "";
                    }
                    else
                    {
                        m_DataGrid[1, m_DataGrid.CurrentCell.RowIndex].ErrorText = NovapointConfigurationResources.Error_InvalidFileName;
                        m_DataGrid[1, m_DataGrid.CurrentCell.RowIndex].Value = "";
                    }
                }
            }
        }

        private void m_DataGridView1_CurrentCellChanged(object sender, EventArgs e)
		{
			if (m_DataGrid.CurrentCell != null)
			{
				PositionBrowseButton();
			}
			else
			{
				// With no current cell, for example when the grid is empty, there is nothing to
				// place the button against.
				m_BrowseButton.Visible = false;
			}
		}

		private void m_DataGridView1_Resize(object sender, EventArgs e)
		{
			// The null check matters because InitializeComponent sets Size and Dock, which can
			// raise Resize before the constructor assigns m_BrowseButton.
			if (m_BrowseButton != null && m_BrowseButton.Visible)
			{
				PositionBrowseButton();
			}
		}

		private void PositionBrowseButton()
		{
			// With no rows the method returns early and leaves the button as it was.
			if (m_DataGrid.Rows.Count <= 0) return;
			var rect = m_DataGrid.GetCellDisplayRectangle(1, m_DataGrid.CurrentCell.RowIndex, true);
			// Trims a cell that runs past the panel: a right edge of 520 against a client right of
			// 500 cuts 20 from the width.
			if (rect.Right > ClientRectangle.Right)
			{
				rect.Width = rect.Width - (rect.Right - ClientRectangle.Right);
			}
			// Right-aligns the button 2 px inside the cell and 1 px below its top: for Right 500,
			// Top 22, Height 22 and width 25, it goes to (473, 23) with height 18.
			m_BrowseButton.Location = new Point(rect.Right - m_BrowseButton.Width - 2, rect.Top + 1);
            m_BrowseButton.Height = rect.Height - 4;
			m_BrowseButton.Visible = true;
		}

		private void m_DataGridView1ColumnDividerWidthChanged(object sender, DataGridViewColumnEventArgs e)
		{
			PositionBrowseButton();
		}

		#region Component Designer generated code

		#region Overrides

		protected override void Dispose(bool disposing)
		{
			// The components container owns imageList1, so disposing it also disposes the image
			// list.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(FilePathPanelBase));
			m_DataGrid = new DataGridView();
			imageList1 = new ImageList(components);
			((ISupportInitialize)m_DataGrid).BeginInit();
			SuspendLayout();
			// 
			// m_DataGrid
			// 
			m_DataGrid.AllowUserToAddRows = false;
			m_DataGrid.AllowUserToDeleteRows = false;
			m_DataGrid.AllowUserToResizeRows = false;
			m_DataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			m_DataGrid.BackgroundColor = SystemColors.Window;
			m_DataGrid.BorderStyle = BorderStyle.None;
			m_DataGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			m_DataGrid.Dock = DockStyle.Fill;
			m_DataGrid.Location = new Point(0, 0);
			m_DataGrid.Name = "m_DataGrid";
			m_DataGrid.RowHeadersVisible = false;
			m_DataGrid.Size = new Size(500, 200);
			m_DataGrid.TabIndex = 0;
			m_DataGrid.CellDoubleClick += m_DataGridView1_CellDoubleClick;
			m_DataGrid.ColumnDividerWidthChanged += m_DataGridView1ColumnDividerWidthChanged;
			m_DataGrid.CurrentCellChanged += m_DataGridView1_CurrentCellChanged;
			m_DataGrid.Resize += m_DataGridView1_Resize;
			// 
			// imageList1
			// 
			imageList1.ImageStream = (ImageListStreamer)resources.GetObject("imageList1.ImageStream");
			imageList1.TransparentColor = Color.Transparent;
			imageList1.Images.SetKeyName(0, "documents-folder.ico");
			// 
			// FilePathPanelBase
			// 
			Controls.Add(m_DataGrid);
			Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			Name = "FilePathPanel";
			Size = new Size(500, 150);
			((ISupportInitialize)m_DataGrid).EndInit();
			ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The logger uses the declaring type found by reflection and falls back to
		/// FilePathPanelBase if that lookup gives null.
		/// </summary>
		private static readonly ILog s_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType ?? typeof(FilePathPanelBase));

	}

}
