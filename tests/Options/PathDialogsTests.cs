using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Cyvovo.Core.Application;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.Settings;
using Xunit;
using static Cyvovo.Novapoint.Tests.Options.OptionsPagesTests;
using static Cyvovo.Novapoint.Tests.Options.StartedProgram;

namespace Cyvovo.Novapoint.Tests.Options
{
    /// <summary>
    /// Jobs 6 and 7: SelectPathsDialog, opened by "..." on the file paths page, and the
    /// EnvironmentVariablesDialog it opens.
    /// </summary>
    [Collection("UI")]
    public class PathDialogsTests : IDisposable
    {
        private readonly StartedProgram m_App = new StartedProgram();

        public void Dispose()
        {
            m_App.Dispose();
        }

        /// <summary>
        /// Opens SelectPathsDialog from the first row of the file paths page, runs
        /// <paramref name="inDialog"/> in it (its own dialogs answered by <paramref name="nested"/>),
        /// and gives the row's value afterwards and the texts of every dialog.
        /// </summary>
        private List<string> WithSelectPaths(Action<SelectPathsDialog> inDialog, out string rowValue, params Action<Form>[] nested)
        {
            string value = null;
            // Handlers are used in the order the dialogs appear: the Options dialog,
            // SelectPathsDialog, then the nested ones.
            var steps = new List<Action<Form>>
            {
                options =>
                {
                    DataGridView grid = ShowPage<FilePathPanel>(options, "Environment", "Files").m_DataGrid;
                    BrowseButton(grid, 0).PerformClick();
                    // Browse returns only after the modal dialog closes, so this is the accepted
                    // list.
                    value = (string)grid[1, 0].Value;
                    options.Close();
                },
                dialog => inDialog((SelectPathsDialog)dialog)
            };
            steps.AddRange(nested);
            List<string> texts = m_App.OpenOptions(steps.ToArray());
            rowValue = value;
            return texts;
        }

        private static void Click(Control dialog, string button)
        {
            dialog.Find<Button>(button).PerformClick();
            // Click handlers and the redraws they cause run before the next step.
            Application.DoEvents();
        }

        private static void SelectRow(DataGridView grid, int row)
        {
            grid.CurrentCell = grid[0, row];
            Application.DoEvents();
        }

        [Fact]
        public void SelectPathsDialog_ChangesTheListOfTheRow_ShowsResolvedPaths_AndExplores()
        {
            string a = OptionsEnvironment.Dir("paths-a"), b = OptionsEnvironment.Dir("paths-b"), edited = OptionsEnvironment.Dir("paths-edited");
            string browsed = OptionsEnvironment.Dir("paths-browsed");
            // Through the token, the row keeps "$TempPath$…" while the list view shows the
            // resolved path.
            string token = "$TempPath$" + Path.GetFileName(OptionsEnvironment.Root) + "/paths-new";
            string made = Path.Combine(OptionsEnvironment.Root, "paths-new");
            FilePath.Default.FolderDrawingRulesUserDefined = a + Path.PathSeparator + b;
            var rows = new List<string>();
            string[] resolved = null;
            Exception explored = null;

            List<string> texts = WithSelectPaths(dialog =>
            {
                DataGridView grid = dialog.Find<DataGridView>("m_PathGridView");
                ListView list = dialog.Find<ListView>("m_PathListView");
                // Mono's grid keeps a blank entry each time its new-row line becomes current (.NET
                // cancels it); blanks are left out here, and the path setting's readers drop them.
                void Seen() => rows.Add(string.Join(",", Column(grid, 0).Where(p => !string.IsNullOrEmpty(p)).Select(Path.GetFileName)));
                Seen();
                // Edit with no row selected edits nothing.
                grid.ClearSelection();
                Click(dialog, "m_EditButton");
                SelectRow(grid, 0);
                Click(dialog, "m_MoveDownButton");
                Seen();
                Click(dialog, "m_MoveUpButton");
                Seen();
                // The typed token names a missing folder, and the first Yes creates it.
                Click(dialog, "m_NewButton");
                grid.EditingControl.Text = token;
                grid.EndEdit();
                Seen();
                SelectRow(grid, 1);
                Click(dialog, "m_EditButton");
                grid.EditingControl.Text = edited;
                grid.EndEdit();
                Seen();
                SelectRow(grid, 0);
                Click(dialog, "m_BrowseButton");
                Seen();
                SelectRow(grid, 1);
                Click(dialog, "m_RemoveButton");
                Seen();
                resolved = list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                list.Items[1].Selected = true;
                // Deleting the folder makes Explore ask again; the last Yes answers that.
                Directory.Delete(made);
                explored = Record.Exception(() => Click(dialog, "m_ExploreButton"));
                Click(dialog, "m_AcceptButton");
            }, out string rowValue,
            Press(DialogResult.Yes),
            folderDialog =>
            {
                var folders = CommonDialog<FolderBrowserDialog>(folderDialog);
                folders.SelectedPath = browsed;
                ((Button)Field(folders, "okButton")).PerformClick();
            },
            Press(DialogResult.Yes));

            Assert.Equal(new[] { "paths-a,paths-b", "paths-b,paths-a", "paths-a,paths-b", "paths-a,paths-b,paths-new",
                                 "paths-a,paths-edited,paths-new", "paths-browsed,paths-edited,paths-new", "paths-browsed,paths-new" }, rows);
            Assert.Equal(new[] { "Options: ", "Drawing Rules folder: ",
                                 "Folder does not exist: Folder " + made + " does not exist.\nDo you want to create it?", "Browse For Folder: ",
                                 "Folder does not exist: Folder " + made + " does not exist.\nDo you want to create it?" }, texts);
            Assert.Equal(new[] { browsed, made }, resolved);
            // The row joins entries with the path separator, and RemoveEmptyEntries drops Mono's
            // blanks.
            Assert.Equal(new[] { browsed, token }, rowValue.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries));
            // Explore made the missing folder again and then had the shell open it: Mono here has no
            // program to open a folder with.
            Assert.True(Directory.Exists(made));
            Assert.IsType<Win32Exception>(explored);
        }

