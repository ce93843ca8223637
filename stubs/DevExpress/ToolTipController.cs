// Stand-in for DevExpress.Utils.ToolTipController and its super tips: when the mouse rests over
// a control that uses the controller, GetActiveObjectInfo asks for the tip of that point and the
// text of its SuperTip items is shown in a WinForms ToolTip.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public class ToolTipItem
    {
        public string Text { get; set; }
    }

    public class SuperToolTip
    {
        public List<ToolTipItem> Items { get; } = new List<ToolTipItem>();
    }

    public class ToolTipControlInfo
    {
        /// <summary>Identifies what the tip is for; the tip stays while the object does not change.</summary>
        public object Object { get; set; }

        public SuperToolTip SuperTip { get; set; }

        /// <summary>
        /// The super tip is reduced to its non-empty item texts joined as plain lines; DevExpress
        /// renders a super tip in its own formatted window instead.
        /// </summary>
        internal string Text => SuperTip == null ? "" : string.Join(Environment.NewLine,
            SuperTip.Items.Select(item => item.Text).Where(text => !string.IsNullOrEmpty(text)));
    }

    public class ToolTipControllerGetActiveObjectInfoEventArgs : EventArgs
    {
        public ToolTipControllerGetActiveObjectInfoEventArgs(Control selectedControl, Point controlMousePosition)
        {
            SelectedControl = selectedControl;
            ControlMousePosition = controlMousePosition;
        }

        public Control SelectedControl { get; }
        public Point ControlMousePosition { get; }

        /// <summary>The tip to show; null or an empty text shows none.</summary>
        public ToolTipControlInfo Info { get; set; }
    }

    public delegate void ToolTipControllerGetActiveObjectInfoEventHandler(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e);

    public class ToolTipController : Component
    {
        private readonly ToolTip m_ToolTip = new ToolTip();
        private readonly Timer m_Timer = new Timer { Interval = 500 };
        private Control m_Control;
        private Point m_Position;
        private object m_ShownObject;
        private bool m_Shown;

        public ToolTipController(IContainer container)
        {
            container?.Add(this);
            m_Timer.Tick += Timer_Tick;
        }

        public event ToolTipControllerGetActiveObjectInfoEventHandler GetActiveObjectInfo;

        internal void Attach(Control control)
        {
            control.MouseMove += Control_MouseMove;
            control.MouseLeave += Control_HideTip;
            control.MouseDown += Control_HideTip;
        }

        internal void Detach(Control control)
        {
            control.MouseMove -= Control_MouseMove;
            control.MouseLeave -= Control_HideTip;
            control.MouseDown -= Control_HideTip;
            if (m_Control == control)
                Hide();
        }

        private void Control_MouseMove(object sender, MouseEventArgs e)
        {
            if (sender == m_Control && e.Location == m_Position)
                return;
            m_Control = (Control)sender;
            m_Position = e.Location;
            if (m_Shown)
            {
                // The tip stays while the mouse is over the same object.
                ToolTipControlInfo info = QueryInfo();
                if (info != null && Equals(info.Object, m_ShownObject) && info.Text.Length > 0)
                    return;
                Hide();
            }
            m_Timer.Stop();
            m_Timer.Start();
        }

        private void Control_HideTip(object sender, EventArgs e)
        {
            Hide();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            m_Timer.Stop();
            if (m_Control == null || m_Control.IsDisposed)
                return;
            ToolTipControlInfo info = QueryInfo();
            if (info == null || info.Text.Length == 0)
                return;
            // This stub shows a plain WinForms ToolTip, placed 12 pixels right of and 20 below the
            // mouse and hidden after 5 seconds, rather than a DevExpress tooltip window.
            m_ToolTip.Show(info.Text, m_Control, new Point(m_Position.X + 12, m_Position.Y + 20), 5000);
            m_ShownObject = info.Object;
            m_Shown = true;
        }

        private ToolTipControlInfo QueryInfo()
        {
            var e = new ToolTipControllerGetActiveObjectInfoEventArgs(m_Control, m_Position);
            GetActiveObjectInfo?.Invoke(this, e);
            return e.Info;
        }

        private void Hide()
        {
            m_Timer.Stop();
            if (m_Shown && m_Control != null && !m_Control.IsDisposed)
                m_ToolTip.Hide(m_Control);
            m_Shown = false;
            m_ShownObject = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_Timer.Dispose();
                m_ToolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
