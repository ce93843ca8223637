/*
 * Drives the Model Explorer tree the way a user would, through EditingUser clicks, keys, context
 * menus and drags, on the binder that EditingFiles.Open writes and loads. Each test then checks
 * the active Road model and the tree's row texts, and some ask a row's business node directly.
 * Every test opens its own session in a using block. Tests that set a tool on the shared
 * ApplicationBase.Instance clear it again in finally, so later tests in the "UI" collection start
 * without one.
 */
using System.Linq;
using System.Windows.Forms;
using Cyvovo.Core.Application;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Tests.Model;
using Cyvovo.Novapoint.Tests.Support;
using Xunit;

namespace Cyvovo.Novapoint.Tests.Explorer
{
    /// <summary>Rename, new task folder, cut and paste, and drag and drop in the Model Explorer (jobs 20-22).</summary>
    [Collection("UI")]
    public class EditingTests
    {
        /// <summary>
        /// Reads the binder's active model on every call, so each assert sees the model as it is
        /// after the edits.
        /// </summary>
        private static QuadriModel Road(ExplorerSession session) => session.Binder.ActiveModel;

        private static string[] Names(ITaskType folder) => ((ITaskFolder)folder).SubTaskTypes.Select(t => t.Name).ToArray();

        #region Rename

        [Fact]
        public void F2TheMenuAndASecondClickRenameInTheModelAndTheTree()
        {
            // features: true checks the Show features and Show net elements settings, so the
            // Features rows appear in the tree.
            using (ExplorerSession session = EditingFiles.Open(features: true))
            {
                var user = new EditingUser(session);
                // The first click selects the row; the second click on the same row opens its name
                // editor.
                user.Click("Work");
                user.Click("Work");
                // Type sets the editor's text and presses Enter to commit it.
                user.Type("Workshop");

                user.Expand("Design");
                user.Click("Old"); // a read-only folder: a click there turns editing off
                // Design's children show sorted as Alignment, Locked, Terrain, then Old follows.
                // Three Ups from Old pass Terrain and Locked and land on Alignment, so F2 renames
                // task 3.
                user.Key(Keys.Up);
                user.Key(Keys.Up);
                user.Key(Keys.Up);
                user.Key(Keys.F2);
                user.Type("Alignment 2");

                user.Expand("Features");
                user.Expand("Road line");
                user.Menu("Centre", "Rename");
                user.Type("Centre line");

                // In EditingFiles.Road, ids 9 and 3 are Work and Alignment.
                Assert.Equal(new[] { "Workshop", "Alignment 2" }, new[] { 9, 3 }.Select(id => Road(session).Task(id).Name));
                // Feature 1 is Centre.
                Assert.Equal("Centre line", Road(session).Project.GetFeatureItemFromId(1).Name);
                // Except is empty only when every expected row, indented two spaces per level, is
                // among the tree's rows; their order is not checked.
                Assert.Empty(new[] { "        Alignment 2", "      Workshop", "        Centre line" }.Except(session.Rows()));
            }
        }

        [Fact]
        public void ReadOnlyRowsAndRowsOfAnotherModelAreNotRenamed()
        {
            using (ExplorerSession session = EditingFiles.Open())
            {
                var user = new EditingUser(session);
                user.Expand("Design");
                // Each of these rows is read-only, the root, or in the Bridge model that is not
                // active. Neither a second click nor F2 may open an editor, and the menu must not
                // offer Rename.
                foreach (string row in new[] { "Old", "Locked", "Piers", "Tasks" })
                {
                    user.Click(row);
                    user.Click(row);
                    Assert.Null(session.Tree.ActiveEditor);
                    user.Key(Keys.F2);
                    Assert.Null(session.Tree.ActiveEditor);
                    Assert.DoesNotContain("Rename", user.MenuItems(row));
                }
                // The root's folders keep their names, listed in model order.
                Assert.Equal(new[] { "Design", "Old", "Work", "Paving" }, Names(Road(session).TaskRoot));
            }
        }

        [Theory]
        [InlineData("Work", true)]
        [InlineData("Old", false)] // read-only folder
        [InlineData("Tasks", false)] // the root
        [InlineData("Alignment", true)]
        [InlineData("Locked", false)] // read-only task
        [InlineData("Profile", false)] // in a composite that does not allow its tag
        [InlineData("Paving", true)] // composite task
        [InlineData("Piers", false)] // folder of a model that is not active
        [InlineData("Centre", true)]
        [InlineData("Edge", false)] // read-only feature
        [InlineData("Historic", false)] // historic version of a feature
        [InlineData("L1", false)] // net element
        [InlineData("Link Parts", false)]
        [InlineData("L1 part 1", false)]
        [InlineData("Features", false)]
        public void CanRename(string row, bool expected)
        {
            using (ExplorerSession session = EditingFiles.Open(features: true))
            {
                // Expands every row first, so nested rows such as Profile or "L1 part 1" can be
                // found by their text.
                session.Tree.ExpandAll();
                Assert.Equal(expected, session.BusinessNode(row).CanRename());
            }
        }

