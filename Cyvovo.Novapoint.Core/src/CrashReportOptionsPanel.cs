/*
 * Shows one privacy option, whether crash reports are sent, as a toggle that reads and writes
 * NovapointConfiguration.IsSendCrashReportsEnabled. On Load, the resource texts replace the
 * designer's placeholder label texts, and the toggle is set from the stored flag. Each toggle
 * change writes the flag straight back and refreshes the Yes/No label.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Cyvovo.Core.UI;
using Cyvovo.Novapoint.Core.Properties;

namespace Cyvovo.Novapoint.Core
{
	public class CrashReportOptionsPanel : OptionsPanel
	{
		private FlowLayoutPanel flowLayoutPanel1;
		private Label m_DescriptionLabel;
		private FlowLayoutPanel flowLayoutPanel2;
		private Label m_PromptLabel;
		private ToggleSwitch m_Toggle;
		private Label m_YesNoLabel;
		private IContainer components = null;

		/// <summary>
		/// The base class gets an empty settings object because this panel's one value lives in
		/// NovapointConfiguration, not in these settings.
		/// </summary>
		public CrashReportOptionsPanel() : base(DummySettings.Default)
		{
			MenuText = NovapointConfigurationResources.MenuText_Privacy;
			HeaderText = NovapointConfigurationResources.HeaderText_CrashReport;

			InitializeComponent();
		}

		private void CrashReportOptionsPanel_Load(object sender, EventArgs e)
		{
			m_DescriptionLabel.Text = NovapointConfigurationResources.CrashReport_Description;
			m_PromptLabel.Text = NovapointConfigurationResources.CrashReport_Prompt;

			m_Toggle.IsOn = NovapointConfiguration.IsSendCrashReportsEnabled;
			UpdateYesNoLabel();
		}

		private void m_Toggle_Toggled(object sender, EventArgs e)
		{
			NovapointConfiguration.IsSendCrashReportsEnabled = m_Toggle.IsOn;
			UpdateYesNoLabel();
		}

		private void UpdateYesNoLabel()
		{
			// The label follows the stored flag, not the toggle, so it shows the value that was
			// actually saved.
			m_YesNoLabel.Text = NovapointConfiguration.IsSendCrashReportsEnabled
					? NovapointConfigurationResources.Yes 
					: NovapointConfigurationResources.No;
        }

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
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.m_DescriptionLabel = new System.Windows.Forms.Label();
			this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
			this.m_PromptLabel = new System.Windows.Forms.Label();
			this.m_Toggle = new DevExpress.XtraEditors.ToggleSwitch();
			this.m_YesNoLabel = new System.Windows.Forms.Label();
			this.flowLayoutPanel1.SuspendLayout();
			this.flowLayoutPanel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_Toggle.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.m_DescriptionLabel);
			this.flowLayoutPanel1.Controls.Add(this.flowLayoutPanel2);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(400, 110);
			this.flowLayoutPanel1.TabIndex = 1;
			// 
			// m_DescriptionLabel
			// 
			this.m_DescriptionLabel.AutoSize = true;
			this.m_DescriptionLabel.Location = new System.Drawing.Point(2, 0);
			this.m_DescriptionLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.m_DescriptionLabel.Name = "m_DescriptionLabel";
			this.m_DescriptionLabel.Size = new System.Drawing.Size(394, 39);
			this.m_DescriptionLabel.TabIndex = 0;
			this.m_DescriptionLabel.Text = "Quadri can automatically collect analytics information and send it to Brimeto to" +
    " help improve the quality and performance of the software. This information is " +
    "submitted anonymously.";
			// 
			// flowLayoutPanel2
			// 
			this.flowLayoutPanel2.Controls.Add(this.m_PromptLabel);
			this.flowLayoutPanel2.Controls.Add(this.m_Toggle);
			this.flowLayoutPanel2.Controls.Add(this.m_YesNoLabel);
			this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanel2.Location = new System.Drawing.Point(2, 41);
			this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(2);
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			this.flowLayoutPanel2.Size = new System.Drawing.Size(394, 33);
			this.flowLayoutPanel2.TabIndex = 1;
			// 
			// m_PromptLabel
			// 
			this.m_PromptLabel.AutoSize = true;
			this.m_PromptLabel.Location = new System.Drawing.Point(2, 0);
			this.m_PromptLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.m_PromptLabel.Name = "m_PromptLabel";
			this.m_PromptLabel.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
			this.m_PromptLabel.Size = new System.Drawing.Size(263, 18);
			this.m_PromptLabel.TabIndex = 0;
			this.m_PromptLabel.Text = "Participate in the Quadri quality improvement program?\n";
			// 
			// m_Toggle
			// 
			this.m_Toggle.Location = new System.Drawing.Point(275, 2);
			this.m_Toggle.Margin = new System.Windows.Forms.Padding(8, 2, 2, 2);
			this.m_Toggle.Name = "m_Toggle";
			this.m_Toggle.Properties.OffText = "No";
			this.m_Toggle.Properties.OnText = "Yes";
			this.m_Toggle.Size = new System.Drawing.Size(48, 18);
			this.m_Toggle.TabIndex = 1;
			this.m_Toggle.Toggled += new System.EventHandler(this.m_Toggle_Toggled);
			// 
			// m_YesNoLabel
			// 
			this.m_YesNoLabel.AutoSize = true;
			this.m_YesNoLabel.Location = new System.Drawing.Point(328, 0);
			this.m_YesNoLabel.Name = "m_YesNoLabel";
			this.m_YesNoLabel.Padding = new System.Windows.Forms.Padding(5, 5, 0, 0);
			this.m_YesNoLabel.Size = new System.Drawing.Size(26, 18);
			this.m_YesNoLabel.TabIndex = 2;
			this.m_YesNoLabel.Text = "No";
			// 
			// CrashReportOptionsPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.flowLayoutPanel1);
			this.Margin = new System.Windows.Forms.Padding(2);
			this.Name = "CrashReportOptionsPanel";
			this.Size = new System.Drawing.Size(400, 110);
			this.Load += new System.EventHandler(this.CrashReportOptionsPanel_Load);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.flowLayoutPanel2.ResumeLayout(false);
			this.flowLayoutPanel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_Toggle.Properties)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Has no properties of its own. Default wraps one instance with Synchronized so that all
		/// access to it is synchronized.
		/// </summary>
		private class DummySettings : ApplicationSettingsBase
		{
			public static DummySettings Default { get; } = (DummySettings)Synchronized(new DummySettings());
		}
	}
}
