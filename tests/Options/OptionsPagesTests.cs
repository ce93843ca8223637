using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Cyvovo.Core.UI;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.Settings;
using DevExpress.XtraEditors;
using Xunit;
using static Cyvovo.Novapoint.Tests.Options.StartedProgram;

namespace Cyvovo.Novapoint.Tests.Options
{
    /// <summary>Jobs 3 to 5: the options pages, reached through the main window's Options dialog.</summary>
    [Collection("UI")]
    public class OptionsPagesTests : IDisposable
    {
        /// <summary>
        /// Tests in the "UI" collection never run in parallel. Each test gets its own program, and
        /// xUnit's Dispose call closes it.
        /// </summary>
        private readonly StartedProgram m_App = new StartedProgram();

        public void Dispose()
        {
            m_App.Dispose();
        }

        internal static T ShowPage<T>(Form options, string menuText, string headerText) where T : OptionsPanel
        {
            TreeView tree = options.Controls.OfType<TreeView>().Single();
            // The menu text picks the top node and the header text picks its child; Single throws
            // on none or several.
            TreeNode node = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == menuText).Nodes.Cast<TreeNode>().Single(n => n.Text == headerText);
            tree.SelectedNode = node;
            // The selection handler must run and show the page before Visible is checked.
            Application.DoEvents();
            var page = (T)node.Tag;
            Assert.True(page.Visible);
            return page;
        }

