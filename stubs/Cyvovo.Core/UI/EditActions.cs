// Stand-in for the framework's edit actions "Cut" and "Paste": they act on the clipboard support
// (IClipboardSupport) of the main window's view that holds the focus, else of its first such view.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cyvovo.Core.Actions;
using Cyvovo.Core.Application;

namespace Cyvovo.Core.UI.EditActions
{
    public class EditAction : ActionBase
    {
        private readonly Func<IClipboardSupport, bool> m_CanRun;
        private readonly Action<IClipboardSupport> m_Run;

        private EditAction(string name, Func<IClipboardSupport, bool> canRun, Action<IClipboardSupport> run)
            : base("Cyvovo.Core.UI.EditActions." + name)
        {
            Text = name;
            m_CanRun = canRun;
            m_Run = run;
        }

        /// <summary>Adds Cut and Paste to the application's actions.</summary>
        public static void AddTo(ActionManager actionManager)
        {
            actionManager.Add(new EditAction("Cut", view => view.CanCut(), view => view.Cut()));
            actionManager.Add(new EditAction("Paste", view => view.CanPaste(), view => view.Paste()));
        }

        public override bool IsAllowedToRun(object target)
        {
            IClipboardSupport view = ActiveView;
            return view != null && m_CanRun(view);
        }

        public override void Execute(object target)
        {
            IClipboardSupport view = ActiveView;
            if (view != null && m_CanRun(view))
                m_Run(view);
        }

        private static IClipboardSupport ActiveView
        {
            get
            {
                Form mainForm = ApplicationBase.Instance?.MainForm;
                if (mainForm == null)
                    return null;
                var views = Views(mainForm).ToList();
                return views.FirstOrDefault(view => ((Control)view).ContainsFocus) ?? views.FirstOrDefault();
            }
        }

        private static IEnumerable<IClipboardSupport> Views(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                if (child is IClipboardSupport view)
                    yield return view;
                else
                    foreach (IClipboardSupport inner in Views(child))
                        yield return inner;
            }
        }
    }
}
