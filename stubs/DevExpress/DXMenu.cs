// Stand-in for DevExpress.Utils.Menu: DXMenuItem, DXSubMenuItem and DXMenuItemCollection. The
// items are shown as a WinForms ContextMenuStrip (caption, image, enabled state, font, groups
// and sub-menus); a click calls the item's handler with the DXMenuItem as sender.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils.Svg;

namespace DevExpress.Utils.Menu
{
    public class DXMenuItem
    {
        private readonly EventHandler m_Click;

        public DXMenuItem(string caption, EventHandler click)
        {
            Caption = caption;
            m_Click = click;
        }

        public string Caption { get; set; }
        public object Tag { get; set; }
        public bool Enabled { get; set; } = true;

        /// <summary>Starts a new group: a separator is shown before the item.</summary>
        public bool BeginGroup { get; set; }

        public Image Image { get; set; }

        /// <summary>Kept for the caller; SVG images are not rendered here.</summary>
        public SvgImage SvgImage { get; set; }

        /// <summary>Only Font is used (for example bold for the default action).</summary>
        public AppearanceObject Appearance { get; } = new AppearanceObject();

        internal ToolStripMenuItem CreateToolStripItem()
        {
            var item = new ToolStripMenuItem(Caption, Image) { Enabled = Enabled };
            if (Appearance.Font != null)
                item.Font = Appearance.Font;
            Connect(item);
            return item;
        }

        internal virtual void Connect(ToolStripMenuItem item)
        {
            item.Click += (sender, e) => m_Click?.Invoke(this, e);
        }
    }

    public class DXSubMenuItem : DXMenuItem
    {
        public DXSubMenuItem(string caption, EventHandler click) : base(caption, click)
        {
        }

        public DXMenuItemCollection Items { get; } = new DXMenuItemCollection();

        /// <summary>A sub-menu only opens its items; its own click handler is not called.</summary>
        internal override void Connect(ToolStripMenuItem item)
        {
            item.DropDownItems.AddRange(Items.CreateToolStripItems());
        }
    }

    public class DXMenuItemCollection
    {
        private readonly List<DXMenuItem> m_Items = new List<DXMenuItem>();

        public int Count => m_Items.Count;

        public void Add(DXMenuItem item)
        {
            m_Items.Add(item);
        }

        internal ToolStripItem[] CreateToolStripItems()
        {
            var result = new List<ToolStripItem>();
            foreach (DXMenuItem item in m_Items)
            {
                if (item.BeginGroup && result.Count > 0)
                    result.Add(new ToolStripSeparator());
                result.Add(item.CreateToolStripItem());
            }
            return result.ToArray();
        }
    }
}