        [Fact]
        public void TheRenameActionTakesTheRowLastClickedAndNoTaskIsRenamedWhileAToolIsActive()
        {
            using (ExplorerSession session = EditingFiles.Open())
            {
                var user = new EditingUser(session);
                user.Expand("Design");
                // Design becomes the row last clicked, so it is the row the action targets.
                user.Click("Design");
                var rename = ApplicationBase.Instance.ActionManager.Find("Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.RenameTreeNode");
                // Task 2 is Design. Work (task 9) can be renamed according to CanRename, yet the
                // action refuses it because it was not the row clicked.
                Assert.True(rename.IsAllowedToRun(Road(session).Task(2)));
                Assert.False(rename.IsAllowedToRun(Road(session).Task(9)));

                // Any non-null active tool will do. While it is set, a task (Alignment) cannot be
                // renamed, but a folder (Design) still can.
                ApplicationBase.Instance.ToolManager.ActiveTool = new object();
                try
                {
                    Assert.False(session.BusinessNode("Alignment").CanRename());
                    Assert.True(session.BusinessNode("Design").CanRename());
                }
                finally
                {
                    ApplicationBase.Instance.ToolManager.ActiveTool = null;
                }
            }
        }

        #endregion

        #region New task folder

        [Fact]
        public void SummaryTaskMakesAFolderFocusedForItsName()
        {
            using (ExplorerSession session = EditingFiles.Open())
            {
                var user = new EditingUser(session);
                user.Click("Old");
                // The new folder's editor opens with "Tasks" as its default name.
                user.Menu("Design", "Summary Task");
                Assert.Equal("Tasks", session.Tree.ActiveEditor?.Text);
                user.Type("Tasks");
                user.Menu("Design", "Summary Task");
                // Once a sibling is named "Tasks", the next default becomes "Tasks 2".
                Assert.Equal("Tasks 2", session.Tree.ActiveEditor?.Text);
                user.Type("Bridges");

                Assert.Equal(new[] { "Alignment", "Locked", "Terrain", "Tasks", "Bridges" }, Names(Road(session).Task(2)));
                // Skip(3) passes Alignment, Locked and Terrain, leaving the two new folders. Those
                // must have negative ids and be marked new.
                Assert.All(Road(session).Folder(2).SubTaskTypes.Skip(3), folder => Assert.True(folder.TaskTypeID < 0 && ((QuadriTaskType)folder).IsNew));
                // Focus stays on the folder made last.
                Assert.Equal("Bridges", session.Tree.FocusedNode.GetDisplayText("Binder"));
                // The tree sorts Design's children by name, so Bridges and Tasks appear between
                // Alignment and Terrain.
                Assert.Equal(new[] { "      Design", "        Alignment", "        Bridges", "        Locked", "        Tasks", "        Terrain", "      Old" },
                    session.Rows().Skip(3).Take(7));
            }
        }

        [Theory]
        [InlineData("Design", true)]
        [InlineData("Tasks", true)] // the root
        [InlineData("Old", false)] // read-only
        [InlineData("Paving", false)] // restricted composite
        [InlineData("Piers", false)] // model not active
        [InlineData("Alignment", false)] // a task
        public void SummaryTaskIsOfferedOnFoldersOfTheActiveModelThatTakeNewOnes(string row, bool offered)
        {
            using (ExplorerSession session = EditingFiles.Open())
            {
                var user = new EditingUser(session);
                user.Expand("Design");
                Assert.Equal(offered, user.MenuItems(row).Contains("Summary Task"));
            }
        }

        #endregion

        #region Cut and paste, drag and drop

        [Fact]
        public void CutTasksAndPasteThemIntoAFolder()
        {
            using (ExplorerSession session = EditingFiles.Open())
            {
                var user = new EditingUser(session);
                user.Expand("Design");
                user.Click("Alignment");
                // Both tasks are selected before Cut, so one Cut moves the pair.
                user.AddToSelection("Terrain");
                user.Menu("Terrain", "Cut");
                user.Click("Work");
                Assert.True(session.View.CanPaste());
                user.Menu("Work", "Paste");

                // Task 9 is Work, which now holds both tasks; Design (task 2) keeps only Locked.
                Assert.Equal(new[] { "Alignment", "Terrain" }, Names(Road(session).Task(9)));
                Assert.Equal(new[] { "Locked" }, Names(Road(session).Task(2)));
                Assert.False(session.View.CanPaste()); // the move cleared what was cut
                user.Expand("Work");
                // After Design come Old, Paving and Work, sorted by name, with Work's new children
                // nested under it.
                Assert.Equal(new[] { "      Design", "        Locked", "      Old", "      Paving", "      Work", "        Alignment", "        Terrain" },
                    session.Rows().Skip(3).Take(7));
            }
        }

