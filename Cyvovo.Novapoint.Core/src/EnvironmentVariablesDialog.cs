/*
 * A dialog that lists the process environment variables and the special folders from
 * FilePathHelper, sorted by name, with each name wrapped as $name$. On Load, the grid is bound to
 * m_Variables and given two columns. The copy button, Ctrl+C, Ctrl+Insert and a double-click on a
 * row all put the selected $name$ on the clipboard. The copy button is enabled or disabled each
 * time the current cell changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Cyvovo.Novapoint.Core.Properties;

namespace Cyvovo.Novapoint.Core
{
	public class EnvironmentVariablesDialog : Form
	{
		private Button m_CloseButton;
		private DataGridView m_VariableGridView;
		private Button m_CopyButton;

		private readonly BindingList<VariableItem> m_Variables = new BindingList<VariableItem>();

		/// <summary>
		/// Each instance is one bound grid row. Its property names must match the DataPropertyName
		/// strings "Name" and "Value" given in InitializeVariableGrid.
		/// </summary>
		private class VariableItem
		{
			public string Name { get; set; }
			public string Value { get; set; }
		}

		private IContainer components = null;

		public EnvironmentVariablesDialog()
		{
			InitializeComponent();
		}

		private void EnvironmentVariablesDialog_Load(object sender, EventArgs e)
		{
			Text = NovapointConfigurationResources.EnvironmentVariables_Title;
			InitializeVariableGrid();
		}

		private void m_VariableGridView_CurrentCellChanged(object sender, EventArgs e)
		{
			// Before any row is current, GetCurrentVariableName returns null, so the button stays
			// disabled.
			m_CopyButton.Enabled = !string.IsNullOrEmpty(GetCurrentVariableName());
		}

		private void m_VariableGridView_DoubleClick(object sender, EventArgs e)
		{
			// The screen cursor position is converted to grid coordinates. A hit on a header gives
			// RowIndex -1, which the next check skips.
			DataGridView.HitTestInfo hitInfo = m_VariableGridView.HitTest(m_VariableGridView.PointToClient(Cursor.Position).X,
				m_VariableGridView.PointToClient(Cursor.Position).Y);

			if (hitInfo.RowIndex >= 0)
			{
				DataGridViewRow selectedRow = m_VariableGridView.Rows[hitInfo.RowIndex];

				// Only allow copy on data row
				if (selectedRow.Cells.Count == 2)
				{
					Clipboard.SetText(selectedRow.Cells[0].Value.ToString());
				}
			}
		}

		private void m_CopyButton_Click(object sender, EventArgs e)
		{
			CopyCurrentVariableNameToClipboard();
		}

		private void m_CloseButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// These keys are handled here, before the grid gets them, so the grid's own copy never
			// runs. True is returned even when there is nothing to copy.
			if (keyData == (Keys.Control | Keys.C) ||
				keyData == (Keys.Control | Keys.Insert))
			{
				CopyCurrentVariableNameToClipboard();
				return true;
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void InitializeVariableGrid()
		{
			Dictionary<string, string> variables = GetVariables();
			// The list is sorted with the default culture-aware string comparer, not in
			// enumeration order.
			List<string> names = new List<string>(variables.Keys);
			names.Sort();

			foreach (string name in names)
			{
				// For example, the variable PATH is listed as "$PATH$".
				m_Variables.Add(new VariableItem {Name = "$" + name + "$", Value = variables[name]});
			}

			// This is set before binding so that only the two columns added below appear, with no
			// generated duplicates.
			m_VariableGridView.AutoGenerateColumns = false;
			m_VariableGridView.DataSource = m_Variables;

			AddTextBoxColumn(m_VariableGridView, NovapointConfigurationResources.EnvironmentVariables_Name, "Name")
				.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			AddTextBoxColumn(m_VariableGridView, NovapointConfigurationResources.EnvironmentVariables_Value, "Value")
				.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
		}

		private Dictionary<string, string> GetVariables()
		{
			Dictionary<string, string> variables = new Dictionary<string, string>();

			foreach(DictionaryEntry kv in Environment.GetEnvironmentVariables())
			{
				variables.Add(kv.Key.ToString(), kv.Value.ToString());
			}

			// Also include 'special' folders, e.g. application data
			foreach (var kv in FilePathHelper.GetSpecialFolders())
			{
				// On a name clash the environment value is kept. Keys are compared
				// case-sensitively, so names that differ only in case both appear.
				if (!variables.ContainsKey(kv.Key)) variables.Add(kv.Key, kv.Value);
			}

			return variables;
		}

		private void CopyCurrentVariableNameToClipboard()
		{
			var name = GetCurrentVariableName();
			if (!string.IsNullOrEmpty(name))
			{
				Clipboard.SetText(name);
			}
		}

		private string GetCurrentVariableName()
		{
			var cells = m_VariableGridView.CurrentRow?.Cells;
			// Returns null when there is no current row or the row does not have exactly two
			// cells. Otherwise it returns the $-wrapped name.
			return cells?.Count == 2 ? cells[0].Value.ToString() : null;
		}

		private DataGridViewTextBoxColumn AddTextBoxColumn(DataGridView gridView, string title, string prop)
		{
			// The grid's EditMode of EditProgrammatically still keeps users from editing these
			// columns.
			var column = new DataGridViewTextBoxColumn
			{
				HeaderText = title,
				DataPropertyName = prop,
				ReadOnly = false
			};

			gridView.Columns.Add(column);

			return column;
		}

		#region Designer code

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.m_CloseButton = new System.Windows.Forms.Button();
			this.m_VariableGridView = new System.Windows.Forms.DataGridView();
			this.m_CopyButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.m_VariableGridView)).BeginInit();
			this.SuspendLayout();
			// 
			// m_CloseButton
			// 
			this.m_CloseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_CloseButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_CloseButton.Location = new System.Drawing.Point(713, 406);
			this.m_CloseButton.Name = "m_CloseButton";
			this.m_CloseButton.Size = new System.Drawing.Size(75, 32);
			this.m_CloseButton.TabIndex = 0;
			this.m_CloseButton.Text = "Close";
			this.m_CloseButton.UseVisualStyleBackColor = true;
			this.m_CloseButton.Click += new System.EventHandler(this.m_CloseButton_Click);
			// 
			// m_VariableGridView
			// 
			this.m_VariableGridView.AllowUserToAddRows = false;
			this.m_VariableGridView.AllowUserToDeleteRows = false;
			this.m_VariableGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_VariableGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.m_VariableGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.m_VariableGridView.Location = new System.Drawing.Point(12, 12);
			this.m_VariableGridView.MultiSelect = false;
			this.m_VariableGridView.Name = "m_VariableGridView";
			this.m_VariableGridView.RowHeadersVisible = false;
			this.m_VariableGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.m_VariableGridView.ShowCellErrors = false;
			this.m_VariableGridView.ShowCellToolTips = false;
			this.m_VariableGridView.ShowEditingIcon = false;
			this.m_VariableGridView.ShowRowErrors = false;
			this.m_VariableGridView.Size = new System.Drawing.Size(776, 378);
			this.m_VariableGridView.StandardTab = true;
			this.m_VariableGridView.TabIndex = 1;
			this.m_VariableGridView.CurrentCellChanged += new System.EventHandler(this.m_VariableGridView_CurrentCellChanged);
			this.m_VariableGridView.DoubleClick += new System.EventHandler(this.m_VariableGridView_DoubleClick);
			// 
			// m_CopyButton
			// 
			this.m_CopyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.m_CopyButton.Location = new System.Drawing.Point(12, 406);
			this.m_CopyButton.Name = "m_CopyButton";
			this.m_CopyButton.Size = new System.Drawing.Size(137, 32);
			this.m_CopyButton.TabIndex = 2;
			this.m_CopyButton.Text = "Copy to Clipboard";
			this.m_CopyButton.UseVisualStyleBackColor = true;
			this.m_CopyButton.Click += new System.EventHandler(this.m_CopyButton_Click);
			// 
			// EnvironmentVariablesDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_CloseButton;
			this.ClientSize = new System.Drawing.Size(800, 450);
			this.Controls.Add(this.m_CopyButton);
			this.Controls.Add(this.m_VariableGridView);
			this.Controls.Add(this.m_CloseButton);
			this.Name = "EnvironmentVariablesDialog";
			this.Text = "Available Variables";
			this.Load += new System.EventHandler(this.EnvironmentVariablesDialog_Load);
			((System.ComponentModel.ISupportInitialize)(this.m_VariableGridView)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion
	}
}
