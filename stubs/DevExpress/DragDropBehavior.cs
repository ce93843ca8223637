// Stand-in for DevExpress.Utils.Behaviors (BehaviorManager) and DevExpress.Utils.DragDrop
// (DragDropBehavior, its event arguments, DragDropActions and DragDropManager): a drag inside
// one control, started by pressing on a tree row and moving the mouse. Over the control it
// raises DragOver, a release raises DragDrop, and leaving the control raises DragLeave.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.Utils.Behaviors
{
    /// <summary>Something attached to a control by a BehaviorManager.</summary>
    public abstract class Behavior
    {
        internal abstract void Attach(Control control);
        internal abstract void Detach();
    }

    public class BehaviorManager : IDisposable
    {
        private readonly List<Behavior> m_Behaviors = new List<Behavior>();

        /// <summary>Creates a behaviour, lets the caller configure it and attaches it to the control.</summary>
        public void Attach<TBehavior>(Control control, Action<TBehavior> configure) where TBehavior : Behavior, new()
        {
            var behavior = new TBehavior();
            configure?.Invoke(behavior);
            behavior.Attach(control);
            m_Behaviors.Add(behavior);
        }

        public void Dispose()
        {
            foreach (Behavior behavior in m_Behaviors)
                behavior.Detach();
            m_Behaviors.Clear();
        }
    }
}

namespace DevExpress.Utils.DragDrop
{
    public enum DragDropActions
    {
        None,
        Move
    }

    public class DragDropBehaviorProperties
    {
        public bool AllowDrop { get; set; } = true;

        /// <summary>Marks the row under the mouse while a drop there is allowed.</summary>
        public bool InsertIndicatorVisible { get; set; } = true;

        /// <summary>No drag preview is drawn by the stand-in.</summary>
        public bool PreviewVisible { get; set; }
    }

    /// <summary>
    /// A drop: Source and Target are the control, the data are the dragged tree nodes
    /// (TreeListNode[], so GetData&lt;IEnumerable&lt;TreeListNode&gt;&gt;() and
    /// GetData&lt;IEnumerable&lt;object&gt;&gt;() both return them) and Location is in screen
    /// coordinates.
    /// </summary>
    public class DragDropEventArgs : EventArgs
    {
        private readonly object m_Data;

        internal DragDropEventArgs(object source, object target, object data, Point location, DragDropActions action)
        {
            Source = source;
            Target = target;
            m_Data = data;
            Location = location;
            Action = action;
        }

        public object Source { get; }
        public object Target { get; }
        public Point Location { get; }
        public DragDropActions Action { get; set; }
        public bool Handled { get; set; }

        /// <summary>The cursor to show; null leaves the choice to the action.</summary>
        public Cursor Cursor { get; set; }

        /// <summary>The dragged data when it is a T, otherwise default(T).</summary>
        public T GetData<T>()
        {
            return m_Data is T data ? data : default(T);
        }
    }

    public class DragOverEventArgs : DragDropEventArgs
    {
        private readonly DragDropActions m_DefaultAction;

        internal DragOverEventArgs(object source, object target, object data, Point location, DragDropActions defaultAction)
            : base(source, target, data, location, defaultAction)
        {
            m_DefaultAction = defaultAction;
        }

        /// <summary>
        /// Sets the action the behaviour itself would take: Move over a row that is not dragged
        /// and that the tree's DragObjectOver accepts, otherwise None.
        /// </summary>
        public void Default()
        {
            Action = m_DefaultAction;
            Cursor = null;
        }
    }

    public class DragLeaveEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class DragDropManager
    {
        public static DragDropManager Default { get; } = new DragDropManager();

        internal DragDropBehavior ActiveBehavior { get; set; }

        /// <summary>Ends the drag in progress without a drop.</summary>
        public void CancelDragDrop()
        {
            ActiveBehavior?.EndDrag();
        }
    }

    public class DragDropBehavior : Behaviors.Behavior
    {
        private Control m_Control;
        private Cursor m_OriginalCursor;
        private Point m_DownPoint;
        private TreeListNode m_PressedNode;
        private bool m_Dragging;
        private bool m_Outside;
        private object m_Data;
        private DragDropActions m_Action;

        public DragDropBehaviorProperties Properties { get; } = new DragDropBehaviorProperties();