        internal static string[] Column(DataGridView grid, int column)
        {
            // Cells are cast to string, so a non-string value throws.
            return grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[column].Value).ToArray();
        }

        internal static Button BrowseButton(DataGridView grid, int row)
        {
            // The "..." button belongs to the current cell in column 1, so the cell is made
            // current first.
            grid.CurrentCell = grid[1, row];
            Application.DoEvents();
            return grid.Controls.OfType<Button>().Single(b => b.Text == "...");
        }

        /// <summary>The settings as a restarted program reads them from the file.</summary>
        internal static T Restarted<T>() where T : System.Configuration.ApplicationSettingsBase
        {
            // true allows a non-public constructor. A new instance reads the saved file instead of
            // the cached Default.
            return (T)Activator.CreateInstance(typeof(T), true);
        }

        [Fact]
        public void FilePathsPage_ShowsTheFolderRows_ChecksEditedFolders_AndKeepsSavedValuesAfterRestart()
        {
            string drawingRules = OptionsEnvironment.Dir("drawing-rules");
            FilePath.Default.FolderDrawingRulesUserDefined = drawingRules;
            FilePath.Default.FolderTexturesUserDefined = "$TempPath$textures";
            FilePath.Default.Save();
            string missing = Path.Combine(OptionsEnvironment.Root, "made", "conversion");
            // A folder under a plain file can never be created, which brings up the error dialog.
            string impossible = Path.Combine(OptionsEnvironment.FileWith("plain-file", "x"), "templates");
            string[] names = null, folders = null, edited = null, errors = null;

            // Answers are used in order: Yes for the missing folder, Yes for the impossible one,
            // OK on the creation error.
            List<string> texts = m_App.OpenOptions(
                options =>
                {
                    DataGridView grid = ShowPage<FilePathPanel>(options, "Environment", "Files").m_DataGrid;
                    names = Column(grid, 0);
                    folders = Column(grid, 1);
                    grid.EditCell(1, 1, missing);
                    grid.EditCell(1, 3, impossible);
                    edited = Column(grid, 1);
                    errors = grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].ErrorText).ToArray();
                    ((Button)options.AcceptButton).PerformClick();
                },
                Press(DialogResult.Yes), Press(DialogResult.Yes), Press(DialogResult.OK));

            Assert.Equal(new[] { "Drawing Rules folder", "User defined feature conversion", "Folder for user defined acadlayermapping files",
                                 "User defined Task Templates", "User defined Process Templates", "Folder for user defined AFP ruleset files",
                                 "Folder for user defined textures" }, names);
            Assert.Equal(drawingRules, folders[0]);
            Assert.Equal("$TempPath$textures", folders[6]);
            Assert.Equal(new[] { "Options: ", "Folder does not exist: Folder " + missing + " does not exist.\nDo you want to create it?",
                                 "Folder does not exist: Folder " + impossible + " does not exist.\nDo you want to create it?",
                                 "Error creating folder: Error creating folder " + impossible }, texts);
            Assert.True(Directory.Exists(missing));
            Assert.Equal(missing, edited[1]);
            // The folder that failed is cleared and its row marked with an error.
            Assert.Equal("", edited[3]);
            Assert.Equal(new[] { "", "", "", "Please enter a folder name", "", "", "" }, errors);

            // After a restart the settings come from the file, and the page shows them.
            FilePath restarted = Restarted<FilePath>();
            Assert.Equal(missing, restarted.FolderFeatureConversionUserDefined);
            Assert.Equal("", restarted.FolderTaskTemplatesUserDefined);
            FieldInfo defaultInstance = typeof(FilePath).GetField("defaultInstance", BindingFlags.Static | BindingFlags.NonPublic);
            // FilePath.Default now returns the restarted instance for the second opening of the
            // page.
            defaultInstance.SetValue(null, restarted);
            m_App.OpenOptions(options =>
            {
                folders = Column(ShowPage<FilePathPanel>(options, "Environment", "Files").m_DataGrid, 1);
                options.Close();
            });
            Assert.Equal(new[] { drawingRules, missing, restarted.PresentAsFolderUserDefined, "" }, folders.Take(4));
        }

        [Fact]
        public void FilePathsPage_Cancel_DropsTheEdits()
        {
            string before = FilePath.Default.FolderProcessTemplatesUserDefined;
            m_App.OpenOptions(options =>
            {
                ShowPage<FilePathPanel>(options, "Environment", "Files").m_DataGrid.EditCell(1, 4, OptionsEnvironment.Dir("cancelled"));
                ((Button)options.CancelButton).PerformClick();
            });
            Assert.Equal(before, FilePath.Default.FolderProcessTemplatesUserDefined);
        }

        [Fact]
        public void ExternalProgramsPage_BrowsesForIntersectionExe_AndRefusesAFileThatDoesNotExist()
        {
            string exe = OptionsEnvironment.FileWith(Path.Combine("programs", "Intersection.exe"), "MZ");
            string missing = Path.Combine(OptionsEnvironment.Root, "programs", "Missing.exe");
            var filters = new List<string>();
            string[] names = null, picked = null;
            string error = null;
            Action<Form> choose(string file) => dialog =>
            {
                var fileDialog = CommonDialog<OpenFileDialog>(dialog);
                filters.Add(fileDialog.Filter);
                ((ComboBox)Field(fileDialog, "fileNameComboBox")).Text = file;
                ((Button)Field(fileDialog, "openSaveButton")).PerformClick();
            };

            List<string> texts = m_App.OpenOptions(
                options =>
                {
                    DataGridView grid = ShowPage<ExternalProgramsPanel>(options, "Environment", "Paths").m_DataGrid;
                    names = Column(grid, 0);
                    BrowseButton(grid, 0).PerformClick();
                    picked = Column(grid, 1);
                    // The second pick names a missing file and is refused. The cell is left empty,
                    // and Accept saves that empty value.
                    BrowseButton(grid, 0).PerformClick();
                    error = grid[1, 0].ErrorText;
                    ((Button)options.AcceptButton).PerformClick();
                },
                choose(exe), choose(missing));

            Assert.Equal(new[] { "Intersection" }, names);
            Assert.Equal(new[] { "Options: ", "Select File.: ", "Select File.: " }, texts);
            Assert.Equal(new[] { "IntersectionExe file|Intersection.exe", "IntersectionExe file|Intersection.exe" }, filters);
            Assert.Equal(new[] { exe }, picked);
            Assert.Equal("Please enter a file name", error);
            Assert.Equal("", Restarted<ExternalPrograms>().IntersectionExe);
        }

        [Fact]
        public void ExternalProgramsPage_TypedFileThatDoesNotExist_IsRefused()
        {
            string error = null, value = null;
            m_App.OpenOptions(options =>
            {
                DataGridView grid = ShowPage<ExternalProgramsPanel>(options, "Environment", "Paths").m_DataGrid;
                grid.EditCell(1, 0, Path.Combine(OptionsEnvironment.Root, "nowhere", "Intersection.exe"));
                error = grid[1, 0].ErrorText;
                value = (string)grid[1, 0].Value;
                options.Close();
            });
            Assert.Equal("Please enter a file name", error);
            Assert.Equal("", value);
        }

        [Fact]
        public void CrashReportPage_StoresTheToggledChoiceAtOnce()
        {
            // Starting from false makes turning the toggle on a change.
            NovapointConfiguration.IsSendCrashReportsEnabled = false;
            var seen = new List<string>();
            m_App.OpenOptions(options =>
            {
                CrashReportOptionsPanel page = ShowPage<CrashReportOptionsPanel>(options, "Privacy", "Crash Report");
                var toggle = page.Find<ToggleSwitch>("m_Toggle");
                Label answer = page.Find<Label>("m_YesNoLabel");
                seen.Add(page.Find<Label>("m_PromptLabel").Text + "|" + toggle.Text + "|" + answer.Text);
                toggle.IsOn = true;
                // The value is read from the file while the dialog is still open, so the toggle
                // has already saved it.
                seen.Add(Restarted<CrashReportSettings>().SendCrashReports + "|" + toggle.Text + "|" + answer.Text);
                ((Button)options.CancelButton).PerformClick();
            });
            Assert.Equal(new[] { "Choose if you wish to generate and send a crash report|No|No", "True|Yes|Yes" }, seen);
            // Cancel does not undo the toggle.
            Assert.True(Restarted<CrashReportSettings>().SendCrashReports);
            Assert.True(NovapointConfiguration.IsSendCrashReportsEnabled);
        }
    }
}
