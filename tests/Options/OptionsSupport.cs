using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Tests.Support;

namespace Cyvovo.Novapoint.Tests.Options
{
    /// <summary>
    /// The folders the options tests run in: the user's settings, application data and (when not
    /// read before) the machine registry point into a fresh temporary folder, removed at the end.
    /// </summary>
    internal static class OptionsEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "options-tests-" + Guid.NewGuid().ToString("N"));

        static OptionsEnvironment()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir("config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Dir("data"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Dir("machine-registry"));
            AppDomain.CurrentDomain.DomainUnload += (s, e) => Directory.Delete(Root, true);
        }

        /// <summary>A folder under the test root, made now.</summary>
        public static string Dir(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Root, name)).FullName;
        }

        /// <summary>A file under the test root, made now.</summary>
        public static string FileWith(string name, string text)
        {
            string path = Path.Combine(Root, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }
    }

    /// <summary>
    /// The full program started behind the licence check (StartLicensed, as the start runs it once
    /// the licence is granted), its main window shown.
    /// </summary>
    internal sealed class StartedProgram : IDisposable
    {
        public StartedProgram()
        {
            GC.KeepAlive(OptionsEnvironment.Root); // the test folders are set up before the program starts
            MainForm = ExplorerSession.Start().MainForm;
            MainForm.Show();
            Application.DoEvents();
        }

        public Form MainForm { get; }

        /// <summary>
        /// Tools > Options... in the main window. The Options dialog, then each dialog opened from
        /// it, goes to the next step; a step closes its dialog. Gives "caption: text" of each.
        /// </summary>
        public List<string> OpenOptions(params Action<Form>[] steps)
        {
            var tools = (ToolStripMenuItem)MainForm.MainMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "&Tools");
            Exception failure = null;
            using (var dialogs = new ModalDialogs(InOrder(steps, e => failure = failure ?? e)))
            {
                tools.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text.StartsWith("&Options")).PerformClick();
                if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
                return dialogs.Seen;
            }
        }

        /// <summary>
        /// Runs each step from the dialog's own message loop (so that it may open further dialogs,
        /// answered by the next steps) and leaves the dialog open meanwhile. A step that fails
        /// closes its dialog and the failure is kept.
        /// </summary>
        private static Func<Form, DialogResult> InOrder(Action<Form>[] steps, Action<Exception> failed)
        {
            var queue = new Queue<Action<Form>>(steps);
            return form =>
            {
                Action<Form> step = queue.Count > 0 ? queue.Dequeue() : Press(DialogResult.Cancel);
                form.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        step(form);
                    }
                    catch (Exception e)
                    {
                        failed(e);
                        form.DialogResult = DialogResult.Cancel;
                    }
                }));
                return DialogResult.None;
            };
        }

        public static Action<Form> Press(DialogResult result)
        {
            return form => form.DialogResult = result;
        }

        /// <summary>The common dialog (file or folder dialog) a dialog window belongs to.</summary>
        public static T CommonDialog<T>(Form form) where T : CommonDialog
        {
            return (T)Field(form, "owner");
        }

        public static object Field(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return field.GetValue(target);
            }
            return null;
        }

        public void Dispose()
        {
            MainForm.Close();
            MainForm.Dispose();
        }
    }

    internal static class FormsExtensions
    {
        public static T Find<T>(this Control root, string name) where T : Control
        {
            return root.Controls.Find(name, true).OfType<T>().Single();
        }

        /// <summary>Types text into a cell of the grid as the user would, ending the edit.</summary>
        public static void EditCell(this DataGridView grid, int column, int row, string text)
        {
            grid.CurrentCell = grid[column, row];
            grid.BeginEdit(true);
            grid.EditingControl.Text = text;
            grid.EndEdit();
        }
    }
}