        public event EventHandler<DragOverEventArgs> DragOver;
        public event EventHandler<DragDropEventArgs> DragDrop;
        public event EventHandler<DragLeaveEventArgs> DragLeave;

        internal override void Attach(Control control)
        {
            m_Control = control;
            control.MouseDown += Control_MouseDown;
            control.MouseMove += Control_MouseMove;
            control.MouseUp += Control_MouseUp;
        }

        internal override void Detach()
        {
            EndDrag();
            if (m_Control == null)
                return;
            m_Control.MouseDown -= Control_MouseDown;
            m_Control.MouseMove -= Control_MouseMove;
            m_Control.MouseUp -= Control_MouseUp;
            m_Control = null;
        }

        private TreeList TreeList => m_Control as TreeList;

        private void Control_MouseDown(object sender, MouseEventArgs e)
        {
            EndDrag();
            TreeListHitInfo hit = TreeList?.CalcHitInfo(e.Location);
            bool onRow = hit?.Node != null && hit.HitInfoType != HitInfoType.Button;
            m_PressedNode = e.Button == MouseButtons.Left && onRow && Properties.AllowDrop ? hit.Node : null;
            m_DownPoint = e.Location;
        }

        private void Control_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_PressedNode == null || (e.Button & MouseButtons.Left) == 0)
                return;
            if (!m_Dragging)
            {
                Size dragSize = SystemInformation.DragSize;
                if (Math.Abs(e.X - m_DownPoint.X) <= dragSize.Width / 2 && Math.Abs(e.Y - m_DownPoint.Y) <= dragSize.Height / 2)
                    return;
                StartDrag();
            }
            Track(e.Location);
        }

        private void Control_MouseUp(object sender, MouseEventArgs e)
        {
            if (m_Dragging && !m_Outside && m_Action != DragDropActions.None)
            {
                var args = new DragDropEventArgs(m_Control, m_Control, m_Data, m_Control.PointToScreen(e.Location), m_Action);
                DragDrop?.Invoke(this, args);
            }
            EndDrag();
        }

        private void StartDrag()
        {
            m_Dragging = true;
            m_Outside = false;
            m_Data = TreeList?.GetDragNodes(m_PressedNode);
            m_OriginalCursor = m_Control.Cursor;
            if (TreeList != null)
                TreeList.DragStarted = true;
            DragDropManager.Default.ActiveBehavior = this;
        }

        private void Track(Point point)
        {
            if (!m_Control.ClientRectangle.Contains(point))
            {
                m_Action = DragDropActions.None;
                TreeList?.SetDropTarget(null);
                if (!m_Outside)
                {
                    m_Outside = true;
                    DragLeave?.Invoke(this, new DragLeaveEventArgs());
                }
                return;
            }
            m_Outside = false;
            TreeListNode target = TreeList?.CalcHitInfo(point).Node;
            var args = new DragOverEventArgs(m_Control, m_Control, m_Data, m_Control.PointToScreen(point), DefaultAction(target, point));
            DragOver?.Invoke(this, args);
            if (!m_Dragging)
                return;
            m_Action = args.Action;
            m_Control.Cursor = args.Cursor ?? (m_Action == DragDropActions.None ? Cursors.No : Cursors.Default);
            bool marked = Properties.InsertIndicatorVisible && m_Action != DragDropActions.None;
            TreeList?.SetDropTarget(marked ? target : null);
        }

        private DragDropActions DefaultAction(TreeListNode target, Point point)
        {
            if (target == null || Array.IndexOf((TreeListNode[])m_Data, target) >= 0)
                return DragDropActions.None;
            return TreeList.IsValidDropTarget(target, point) ? DragDropActions.Move : DragDropActions.None;
        }

        internal void EndDrag()
        {
            if (m_Dragging && m_Control != null && !m_Control.IsDisposed)
            {
                m_Control.Cursor = m_OriginalCursor;
                m_Control.Capture = false;
                TreeList?.SetDropTarget(null);
            }
            if (DragDropManager.Default.ActiveBehavior == this)
                DragDropManager.Default.ActiveBehavior = null;
            m_Dragging = false;
            m_PressedNode = null;
            m_Data = null;
            m_Action = DragDropActions.None;
        }
    }
}
