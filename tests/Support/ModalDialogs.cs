using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Cyvovo.Novapoint.Tests.Support
{
    /// <summary>
    /// Answers the modal dialogs (message boxes included) that the code under test opens on this
    /// thread, and records their caption and text. A WinForms timer ticks inside the modal loop.
    /// </summary>
    internal sealed class ModalDialogs : IDisposable
    {
        private readonly Timer m_Timer = new Timer { Interval = 50 };
        private readonly HashSet<Form> m_Answered = new HashSet<Form>();
        private readonly Func<Form, DialogResult> m_Answer;

        /// <param name="answer">Works the dialog and returns how it closes; OK when not given.</param>
        public ModalDialogs(Func<Form, DialogResult> answer = null)
        {
            m_Answer = answer ?? (form => DialogResult.OK);
            m_Timer.Tick += Timer_Tick;
            m_Timer.Start();
        }

        /// <summary>"Caption: text" of each dialog answered, in order.</summary>
        public List<string> Seen { get; } = new List<string>();

        /// <summary>The text of a message box (Mono keeps it in a field of its own form).</summary>
        public static string TextOf(Form form)
        {
            FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return form.Text + ": " + (field?.GetValue(form) as string ?? "");
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
            {
                if (!m_Answered.Add(form)) continue;
                Seen.Add(TextOf(form));
                form.DialogResult = m_Answer(form);
            }
        }

        public void Dispose()
        {
            m_Timer.Dispose();
        }
    }
}
