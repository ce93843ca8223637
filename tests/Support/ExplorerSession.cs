extern alias professional;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cyvovo.Core.Application;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.Licensing;
using Cyvovo.Novapoint.Core.UI;
using Cyvovo.Novapoint.Core.UI.ExplorerView;
using DevExpress.XtraTreeList.Nodes;
using NovapointProfessional = professional::Cyvovo.Novapoint.NovapointProfessional;

namespace Cyvovo.Novapoint.Tests.Support
{
    /// <summary>
    /// The program as it runs once the licence is granted: the main window with the Model
    /// Explorer, showing the binder given.
    /// </summary>
    internal sealed class ExplorerSession : IDisposable
    {
        public ExplorerSession(string binderFileName)
        {
            Application = Start("/NoServer", binderFileName);
            MainForm.Show();
            Pump();
            View = Find<ModelExplorerView>(MainForm);
            Tree = Find<VirtualExplorerTreeList>(View);
        }

        public NovapointProfessional Application { get; }

        /// <summary>
        /// Runs what the start runs once the licence is granted (the licence itself is refused):
        /// the main window with its views and options pages, and the binder named in args.
        /// </summary>
        public static NovapointProfessional Start(params string[] args)
        {
            var environment = new NovapointEnvironment(NovapointLicenseModeEnum.StandAlone, null, "en", "Norway");
            var license = new NovapointLicense(NovapointProfessional.ApplicationID, NovapointLicenseModeEnum.StandAlone, new string[0]);
            var application = new NovapointProfessional(license, environment);
            Xunit.Assert.True(application.StartLicensed(args));
            return application;
        }

        public Form MainForm => ApplicationBase.Instance.MainForm;

        public ModelExplorerView View { get; }

        public VirtualExplorerTreeList Tree { get; }

        public Binder Binder => Novapoint.CurrentBinder;

        /// <summary>Lets the window handle what is waiting (the tree expands nodes by BeginInvoke).</summary>
        public static void Pump()
        {
            for (int i = 0; i < 5; i++) System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>The visible rows as indented text, "  " a level.</summary>
        public List<string> Rows()
        {
            Pump();
            var rows = new List<string>();
            AddRows(Tree.Nodes, 0, rows);
            return rows;
        }

        /// <summary>The first row whose text is the given one, searched in loaded rows.</summary>
        public TreeListNode Node(string text)
        {
            return Tree.NodesIterator.All.First(n => n.GetDisplayText("Binder") == text);
        }

        public ExplorerViewNodeBase BusinessNode(string text)
        {
            return (ExplorerViewNodeBase)Tree.GetRow(Node(text).Id);
        }

        private static void AddRows(TreeListNodes nodes, int level, List<string> rows)
        {
            foreach (TreeListNode node in nodes)
            {
                if (!node.Visible) continue;
                rows.Add(new string(' ', 2 * level) + node.GetDisplayText("Binder"));
                if (node.Expanded) AddRows(node.Nodes, level + 1, rows);
            }
        }

        /// <summary>The first control of the type below the parent, depth first.</summary>
        public static T Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                T found = child as T ?? Find<T>(child);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Calls a control's protected handler (OnMouseDown, OnKeyDown ...) as input would.</summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        public void Dispose()
        {
            MainForm.Dispose();
        }
    }
}
