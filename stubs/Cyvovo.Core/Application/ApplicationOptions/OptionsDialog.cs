// Stand-in for the maker's Options dialog: a tree of the pages' MenuText groups with a HeaderText
// node per page; the selected page is shown under its header text and icon. OK saves each page's
// AppSettings (Save), Cancel or closing reloads them (Reload), dropping the changes made.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Cyvovo.Core.UI;

namespace Cyvovo.Core.Application.ApplicationOptions
{
    public class OptionsDialog : Form
    {
        private readonly List<OptionsPanel> m_Panels;
        private readonly TreeView m_PageTree = new TreeView { Dock = DockStyle.Left, Width = 180, HideSelection = false };
        private readonly PictureBox m_HeaderIcon = new PictureBox { Dock = DockStyle.Left, Width = 24, SizeMode = PictureBoxSizeMode.CenterImage };
        private readonly Label m_HeaderText = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };

        public OptionsDialog(IEnumerable<OptionsPanel> panels)
        {
            m_Panels = panels.ToList();
            Text = "Options";
            Size = new Size(760, 480);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;

            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;

            var header = new Panel { Dock = DockStyle.Top, Height = 28 };
            m_HeaderText.Font = new Font(Font.FontFamily, Font.Size + 2, FontStyle.Bold);
            header.Controls.Add(m_HeaderText);
            header.Controls.Add(m_HeaderIcon);

            var pageHost = new Panel { Dock = DockStyle.Fill };
            foreach (OptionsPanel panel in m_Panels)
            {
                panel.Dock = DockStyle.Fill;
                panel.Visible = false;
                pageHost.Controls.Add(panel);

                TreeNode group = m_PageTree.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == panel.MenuText)
                    ?? m_PageTree.Nodes.Add(panel.MenuText);
                group.Nodes.Add(new TreeNode(panel.HeaderText) { Tag = panel });
            }
            m_PageTree.ExpandAll();
            m_PageTree.AfterSelect += (s, e) => ShowPage(e.Node.Tag as OptionsPanel ?? e.Node.Nodes[0].Tag as OptionsPanel);

            Controls.Add(pageHost);
            Controls.Add(header);
            Controls.Add(new Splitter { Dock = DockStyle.Left });
            Controls.Add(m_PageTree);
            Controls.Add(buttons);

            Load += (s, e) =>
            {
                if (m_PageTree.Nodes.Count > 0)
                    m_PageTree.SelectedNode = m_PageTree.Nodes[0].Nodes[0];
            };
            FormClosed += (s, e) =>
            {
                foreach (ApplicationSettingsBase settings in m_Panels.Select(p => p.AppSettings).Distinct())
                {
                    if (DialogResult == DialogResult.OK)
                        settings.Save();
                    else
                        settings.Reload();
                }
            };
        }

        private void ShowPage(OptionsPanel page)
        {
            foreach (OptionsPanel panel in m_Panels)
                panel.Visible = panel == page;
            m_HeaderText.Text = page.HeaderText;
            m_HeaderIcon.Image = page.HeaderIcon;
        }
    }
}
