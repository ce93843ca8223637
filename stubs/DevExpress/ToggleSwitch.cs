// Stand-in for the DevExpress toggle switch, built on a WinForms check box.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class ToggleSwitch : CheckBox
    {
        public ToggleSwitch()
        {
            Appearance = Appearance.Button;
            Properties = new ToggleSwitchProperties(this);
            CheckedChanged += (s, e) => Toggled?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Toggled;

        public bool IsOn
        {
            get => Checked;
            set => Checked = value;
        }

        public ToggleSwitchProperties Properties { get; }
    }

    public class ToggleSwitchProperties : ISupportInitialize
    {
        private readonly ToggleSwitch m_Owner;

        internal ToggleSwitchProperties(ToggleSwitch owner)
        {
            m_Owner = owner;
        }

        public string OnText { get; set; }

        public string OffText { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