        [Fact]
        public void New_AddsTheTypedFolderAsAnEntry_AndTwiceStacksNoEmptyRow()
        {
            string a = OptionsEnvironment.Dir("new-a"), typed = OptionsEnvironment.Dir("new-typed");
            FilePath.Default.FolderDrawingRulesUserDefined = a;
            var rowCounts = new List<int>();

            WithSelectPaths(dialog =>
            {
                DataGridView grid = dialog.Find<DataGridView>("m_PathGridView");
                Click(dialog, "m_NewButton");
                rowCounts.Add(grid.RowCount);
                Click(dialog, "m_NewButton");
                rowCounts.Add(grid.RowCount);
                grid.EditingControl.Text = typed;
                grid.EndEdit();
                Click(dialog, "m_AcceptButton");
            }, out string rowValue);

            // A second New while the new row is still empty adds no row.
            Assert.Equal(rowCounts[0], rowCounts[1]);
            Assert.Equal(new[] { a, typed }, rowValue.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void EnvVariables_ListsNamesWithValues_AndCopiesAName()
        {
            Environment.SetEnvironmentVariable("OPTIONS_TEST_VAR", "a value");
            string[] names = null;
            string title = null;
            bool closed = false;
            var values = new Dictionary<string, string>();
            var copied = new List<string>();
            int clicked = -1;

            WithSelectPaths(dialog =>
            {
                Click(dialog, "m_VariablesButton");
                // The dialog is in OpenForms as soon as Click returns, so it is not shown modally.
                EnvironmentVariablesDialog variables = Application.OpenForms.OfType<EnvironmentVariablesDialog>().Single();
                DataGridView grid = variables.Find<DataGridView>("m_VariableGridView");
                title = variables.Text;
                names = Column(grid, 0);
                foreach (DataGridViewRow row in grid.Rows)
                    values[(string)row.Cells[0].Value] = (string)row.Cells[1].Value;
                int Row(string name) => Array.IndexOf(names, name);

                SelectRow(grid, Row("$UserDataPath$"));
                Click(variables, "m_CopyButton");
                copied.Add(Clipboard.GetText());
                var processCmdKey = typeof(EnvironmentVariablesDialog).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (Keys keys in new[] { Keys.Control | Keys.C, Keys.Control | Keys.Insert })
                {
                    SelectRow(grid, Row(keys == (Keys.Control | Keys.C) ? "$OPTIONS_TEST_VAR$" : "$TempPath$"));
                    // The message carries only the key code; the modifiers come in the keys
                    // argument.
                    var message = Message.Create(grid.Handle, 0x100, (IntPtr)(keys & Keys.KeyCode), IntPtr.Zero);
                    processCmdKey.Invoke(variables, new object[] { message, keys });
                    copied.Add(Clipboard.GetText());
                }
                // Scanning down at x = 10 skips the header and finds the first pixel over a data
                // row.
                int y = Enumerable.Range(0, grid.Height).First(h => grid.HitTest(10, h).RowIndex >= 0);
                clicked = grid.HitTest(10, y).RowIndex;
                // OnDoubleClick gets no position, so the cursor is placed over the row first.
                Cursor.Position = grid.PointToScreen(new Point(10, y));
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(grid, new object[] { EventArgs.Empty });
                copied.Add(Clipboard.GetText());
                Click(variables, "m_CloseButton");
                closed = !Application.OpenForms.OfType<EnvironmentVariablesDialog>().Any();
                Click(dialog, "m_CancelButton");
            }, out _);

            Assert.Equal("Environment Variables", title);
            Assert.All(names, n => Assert.Matches(@"^\$.+\$$", n));
            // Names are sorted by the current culture.
            Assert.Equal(names.OrderBy(n => n, StringComparer.CurrentCulture), names);
            Assert.Equal("a value", values["$OPTIONS_TEST_VAR$"]);
            Assert.Equal(Environment.GetEnvironmentVariable("HOME"), values["$HOME$"]);
            Assert.Equal(EnvironmentBase.UserDataPath, values["$UserDataPath$"]);
            Assert.Equal(new[] { "$UserDataPath$", "$OPTIONS_TEST_VAR$", "$TempPath$", names[clicked] }, copied);
            // The double click copied the clicked row, not the last selected one.
            Assert.NotEqual("$TempPath$", names[clicked]);
            Assert.True(closed);
        }
    }
}