        [Fact]
        public void NothingIsCutWhileAComprehensiveToolRunsNorPastedWhereItCannotGo()
        {
            using (ExplorerSession session = EditingFiles.Open())
            {
                var user = new EditingUser(session);
                user.Expand("Design");
                user.Click("Alignment");
                // While a comprehensive tool is set, cutting is refused and the menu offers
                // neither Summary Task nor Cut.
                ApplicationBase.Instance.ToolManager.ActiveComprehensiveTool = new object();
                try
                {
                    Assert.False(session.View.CanCut());
                    Assert.Empty(user.MenuItems("Design").Intersect(new[] { "Summary Task", "Cut" }));
                }
                finally
                {
                    ApplicationBase.Instance.ToolManager.ActiveComprehensiveTool = null;
                }
                user.Click("Work");
                Assert.False(session.View.CanPaste()); // nothing cut
                user.Click("Alignment");
                Assert.True(session.View.CanCut());
                // Cuts Alignment only, so the paste checks below depend on the target alone.
                session.View.Cut();
                user.Click("Old");
                Assert.False(session.View.CanPaste()); // read-only folder
                user.Click("Work");
                user.AddToSelection("Design");
                // With Work and Design both selected, paste and copy are both refused.
                Assert.False(session.View.CanPaste()); // two places
                Assert.False(session.View.CanCopy());
            }
        }

        [Theory]
        [InlineData("Alignment", true)]
        [InlineData("Locked", false)] // read-only
        [InlineData("Profile", false)] // in a restricted composite
        [InlineData("Work", true)]
        [InlineData("Old", false)] // read-only folder
        [InlineData("Paving", true)]
        [InlineData("Tasks", false)] // the root
        [InlineData("Pier task", false)] // model not active
        [InlineData("Centre", false)] // a feature
        public void CanCut(string row, bool expected)
        {
            using (ExplorerSession session = EditingFiles.Open(features: true))
            {
                session.Tree.ExpandAll();
                // CanCut is asked of the node directly, with no selection or menu involved.
                Assert.Equal(expected, session.BusinessNode(row).CanCut());
            }
        }

        [Theory]
        [InlineData("Work", "Alignment", true)]
        [InlineData("Design", "Work", true)] // a folder into a folder
        [InlineData("Design", "Design", false)] // into itself
        [InlineData("Old", "Alignment", false)] // read-only folder
        [InlineData("Paving", "Alignment", true)] // a composite that allows the task's tag
        [InlineData("Paving", "Terrain", false)] // and one it does not allow
        [InlineData("Terrain", "Alignment", false)] // a task
        [InlineData("Piers", "Alignment", false)] // another model
        [InlineData("Work", "Centre", false)] // a feature
        public void CanDrop(string target, string dropped, bool expected)
        {
            using (ExplorerSession session = EditingFiles.Open(features: true))
            {
                session.Tree.ExpandAll();
                // The first argument is the folder dropped on; the second is the row being
                // dropped.
                Assert.Equal(expected, session.BusinessNode(target).CanDrop(session.BusinessNode(dropped)));
            }
        }

        [Fact]
        public void TasksAreDraggedOntoAFolderButNotOntoAReadOnlyOneNorBeforeTheFirstRow()
        {
            using (ExplorerSession session = EditingFiles.Open())
            {
                var user = new EditingUser(session);
                user.Expand("Design");
                // lower: true puts the point at three quarters of the row's height.
                user.Drag("Alignment", user.PointOf("Old", lower: true));
                user.Drag("Alignment", user.PointOf("Design")); // index 0: before the first row of its level
                // Neither drag moved anything: Old is read-only, and the point on Design's upper
                // half is refused.
                Assert.Equal(new[] { "Alignment", "Locked", "Terrain" }, Names(Road(session).Task(2)));

                user.Drag("Alignment", user.PointOf("Work", lower: true));
                user.Drag("Locked", user.PointOf("Work", lower: true)); // read-only task
                // Only Alignment reached Work; the read-only Locked stayed in Design.
                Assert.Equal(new[] { "Alignment" }, Names(Road(session).Task(9)));
                user.Expand("Work");
                // The first three rows come before Design. Then Design, Locked, Terrain, Old and
                // Paving occupy rows 3 to 7, so Work is row 8 and its child Alignment is row 9.
                Assert.Equal(new[] { "      Work", "        Alignment" }, session.Rows().Skip(8).Take(2));
            }
        }

        [Fact]
        public void RowsDraggedOutOfTheTreeHandOtherWindowsTheirQueries()
        {
            // The window is disposed before the session, in reverse order of the usings.
            using (ExplorerSession session = EditingFiles.Open(features: true))
            using (var window = new OtherWindow())
            {
                window.Show();
                // DragOut starts the system drag and ends it with a drop only if the window
                // received queries when the drag entered it.
                new EditingUser(session).DragOut("Features", window);
                // Pumps messages so the drop posted during the drag reaches OnDragDrop before the
                // asserts.
                ExplorerSession.Pump();

                // Dragging the Features row hands over exactly one query, a feature query for the
                // whole active model.
                QuadriFeatureQuery query = Assert.IsType<QuadriFeatureQuery>(Assert.Single(window.Dropped));
                Assert.Equal(Road(session).ModelId, query.ModelId);
                Assert.True(query.SelectAll);
            }
        }

        #endregion
    }
}
