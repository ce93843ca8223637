// Stand-in for the DevExpress toggle switch, built on a WinForms check box shown as a button: it
// shows Properties.OnText or OffText and raises Toggled when IsOn changes.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// Unlike the DevExpress ToggleSwitch, which draws a sliding switch, this stub is a push-button
    /// check box whose caption shows OnText or OffText.
    /// </summary>
    public class ToggleSwitch : CheckBox
    {
        public ToggleSwitch()
        {
            Appearance = Appearance.Button;
            TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            Properties = new ToggleSwitchProperties(this);
            CheckedChanged += (s, e) =>
            {
                UpdateText();
                Toggled?.Invoke(this, EventArgs.Empty);
            };
        }

        public event EventHandler Toggled;

        public bool IsOn
        {
            get => Checked;
            set => Checked = value;
        }

        public ToggleSwitchProperties Properties { get; }

        internal void UpdateText()
        {
            Text = IsOn ? Properties.OnText : Properties.OffText;
        }
    }

    public class ToggleSwitchProperties : ISupportInitialize
    {
        private readonly ToggleSwitch m_Owner;
        private string m_OnText;
        private string m_OffText;

        internal ToggleSwitchProperties(ToggleSwitch owner)
        {
            m_Owner = owner;
        }

        public string OnText
        {
            get => m_OnText;
            set
            {
                m_OnText = value;
                m_Owner.UpdateText();
            }
        }

        public string OffText
        {
            get => m_OffText;
            set
            {
                m_OffText = value;
                m_Owner.UpdateText();
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            m_Owner.UpdateText();
        }
    }
}
