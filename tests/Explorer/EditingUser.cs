using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Cyvovo.Core.Model;
using Cyvovo.Novapoint.Core.UI;
using Cyvovo.Novapoint.Tests.Support;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Resources = Cyvovo.Novapoint.Core.UI.ExplorerView.Resources;

namespace Cyvovo.Novapoint.Tests.Explorer
{
    /// <summary>
    /// A binder for the editing and developer tests: the active Road model (folders, tasks, a
    /// composite, features, links, a server) and a loaded Bridge model that is not active.
    /// </summary>
    internal static class EditingFiles
    {
        public const string Road = @"<Model Id='11111111-1111-1111-1111-111111111111' Name='Road'>
  <FeatureCatalogue Name='NVDB' Version='2.4' PersistentId='nvdb' Owner='SVV' Producer='Brimeto'/>
  <Server ServerName='qmm.example' QMMName='qmm' ModelSchemaName='road' UseSSL='true'/>
  <FeatureType Id='10' Name='Road line'/>
  <Feature Id='1' Type='10' Name='Centre'><Location NetElement='100'/></Feature>
  <Feature Id='2' Type='10' Name='Edge' State='ReadOnly'><Location NetElement='102'/></Feature>
  <Feature Id='3' Type='10' Name='Kerb'/>
  <Feature Id='4' Type='10' Name='Historic' VersionEnd='2020-01-01T00:00:00'/>
  <Link Id='100' Name='L1'><Part Number='1'/></Link>
  <Link Id='101' Name='L2' State='ReadOnly'/>
  <Link Id='102' Name='L3'/>
  <Tasks Id='1'>
    <Folder Id='2' Name='Design'>
      <Task Id='3' Name='Alignment' Tag='ALIGN'>
        <Execution Name='Run 1' Time='2024-01-01T10:00:00'><Result NetElements='100'><Type Id='10' Features='1 99'/></Result></Execution>
      </Task>
      <Task Id='4' Name='Locked' Tag='ALIGN' ReadOnly='true'/>
      <Task Id='8' Name='Terrain' Tag='TERRAIN'/>
    </Folder>
    <Folder Id='5' Name='Old' ReadOnly='true'/>
    <Folder Id='9' Name='Work'/>
    <Composite Id='6' Name='Paving' Tag='PAVING' Restricted='true' Allow='ALIGN'>
      <Task Id='7' Name='Profile' Tag='PROFILE'/>
    </Composite>
  </Tasks>
</Model>";

        public const string Bridge = @"<Model Id='33333333-3333-3333-3333-333333333333' Name='Bridge'>
  <Tasks Id='1'><Folder Id='2' Name='Piers'><Task Id='3' Name='Pier task' Tag='PIER'/></Folder></Tasks>
</Model>";

        /// <summary>The program on these files, its settings menu showing features and net elements or not.</summary>
        public static ExplorerSession Open(bool features = false)
        {
            var session = new ExplorerSession(Write());
            DetachEarlierTrees(session.Tree);
            var settings = (ToolStripDropDownButton)ExplorerSession.Find<ToolStrip>(session.View).Items.Cast<ToolStripItem>().Last();
            foreach (ToolStripMenuItem item in settings.DropDownItems)
                item.Checked = features && (item.Text == Resources.ShowFeatures || item.Text == Resources.ShowNetElements);
            ExplorerSession.Pump();
            return session;
        }

        /// <summary>
        /// The program has one explorer, but the tests start several in one process: the nodes'
        /// static Changed event still holds the trees of those started before, and one that never
        /// showed a binder fails on a change. Only the running tree is left on it.
        /// </summary>
        private static void DetachEarlierTrees(TreeList tree)
        {
            FieldInfo changed = typeof(ExplorerViewNodeBase).GetField("Changed", BindingFlags.NonPublic | BindingFlags.Static);
            Delegate handlers = (Delegate)changed.GetValue(null);
            changed.SetValue(null, Delegate.Combine(handlers.GetInvocationList().Where(h => h.Target == tree).ToArray()));
        }

