using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace Cyvovo.Novapoint.Core.UI
{
    partial class ModelExplorerView
    {
        private DevExpress.Utils.ToolTipController toolTipController;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonRefresh;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
        private System.Windows.Forms.ToolStripMenuItem showAssociationsForFeaturesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showResultFeaturesFromTasksToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem filterOnlyOnTasksToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showFeatures;
        private System.Windows.Forms.ToolStripMenuItem showNetElements;
        private static ExplorerView.Explorer.Controls.ExplorerViewSearchControl devExSearchControl;
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent(float split, ExplorerView.Explorer.ViewSettings viewSettings)
        {
            this.components = new System.ComponentModel.Container();
            this.m_VirtualTreeList = new ExplorerView.VirtualExplorerTreeList(viewSettings);
            this.toolTipController = new DevExpress.Utils.ToolTipController(this.components);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModelExplorerView));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            devExSearchControl = new ExplorerView.Explorer.Controls.ExplorerViewSearchControl();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.showAssociationsForFeaturesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showResultFeaturesFromTasksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.filterOnlyOnTasksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showFeatures = new System.Windows.Forms.ToolStripMenuItem();
            this.showNetElements = new System.Windows.Forms.ToolStripMenuItem();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_VirtualTreeList)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, split));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_VirtualTreeList, 0, 1);
            this.tableLayoutPanel1.Size = new System.Drawing.Size(97, 482);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel2.Controls.Add(this.toolStrip1, 1, 0);
            this.tableLayoutPanel2.Controls.Add(devExSearchControl, 0, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(97, 35);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonRefresh,
            this.toolStripDropDownButton1});
            this.toolStrip1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.AutoSize = true;
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.BackColor = System.Drawing.Color.Transparent;
            // 
            // toolStripButtonRefresh
            // 
            this.toolStripButtonRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonRefresh.Name = "toolStripButtonRefresh";
            this.toolStripButtonRefresh.AutoSize = true;
            this.toolStripButtonRefresh.Text = "";
            this.toolStripButtonRefresh.ToolTipText = "";
            this.toolStripButtonRefresh.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolStripButtonRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonRefresh.Click += new System.EventHandler(this.toolStripButtonRefresh_Click);
            // 
            // toolStripDropDownButton1
            // 
            this.toolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showAssociationsForFeaturesToolStripMenuItem,
            this.showResultFeaturesFromTasksToolStripMenuItem,
            this.filterOnlyOnTasksToolStripMenuItem,
            this.showFeatures,
            this.showNetElements});
            this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            this.toolStripDropDownButton1.AutoSize = true;
            this.toolStripDropDownButton1.Text = "";
            this.toolStripDropDownButton1.ToolTipText = "";
            this.toolStripDropDownButton1.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolStripDropDownButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            // 
            // showAssociationsForFeaturesToolStripMenuItem
            // 
            this.showAssociationsForFeaturesToolStripMenuItem.CheckOnClick = true;
            this.showAssociationsForFeaturesToolStripMenuItem.Name = "showAssociationsForFeaturesToolStripMenuItem";
            this.showAssociationsForFeaturesToolStripMenuItem.Size = new System.Drawing.Size(288, 26);
            this.showAssociationsForFeaturesToolStripMenuItem.Text = ExplorerView.Resources.ShowAssociationsForFeatures;
            this.showAssociationsForFeaturesToolStripMenuItem.CheckedChanged += new System.EventHandler(this.showAssociationsForFeaturesToolStripMenuItem_CheckedChanged);
            this.showAssociationsForFeaturesToolStripMenuItem.Click += new System.EventHandler(this.showAssociationsForFeaturesToolStripMenuItem_Click);
            // 
            // showResultFeaturesFromTasksToolStripMenuItem
            // 
            this.showResultFeaturesFromTasksToolStripMenuItem.CheckOnClick = true;
            this.showResultFeaturesFromTasksToolStripMenuItem.Name = "showResultFeaturesFromTasksToolStripMenuItem";
            this.showResultFeaturesFromTasksToolStripMenuItem.Size = new System.Drawing.Size(288, 26);
            this.showResultFeaturesFromTasksToolStripMenuItem.Text = ExplorerView.Resources.ShowResultFeaturesForTasks;
            this.showResultFeaturesFromTasksToolStripMenuItem.CheckedChanged += new System.EventHandler(this.showResultFeaturesFromTasksToolStripMenuItem_CheckedChanged);
            // 
            // filterOnlyOnTasksToolStripMenuItem
            // 
            this.filterOnlyOnTasksToolStripMenuItem.CheckOnClick = true;
            this.filterOnlyOnTasksToolStripMenuItem.Name = "filterOnlyOnTasksToolStripMenuItem";
            this.filterOnlyOnTasksToolStripMenuItem.Size = new System.Drawing.Size(288, 26);
            this.filterOnlyOnTasksToolStripMenuItem.Text = ExplorerView.Resources.FilterOnlyOnTasks;
            this.filterOnlyOnTasksToolStripMenuItem.CheckedChanged += new System.EventHandler(this.filterOnlyOnTasksToolStripMenuItem_CheckedChanged);
            // 
            // showNetElements
            // 
            this.showNetElements.CheckOnClick = true;
            this.showNetElements.Name = "showNetElementsToolStripMenuItem";
            this.showNetElements.Size = new System.Drawing.Size(288, 26);
            this.showNetElements.Text = ExplorerView.Resources.ShowNetElements;
            this.showNetElements.CheckedChanged += new System.EventHandler(this.showNetElementsToolStripMenuItem_CheckedChanged);
            // 
            // showFeatures
            // 
            this.showFeatures.CheckOnClick = true;
            this.showFeatures.Name = "showFeaturesToolStripMenuItem";
            this.showFeatures.Size = new System.Drawing.Size(288, 26);
            this.showFeatures.Text = ExplorerView.Resources.ShowFeatures;
            this.showFeatures.CheckedChanged += new System.EventHandler(this.showFeaturesToolStripMenuItem_CheckedChanged);
            // 
            // m_VirtualTreeList
            // 
            this.m_VirtualTreeList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_VirtualTreeList.Visible = true;
            this.m_VirtualTreeList.Name = "m_VirtualTreeList";
            this.m_VirtualTreeList.Size = new System.Drawing.Size(50, 450);
            this.m_VirtualTreeList.MinWidth = 50;
            this.m_VirtualTreeList.ToolTipController = this.toolTipController;
            this.m_VirtualTreeList.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.m_VirtualTreeList.BorderStyle = BorderStyles.NoBorder;
            this.m_VirtualTreeList.Enabled = true;
            // 
            // devExSearchControl
            // 
            devExSearchControl.Client = this.m_VirtualTreeList;
            devExSearchControl.Dock = System.Windows.Forms.DockStyle.Fill;
            devExSearchControl.Location = new System.Drawing.Point(4, 4);
            devExSearchControl.MinimumSize = new System.Drawing.Size(32, 20);
            devExSearchControl.Name = "searchControl";
            devExSearchControl.Properties.ShowDefaultButtonsMode = ShowDefaultButtonsMode.AutoChangeSearchToClear;
            devExSearchControl.Properties.ShowMRUButton = true;
            devExSearchControl.Properties.Client = this.m_VirtualTreeList;
            devExSearchControl.Size = new System.Drawing.Size(154, 20);
            devExSearchControl.TabIndex = 14;
            devExSearchControl.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            devExSearchControl.BorderStyle = BorderStyles.Simple;
            devExSearchControl.Properties.FindDelay = 1000;
            devExSearchControl.Properties.EditValueChanged += new System.EventHandler(this.Properties_EditValueChanged);
            devExSearchControl.Searching += new System.EventHandler<System.EventArgs>(this.devExSearchControl_Searching);
            devExSearchControl.Visible = true;
            devExSearchControl.Enabled = true;
            // 
            // ModelExplorerView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ModelExplorerView";
            this.Size = new System.Drawing.Size(50, 450);
            this.MinimumSize = new System.Drawing.Size(30, 50);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_VirtualTreeList)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
