/*
 * Checks the Model Explorer's developer actions on the editing files. Most tests open an
 * ExplorerSession, run one action by its id through the application's action manager, then check
 * the model, the tree's rows, the current selection or the messages ModalDialogs recorded. Menu
 * checks run through Program in a separate AppDomain, because the node types read the
 * developer-info setting only once per domain, when they register their actions. Actions that
 * start outside programs are met by shell scripts installed where the action looks. Written then
 * polls for the argument files those scripts write. The "UI" collection keeps these tests from
 * running in parallel with the others in that collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.Selection;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Tests.Model;
using Cyvovo.Novapoint.Tests.Support;
using Xunit;

namespace Cyvovo.Novapoint.Tests.Explorer
{
    /// <summary>The developer actions of the Model Explorer (job 27), on the editing tests' binder.</summary>
    [Collection("UI")]
    public class DeveloperTests
    {
        /// <summary>
        /// Run appends an action's method name, such as "DebugExpandAll", to this prefix to form
        /// the full action id.
        /// </summary>
        private const string Id = "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.";

        /// <summary>
        /// The program in an application domain of its own. The node types register their actions
        /// once per domain, when each is first used, reading developer info then: so each setting is
        /// seen in a domain where the program starts with it.
        /// </summary>
        public sealed class Program : MarshalByRefObject
        {
            /// <summary>
            /// The setting is assigned before the session opens, so the node types see it when they
            /// first register their actions in this domain. The result has one array per row, in
            /// the order the rows are given, holding only the items whose text contains "Debug".
            /// Arrays of strings cross the domain boundary by value.
            /// </summary>
            public string[][] DeveloperMenus(bool developerInfo, string[] rows)
            {
                Properties.Settings.Default.ShowDeveloperInfo = developerInfo;
                using (ExplorerSession session = EditingFiles.Open(features: true))
                {
                    // Expanding everything brings rows below the top level, such as Centre and L1,
                    // into the tree, so MenuItems can find them.
                    session.Tree.ExpandAll();
                    var user = new EditingUser(session);
                    return rows.Select(row => user.MenuItems(row).Where(item => item.Contains("Debug")).ToArray()).ToArray();
                }
            }

            /// <summary>Runs Create Association from the menu of two selected features; gives the first one's associated features.</summary>
            public string[] CreateAssociationFromTheMenu()
            {
                // Developer info must be on before the session opens, or Create Association is
                // never registered in this domain.
                Properties.Settings.Default.ShowDeveloperInfo = true;
                using (ExplorerSession session = EditingFiles.Open(features: true))
                {
                    session.Tree.ExpandAll();
                    var user = new EditingUser(session);
                    // Clicking Centre and then adding Kerb selects two features. Reading feature 1
                    // (Centre) afterwards shows whether Kerb became its association.
                    user.Click("Centre");
                    user.AddToSelection("Kerb");
                    user.Menu("Kerb", " Debug: Create Association");
                    return Names(Feature(session, 1).GetAssociationParents(QuadriAffiliationType.Child));
                }
            }
        }

        /// <summary>
        /// The new domain copies this domain's setup information, so it has the same base directory
        /// and configuration. Only a proxy to the Program comes back, so run's calls execute inside
        /// that domain. Unloading in finally, even when run throws, discards the settings and
        /// registered actions that domain held.
        /// </summary>
        private static T InItsOwnDomain<T>(Func<Program, T> run)
        {
            AppDomain domain = AppDomain.CreateDomain("Novapoint", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                return run((Program)domain.CreateInstanceAndUnwrap(typeof(Program).Assembly.FullName, typeof(Program).FullName));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// A fresh domain per call lets one test see both the false and the true setting.
        /// </summary>
        private static string[][] DeveloperMenus(bool developerInfo, params string[] rows)
        {
            return InItsOwnDomain(program => program.DeveloperMenus(developerInfo, rows));
        }

        /// <summary>
        /// The target is whatever the action acts on: a model, binder, task, feature, link, a list
        /// of these, or null, as the tests below pass it.
        /// </summary>
        private static void Run(string method, object target)
        {
            ApplicationBase.Instance.ActionManager.Find(Id + method).Execute(target);
        }

        /// <summary>
        /// In these files, 1 is Centre, 2 is Edge and 3 is Kerb. The tests below treat Edge as
        /// read-only.
        /// </summary>
        private static QuadriFeatureItem Feature(ExplorerSession session, int id) => session.Binder.ActiveModel.Project.GetFeatureItemFromId(id);

        /// <summary>
        /// Single throws unless exactly one reference link of the active model has this net element
        /// id.
        /// </summary>
        private static QuadriRefLink Link(ExplorerSession session, int id) =>
            session.Binder.ActiveModel.Project.NetElementList.OfType<QuadriRefLink>().Single(link => link.NetElementId == id);

        /// <summary>
        /// Items are compared through ToString, which the assertions treat as the item's name.
        /// </summary>
        private static string[] Names(IEnumerable<object> items) => items.Select(item => item.ToString()).ToArray();

        /// <summary>
        /// The set is read by index, from 0 to Count - 1, through GetItem.
        /// </summary>
        private static string[] Names(QuadriFeatureSet features) => Names(Enumerable.Range(0, features.Count).Select(features.GetItem));

        [Fact]
        public void DeveloperActionsAreShownWhenDeveloperInfoIsOn()
        {
            // menus[i] holds the items for rows[i]. Substring(8) strips the eight-character "
            // Debug: " prefix, leading space included, which also appears in the item text
            // CreateAssociationFromTheMenu uses.
            string[] rows = { "Project", "Road", "Design", "Alignment", "Centre", "L1" };
            // With developer info off, no row's menu has any item containing "Debug".
            Assert.All(DeveloperMenus(false, rows), Assert.Empty);
            string[][] menus = DeveloperMenus(true, rows);
            Assert.Equal(new[] { "Open Settings File", "Open Containing Folder", "Expand All" }, menus[0].Select(t => t.Substring(8)));
            Assert.Equal(new[]
            {
                "Run Batch Update", "Run Reload Model", "Run Rollback And Reload Model", "Validate Result Queries",
                "Change names of all tasks and features", "Create dummy SubModel", "Open model in QuadriDatabaseViewer",
                "Open FC in Feature Catalogue Editor", "qdump", "Open project in QMM", "Open Containing Folder",
            }, menus[1].Select(t => t.Substring(8)));
            Assert.Equal(new[] { "Run Reload Model", "Open Containing Folder", "Select Share Dependencies" }, menus[2].Select(t => t.Substring(8)));
            Assert.Equal(new[] { "Run Reload Model", "Select Share Dependencies" }, menus[3].Select(t => t.Substring(8)));
            Assert.Equal(new[] { "Create Access Violation", "Create Association" }, menus[4].Select(t => t.Substring(8)));
            Assert.Equal(new[] { "Delete Locational Attributes" }, menus[5].Select(t => t.Substring(8)));
        }
    
        [Fact]
        public void ChangeNamesAddsAPlusToEveryWritableTaskAndFeature()
        {
            using (ExplorerSession session = EditingFiles.Open())
            using (var dialogs = new ModalDialogs())
            {
                QuadriModel road = session.Binder.ActiveModel;
                Run("ChangeAllTaskAndFeatureNames", road);

                // Of the 8 tasks below the root, 6 are renamed and Locked and Old are skipped. Of
                // the 4 features, 3 are renamed and Edge is skipped. These are the counts in the
                // message.
                Assert.Equal(new[] { ": Changed names of 6 tasks and 3 features.\nSkipped 2 tasks and 1 features that were read-only." }, dialogs.Seen);
                // TaskIndex.All includes the task root, which is filtered out here.
                Assert.Equal(new[] { "Design+", "Alignment+", "Locked", "Terrain+", "Old", "Work+", "Paving+", "Profile+" },
                    road.TaskTree.TaskIndex.All.Where(t => t != road.TaskRoot).Select(t => t.Name));
                Assert.Equal(new[] { "Centre+", "Edge", "Kerb+", "Historic+" }, Names(road.Project.GetCompleteFeatureSet()));
                // The renamed task already shows in the tree's rows, without the test refreshing
                // anything.
                Assert.Contains("      Work+", session.Rows());
            }
        }

        [Fact]
        public void CreateAssociationJoinsTwoWritableFeatures()
        {
            using (ExplorerSession session = EditingFiles.Open())
            using (var dialogs = new ModalDialogs())
            {
                QuadriFeatureItem centre = Feature(session, 1), edge = Feature(session, 2), kerb = Feature(session, 3);
                Run("DebugCreateAssociation", new List<object> { centre });
                // Edge is read-only, so the pair is refused with a message and Centre gets no
                // association.
                Run("DebugCreateAssociation", new List<object> { centre, edge });
                Assert.Equal(new[] { ": You need to select two features.", ": One or both features are read only." }, dialogs.Seen);
                Assert.Empty(Names(centre.GetAssociationParents(QuadriAffiliationType.Child)));

                // For two writable features the association goes both ways: each lists the other
                // as a Child parent.
                Run("DebugCreateAssociation", new List<object> { centre, kerb });
                Assert.Equal(new[] { "Kerb" }, Names(centre.GetAssociationParents(QuadriAffiliationType.Child)));
                Assert.Equal(new[] { "Centre" }, Names(kerb.GetAssociationParents(QuadriAffiliationType.Child)));
            }
        }

        [Fact]
        public void CreateAssociationIsOnTheMenuOfTwoSelectedFeatures()
        {
            // This needs its own domain because the menu item exists only when developer info was
            // on when the actions were first registered.
            Assert.Equal(new[] { "Kerb" }, InItsOwnDomain(program => program.CreateAssociationFromTheMenu()));
        }

        [Fact]
        public void DeleteLocationalAttributesTakesTheFeaturesOffWritableLinks()
        {
            using (ExplorerSession session = EditingFiles.Open())
            {
                // Link 100 still carries Centre afterwards, so a list that holds one read-only
                // link leaves every link in it untouched.
                Run("DebugDeleteLocationalAttributesOnRefLinks", new List<object> { Link(session, 101), Link(session, 100) }); // L2 is read-only
                // This link is passed on its own, not inside a list, and it keeps Edge afterwards.
                Run("DebugDeleteLocationalAttributesOnRefLinks", Link(session, 102)); // a read-only feature is on L3
                Run("DebugDeleteLocationalAttributesOnRefLinks", Feature(session, 1)); // not a link
                Assert.Equal(new[] { "Centre" }, Names(Link(session, 100).GetAllFeatures()));
                Assert.Equal(new[] { "Edge" }, Names(Link(session, 102).GetAllFeatures()));

                // Passed alone, the writable link 100 loses every feature on it.
                Run("DebugDeleteLocationalAttributesOnRefLinks", new List<object> { Link(session, 100) });
                Assert.Empty(Names(Link(session, 100).GetAllFeatures()));
            }
        }

        [Fact]
        public void BatchUpdateAndUpdateObjectsReportTheFeaturesAndDeleteTheOneMarked()
        {
            using (ExplorerSession session = EditingFiles.Open(features: true))
            {
                QuadriModel road = session.Binder.ActiveModel;
                int batches = 0;
                var updated = new List<object>();
                var removed = new List<object>();
                // These handlers count batch updates and collect every object announced as updated
                // or removed.
                road.BatchUpdatePerformed += (sender, e) => batches++;
                road.ObjectsUpdated += (sender, e) => updated.AddRange(e.ObjectCollection);
                road.ObjectsRemoved += (sender, e) => removed.AddRange(e.ObjectCollection);
                Run("DebugBatchUpdate", road);
                Assert.Equal(1, batches);

                var mark = ApplicationBase.Instance.ActionManager.Find(Id + "DebugMarkForDeletion");
                // Edge is read-only, so the mark action is not allowed on it.
                Assert.False(mark.IsAllowedToRun(Feature(session, 2)));
                mark.Execute(Feature(session, 3));
                // Answering Cancel to the warning must stop the action, so no update or removal is
                // announced. The warning counts all four features.
                using (var dialogs = new ModalDialogs(form => DialogResult.Cancel))
                {
                    Run("DebugUpdateObjects", road);
                    Assert.Equal(new[] { "DEBUG: Update objects: Warning!\r\nThis function is for debug purposes only, it could break the integrity of the model.\r\n4 objects are about to be reported as updated." }, dialogs.Seen);
                }
                Assert.Empty(updated.Concat(removed));
                // Without the Cancel answer the update goes ahead. Kerb, the marked feature, is
                // reported as removed, and all four features, Kerb included, are reported as
                // updated.
                using (new ModalDialogs())
                    Run("DebugUpdateObjects", road);
                Assert.Equal(new[] { "Kerb" }, Names(removed));
                Assert.Equal(new[] { "Centre", "Edge", "Kerb", "Historic" }, Names(updated)); // the four announced
                var user = new EditingUser(session);
                // After the removal, Centre is still listed under these rows and Kerb is not.
                user.Expand("Features");
                user.Expand("Road line");
                Assert.Contains("        Centre", session.Rows());
                Assert.DoesNotContain("        Kerb", session.Rows());
            }
        }

        [Fact]
        public void ReloadAndRollbackReadTheModelFileAgainUnlessAnotherProgramHoldsIt()
        {
            using (ExplorerSession session = EditingFiles.Open())
            using (var dialogs = new ModalDialogs())
            {
                QuadriModel road = session.Binder.ActiveModel;
                // This renames the task in memory only. Reloading through any task of the model
                // reads the file again, so the stored name "Work" comes back.
                road.Task(9).Name = "Changed";
                Run("DebugReloadModel", road.Task(3));
                Assert.Equal("Work", road.Task(9).Name);

                road.Task(9).Name = "Changed";
                // FileShare.None holds the model file exclusively while the rollback runs. The
                // action therefore reports the file as in use and keeps the in-memory name.
                using (new FileStream(road.FileName, FileMode.Open, FileAccess.Read, FileShare.None))
                    Run("DebugRollbackAndReload", road);
                Assert.Equal(new[] { "File In Use: The action can't be completed because the file '" + road.FileName + "' is open" }, dialogs.Seen);
                Assert.Equal("Changed", road.Task(9).Name);
                // Once the stream is closed, the rollback reads the file, and the tree shows the
                // stored name.
                Run("DebugRollbackAndReload", road);
                Assert.Equal("Work", road.Task(9).Name);
                Assert.Contains("      Work", session.Rows());
            }
        }

        [Fact]
        public void SelectShareDependenciesSelectsTheTasksBelowAndTheirResults()
        {
            using (ExplorerSession session = EditingFiles.Open())
            {
                QuadriModel road = session.Binder.ActiveModel;
                // Task 2, Design, comes first, followed by the tasks below it (Alignment, Locked,
                // Terrain), then Centre and L1 from their results. Kerb is not a task and adds
                // nothing.
                Run("DebugSelectShareDependencies", new List<object> { road.Task(2), Feature(session, 3) });
                Assert.Equal(new[] { "Design", "Alignment", "Locked", "Terrain", "Centre", "L1" },
                    Names(SelectManager.Instance.CurrentSelection.Select(item => item.ObjectItem)));
            }
        }

        [Fact]
        public void ValidateResultQueriesSaysWhetherTheResultsAreThere()
        {
            using (ExplorerSession session = EditingFiles.Open())
            using (var dialogs = new ModalDialogs())
            {
                Run("DebugValidateResultQueries", session.Binder.ActiveModel); // Alignment's result lists a feature 99
                // All of the second model's result queries resolve, so it reports OK.
                Run("DebugValidateResultQueries", session.Binder.Models[1]);
                Assert.Equal(new[] { ": ValidateResultQueryTypesAndInstances() failed, see log file for details.", ": Result queries are OK." }, dialogs.Seen);
            }
        }

        [Fact]
        public void CreateDummySubModelPutsTheFirstFeatureInANewSubModel()
        {
            using (ExplorerSession session = EditingFiles.Open())
            {
                QuadriModel road = session.Binder.ActiveModel;
                // Afterwards exactly one submodel exists, and it holds only Centre.
                Run("DebugCreateDummySubModel", road);
                QuadriSubModel dummy = Assert.Single(road.Project.GetAllSubModels());
                Assert.Equal("Dummy Submodel", dummy.Name);
                Assert.Equal(new[] { "Centre" }, Names(dummy.GetFeatures(new QuadriFeatureQuery(road.ModelId) { SelectAll = true })));
            }
        }

        [Fact]
        public void ExpandAllExpandsEveryRow()
        {
            using (ExplorerSession session = EditingFiles.Open(features: true))
            {
                Run("DebugExpandAll", session.Binder);
                // Only nodes that have children are checked, since a leaf has nothing to expand.
                Assert.All(session.Tree.NodesIterator.All.Where(node => node.Nodes.Count > 0), node => Assert.True(node.Expanded));
                // "L1 part 1", indented ten spaces, is listed only when every row above it is
                // expanded.
                Assert.Contains("          L1 part 1", session.Rows());
            }
        }
    
        /// <summary>
        /// A stand-in program, a shell script put where the action looks: started, it writes its
        /// arguments to "its name.args" and runs the lines given.
        /// </summary>
        private static string Install(string path, string lines = "")
        {
            // Since $0 is the path the script was started by, it echoes all its arguments into
            // that path plus ".args". Any given lines then run with the same arguments. A
            // ".config" file is written beside it, and chmod is waited for so the script can be
            // started at once.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "#!/bin/sh\necho \"$@\" > \"$0.args\"\n" + lines);
            File.WriteAllText(path + ".config", "<configuration/>");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        /// <summary>What the file holds once something wrote it (waiting for the program).</summary>
        private static string Written(string file)
        {
            // This polls up to 100 times at 100 ms, about ten seconds, until the started program
            // has written a non-empty file. A file still missing then makes ReadAllText throw.
            // TrimEnd drops the newline echo adds.
            for (int i = 0; i < 100 && !(File.Exists(file) && new FileInfo(file).Length > 0); i++)
                System.Threading.Thread.Sleep(100);
            return File.ReadAllText(file).TrimEnd('\n');
        }

        [Fact]
        public void DatabaseViewerCatalogueEditorQdumpAndQmmStartWhereTheyAreAndFailWhereNot()
        {
            // The actions look for their programs below the test's base directory.
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            using (ExplorerSession session = EditingFiles.Open())
            {
                QuadriModel road = session.Binder.ActiveModel;
                try
                {
                    // Not there: Process.Start throws, for the program's exception handler to log.
                    foreach (string action in new[] { "DebugQuadriDatabaseViewer", "DebugFeatureCatalogueEditor", "DebugQDump" })
                        Assert.Throws<Win32Exception>(() => Run(action, road));
                    // Mono here hands an address to no browser; a model not from a server has no page.
                    Assert.Throws<Win32Exception>(() => Run("DebugOpenInQMM", road));
                    Run("DebugOpenInQMM", session.Binder.Models[1]);

                    // The scripts are installed only after the failing runs, so those runs found
                    // no program.
                    Install(Path.Combine(bin, "_Internal", "QuadriDatabaseViewer.exe"));
                    Install(Path.Combine(bin, "_Internal", "FeatureCatalogueEditor.exe"));
                    // qdump leaves its log, a script here, which records that it was opened.
                    string qdump = Install(Path.Combine(bin, "3rdParty", "Quadri", "qdumpBF2.exe"),
                        "printf '#!/bin/sh\\necho opened > \"$0.opened\"\\n' > \"$2.log\"\nchmod +x \"$2.log\"\n");
                    Run("DebugQuadriDatabaseViewer", road);
                    Run("DebugFeatureCatalogueEditor", road);
                    Run("DebugQDump", road);

                    // These args files are read from bin itself, not from _Internal where the
                    // scripts were installed. The finally block deletes the viewer and editor
                    // files left in bin.
                    Assert.Equal(road.FileName, Written(Path.Combine(bin, "QuadriDatabaseViewer.exe.args")));
                    Assert.Equal(Path.Combine(bin, "Configuration\\Default\\FeatureCatalogues", "NVDB_nvdb_2.4.dat"), Written(Path.Combine(bin, "FeatureCatalogueEditor.exe.args")));
                    // dump is the model file path without its extension. qdump is given "-a" and
                    // dump, so "$2.log" is dump + ".log", the script the action opens, which
                    // writes "opened" into dump + ".log.opened".
                    string dump = Path.ChangeExtension(road.FileName, null);
                    Assert.Equal("-a " + dump, Written(qdump + ".args"));
                    Assert.Equal("opened", Written(dump + ".log.opened"));
                }
                finally
                {
                    // This cleanup runs even when an assertion fails, removing the installed
                    // folders and the program files left in bin.
                    foreach (string folder in new[] { "_Internal", "3rdParty" }.Select(name => Path.Combine(bin, name)).Where(Directory.Exists))
                        Directory.Delete(folder, true);
                    foreach (string file in Directory.GetFiles(bin, "*.exe*").Where(f => f.Contains("QuadriDatabaseViewer") || f.Contains("FeatureCatalogueEditor")))
                        File.Delete(file);
                }
            }
        }

        [Fact]
        public void OpenContainingFolderStartsTheFileBrowserOnTheBinderOrModelAndOpenSettingsFileOpensTheFile()
        {
            // A unique temporary folder placed first on PATH makes the installed explorer.exe
            // script the program Process.Start finds by that name.
            string folder = Path.Combine(Path.GetTempPath(), "programs-" + Guid.NewGuid().ToString("N"));
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
            try
            {
                using (ExplorerSession session = EditingFiles.Open())
                {
                    string explorer = Install(Path.Combine(folder, "explorer.exe"));
                    // Nothing is started for a task. The args file checked next comes from the
                    // model's run.
                    Run("DebugOpenFolderWindowsExplorer", session.Binder.ActiveModel.Task(2)); // neither binder nor model
                    Run("DebugOpenFolderWindowsExplorer", session.Binder.ActiveModel);
                    Assert.Equal("/select, " + session.Binder.ActiveModel.FileName, Written(explorer + ".args"));
                    // Deleting the args file makes Written wait for the binder run's new file
                    // instead of returning the model's old one at once.
                    File.Delete(explorer + ".args");
                    Run("DebugOpenFolderWindowsExplorer", session.Binder);
                    Assert.Equal("/select, " + session.Binder.Filename, Written(explorer + ".args"));

                    // Mono here hands a document to no program.
                    Properties.Settings.Default.Save();
                    // The settings are saved just before this, so the settings file is on disk
                    // when the action opens it.
                    Assert.Throws<Win32Exception>(() => Run("DebugOpenSettingsFile", null));
                }
            }
            finally
            {
                // PATH is restored and the folder removed even when a check fails, so later tests
                // don't pick up the script.
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(folder, true);
            }
        }
    }
}