        /// <summary>Writes the files to a new temp folder and returns the binder's file name.</summary>
        private static string Write()
        {
            string folder = Path.Combine(Path.GetTempPath(), "editing-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Road.npmodel"), Road);
            File.WriteAllText(Path.Combine(folder, "Bridge.npmodel"), Bridge);
            File.WriteAllText(Path.Combine(folder, "Project.npbinder"),
                "<Binder Name='Project'><Model File='Road.npmodel' Active='true'/><Model File='Bridge.npmodel'/></Binder>");
            return Path.Combine(folder, "Project.npbinder");
        }
    }

    /// <summary>
    /// A user at the tree: mouse and keys go in through the control's own input handlers (the
    /// protected OnMouseDown, OnMouseMove, OnMouseUp and OnKeyDown), so the explorer's event
    /// handlers and the drag behaviour see them as they see the user's.
    /// </summary>
    internal sealed class EditingUser
    {
        private readonly ExplorerSession m_Session;

        public EditingUser(ExplorerSession session)
        {
            m_Session = session;
        }

        private TreeList Tree => m_Session.Tree;

        /// <summary>A point on the row's text; lower: in its lower half.</summary>
        public Point PointOf(string text, bool lower = false)
        {
            Rectangle cell = Tree.ViewInfo.RowsInfo[m_Session.Node(text)].Cells[0].Bounds;
            return new Point(cell.X + 4, cell.Y + (lower ? cell.Height * 3 / 4 : cell.Height / 4));
        }

        public void Expand(string text)
        {
            m_Session.Node(text).Expanded = true;
            ExplorerSession.Pump();
        }

        public void Click(string text, MouseButtons button = MouseButtons.Left)
        {
            Point point = PointOf(text);
            Mouse("OnMouseDown", button, point);
            Mouse("OnMouseUp", button, point);
            ExplorerSession.Pump();
        }

        /// <summary>Adds the row to the selection, as a Ctrl+click does.</summary>
        public void AddToSelection(string text)
        {
            Tree.SelectNode(m_Session.Node(text));
        }

        /// <summary>Right-clicks the row and returns the context menu shown; null when none is.</summary>
        public ContextMenuStrip RightClick(string text)
        {
            FieldInfo shown = typeof(TreeList).GetField("m_ContextMenu", BindingFlags.NonPublic | BindingFlags.Instance);
            ((IDisposable)shown.GetValue(Tree))?.Dispose();
            shown.SetValue(Tree, null);
            Click(text, MouseButtons.Right);
            return (ContextMenuStrip)shown.GetValue(Tree);
        }

        /// <summary>The items of the row's context menu.</summary>
        public string[] MenuItems(string text)
        {
            ContextMenuStrip menu = RightClick(text);
            menu?.Close();
            return menu?.Items.OfType<ToolStripMenuItem>().Select(item => item.Text).ToArray() ?? new string[0];
        }

        /// <summary>Right-clicks the row and clicks the menu item with the text.</summary>
        public void Menu(string text, string item)
        {
            ContextMenuStrip menu = RightClick(text);
            ToolStripItem menuItem = menu.Items.Cast<ToolStripItem>().First(i => i.Text == item);
            menu.Close();
            menuItem.PerformClick();
            ExplorerSession.Pump();
        }

        public void Key(Keys key)
        {
            ExplorerSession.Raise(Tree, "OnKeyDown", new KeyEventArgs(key));
            ExplorerSession.Pump();
        }

        /// <summary>Types the text into the open editor and presses Enter.</summary>
        public void Type(string text)
        {
            Control editor = Tree.ActiveEditor ?? throw new InvalidOperationException("No editor is open.");
            editor.Text = text;
            ExplorerSession.Raise(editor, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            ExplorerSession.Pump();
        }

        /// <summary>Presses on the row, moves the mouse through the points and releases it at the last.</summary>
        public void Drag(string text, params Point[] points)
        {
            Point start = PointOf(text);
            Mouse("OnMouseDown", MouseButtons.Left, start);
            foreach (Point point in points)
                Mouse("OnMouseMove", MouseButtons.Left, point);
            Mouse("OnMouseUp", MouseButtons.Left, points.Last());
            ExplorerSession.Pump();
        }

        /// <summary>
        /// Drags the row out of the tree onto the other window and drops it there. Leaving the tree
        /// starts the system drag (X11 here), which runs its own loop until a key or button ends it:
        /// a mouse move, posted before the drag, lets it find the window under the pointer, and the
        /// window's DragEnter posts the Escape that ends it, turned into a drop when asked.
        /// </summary>
        public void DragOut(string text, OtherWindow window)
        {
            Cursor.Position = window.PointToScreen(new Point(window.ClientSize.Width / 2, window.ClientSize.Height / 2));
            Post(0x200, IntPtr.Zero); // WM_MOUSEMOVE
            window.Entered += () => Post(0x100, (IntPtr)Keys.Escape); // WM_KEYDOWN
            QueryContinueDragEventHandler drop = (sender, e) => e.Action = window.Queries != null ? DragAction.Drop : DragAction.Cancel;
            Control view = m_Session.View;
            view.QueryContinueDrag += drop;
            // Should the window never be entered, the drag is ended after a while all the same.
            using (new System.Threading.Timer(_ => Tree.BeginInvoke((Action)(() => Post(0x100, (IntPtr)Keys.Escape))), null, 10000, -1))
            {
                Point start = PointOf(text);
                Drag(text, new Point(start.X + 20, start.Y), new Point(Tree.Width + 20, start.Y));
            }
            view.QueryContinueDrag -= drop;
        }

        /// <summary>Posts a message to the tree's thread queue (Mono's XplatUI, as the system does).</summary>
        private void Post(int message, IntPtr wParam)
        {
            Assembly winForms = typeof(Control).Assembly;
            Type msg = winForms.GetType("System.Windows.Forms.Msg");
            MethodInfo post = winForms.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage",
                BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
            post.Invoke(null, new object[] { Tree.Handle, Enum.ToObject(msg, message), wParam, IntPtr.Zero });
        }

        private void Mouse(string method, MouseButtons button, Point point)
        {
            ExplorerSession.Raise(Tree, method, new MouseEventArgs(button, method == "OnMouseMove" ? 0 : 1, point.X, point.Y, 0));
        }
    }

    /// <summary>Another window of the program that takes the list of queries dropped on it.</summary>
    internal sealed class OtherWindow : Form
    {
        public OtherWindow()
        {
            Rectangle screen = Screen.PrimaryScreen.Bounds;
            StartPosition = FormStartPosition.Manual;
            Bounds = new Rectangle(screen.Right - 160, screen.Bottom - 160, 150, 150);
            TopMost = true;
            AllowDrop = true;
            ShowInTaskbar = false;
        }

        public event Action Entered;

        /// <summary>The queries handed over when the drag entered.</summary>
        public List<IQuery> Queries { get; private set; }

        public List<IQuery> Dropped { get; private set; }

        protected override void OnDragEnter(DragEventArgs e)
        {
            Queries = e.Data.GetData(typeof(List<IQuery>)) as List<IQuery>;
            e.Effect = DragDropEffects.Copy;
            Entered?.Invoke();
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            e.Effect = DragDropEffects.Copy;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            Dropped = e.Data.GetData(typeof(List<IQuery>)) as List<IQuery>;
        }
    }
}
