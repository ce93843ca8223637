/*
 * These tests open the Model Explorer on the Road model, whose types, features and folders are
 * listed out of order. Open sets each show option of the settings drop-down and shortens the
 * search delay. The tests then raise the tree's mouse and key handlers through
 * ExplorerSession.Raise and read back the rows, the tree selection, the context menu and the tool
 * tips. Search waits for the search box's Searched event, and Hover waits for the tool tip
 * controller's GetActiveObjectInfo event. RecordingAction stands in for registered actions and
 * appends each target it runs on to a list the test owns. The tests restore shared state
 * afterwards: the selection handler and the settings are undone in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Cyvovo.Core.Actions;
using Cyvovo.Core.Application;
using Cyvovo.Core.Selection;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.UI;
using Cyvovo.Novapoint.Core.UI.ExplorerView;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Controls;
using Cyvovo.Novapoint.Tests.Model;
using Cyvovo.Novapoint.Tests.Support;
using DevExpress.Utils;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using log4net.Appender;
using log4net.Config;
using Xunit;
using Resources = Cyvovo.Novapoint.Core.UI.ExplorerView.Resources;

namespace Cyvovo.Novapoint.Tests.Explorer
{
    /// <summary>
    /// The search box, the selection shared with the application, the context menu, tool tips and
    /// keys of the Model Explorer, on a road model whose entries are listed out of order.
    /// </summary>
    [Collection("UI")]
    public class SearchSelectionMenuTests
    {
        /// <summary>
        /// The XML order is Sign before Road line, feature 6 before 5, and Signs 10 before Signs 2,
        /// so the sort test can see the reordering. Task 3's execution result holds net element 100
        /// and features 1 and 2 of type 10, and the filter and tool tip tests rely on this. Every
        /// task carries the tag TIPS.
        /// </summary>
        private const string Road = @"<Model Id='11111111-1111-1111-1111-111111111111' Name='Road' TypeRegistry='NVDB'>
  <FeatureType Id='20' Name='Sign'/>
  <FeatureType Id='10' Name='Road line'/>
  <Feature Id='1' Type='10' Name='Centre line'><Location NetElement='100'/></Feature>
  <Feature Id='2' Type='10' Name='Edge line'/>
  <Feature Id='6' Type='20' Name='Speed limit 100'/>
  <Feature Id='4' Type='20' Name='Yield sign'><Validation Severity='Warning' Text='No post' Detail='A sign needs a post.'/></Feature>
  <Feature Id='5' Type='20' Name='Speed limit 80'/>
  <Link Id='100' Name='Main road'><Part Number='1'/></Link>
  <SubModel Guid='22222222-2222-2222-2222-222222222222' Name='North part' Features='4'/>
  <Tasks Id='1'>
    <Folder Id='5' Name='Archive' ReadOnly='true'><Task Id='11' Name='Old alignment' Tag='TIPS' Version='1'/></Folder>
    <Folder Id='2' Name='Design'>
      <Folder Id='8' Name='Signs 10'><Task Id='9' Name='Place signs' Tag='TIPS' Version='1'/></Folder>
      <Task Id='4' Name='Locked' Tag='TIPS' Version='1' ReadOnly='true'/>
      <Folder Id='10' Name='Signs 2'/>
      <Task Id='3' Name='Alignment centre' Tag='TIPS' Version='1'>
        <Execution Name='Run 1' Time='2024-01-01T10:00:00'>
          <Result NetElements='100'><Type Id='10' Features='1 2'/></Result>
        </Execution>
      </Task>
    </Folder>
  </Tasks>
</Model>";

        /// <summary>
        /// The static constructor runs once, before the first test of this class uses the type. The
        /// registered tag TIPS is the tag every task in the Road model carries.
        /// </summary>
        static SearchSelectionMenuTests()
        {
            // What a task performer plug-in registers for its tasks (they then get tool tips).
            TaskPerformerRegistry.Default.Register(new TaskTypeDefinition { Tag = "TIPS", Name = "Design task", CurrentVersion = 1, Icon = new Bitmap(16, 16) });
        }

        #region Search

        [Fact]
        public void SearchShowsTheMatchesExpandedAndClearingItRestoresTheExpandState()
        {
            // With features shown, the Features node exists but starts out collapsed, as the check
            // after the search is cleared confirms.
            using (var session = Open(features: true))
            {
                List<string> before = session.Rows();

                // Only the path down to the match is shown, and it is expanded even though
                // Features was collapsed.
                Search(session, "yield");
                Assert.Equal(new[] { "Project", "  Road", "    Features", "      Sign", "        Yield sign" }, session.Rows());

                // An empty search text ends the filter, and the rows and expand state from before
                // the search come back.
                Search(session, "");
                Assert.Equal(before, session.Rows());
                Assert.False(session.Node("Features").Expanded);
            }
        }

        /// <summary>
        /// Each case is traced on the Road model. Words match in any order and without regard to
        /// case: "CENTRE" finds both the task "Alignment centre" and the feature "Centre line". A
        /// quoted phrase must appear whole and in order, so "line centre" in quotes matches
        /// nothing, and the expected empty string means not even Project is shown. "limit 1" in
        /// quotes together with speed keeps "Speed limit 100" and drops "Speed limit 80".
        /// </summary>
        [Theory]
        [InlineData("line centre", "Project|  Road|    Features|      Road line|        Centre line")]
        [InlineData("\"centre line\"", "Project|  Road|    Features|      Road line|        Centre line")]
        [InlineData("\"line centre\"", "")]
        [InlineData("CENTRE", "Project|  Road|    Tasks|      Design|        Alignment centre|    Features|      Road line|        Centre line")]
        [InlineData("\"limit 1\" speed", "Project|  Road|    Features|      Sign|        Speed limit 100")]
        public void SearchWordsMatchInAnyOrderAndQuotedPhrasesWhole(string text, string rows)
        {
            using (var session = Open(features: true))
            {
                Search(session, text);

                Assert.Equal(rows, string.Join("|", session.Rows()));
            }
        }

        [Theory]
        [InlineData(false, "Project|  Road|    Tasks|      Design|        Signs 2|        Signs 10|          Place signs|    Features|      Sign|        Yield sign|    Sub Model")]
        [InlineData(true, "Project|  Road|    Tasks|      Design|        Signs 2|        Signs 10|          Place signs")]
        public void FilterOnlyOnTasksHidesMatchingRowsThatAreNotTasks(bool onlyTasks, string rows)
        {
            using (var session = Open(features: true))
            {
                SetMenu(session, Resources.FilterOnlyOnTasks, onlyTasks);
                session.Node("Features").Expanded = true;
                session.Node("Sign").Expanded = true;

                Search(session, "sign");

                Assert.Equal(rows, string.Join("|", session.Rows()));
            }
        }

        [Fact]
        public void TheFilterListsTheTasksAndTypesToExpandAndTheNodesFollowIt()
        {
            using (var session = Open(features: true, results: true))
            {
                QuadriModel model = session.Binder.ActiveModel;
                session.Node("Features").Expanded = true;

                // The two flags count features and results (the comment below gives the
                // false/false case). "line" and "EDGE" both match the feature "Edge line", which
                // is id 2 and type 10.
                TreeListNodeFilter filter = FilterHelper.MakeFilter(session.Tree.Nodes, model, new[] { "line", "EDGE" }, true, true);

                // The feature's type, and the task whose results hold it with the task's folders.
                Assert.Equal(new[] { 10 }, filter.FeatureTypes);
                // Task 3's result lists features 1 and 2, so it matches. The task types are 3
                // itself, its folder Design (2) and the Tasks root (1); they are sorted because
                // the filter does not fix their order.
                Assert.Equal(new[] { 3 }, filter.TaskResults);
                Assert.Equal(new[] { 1, 2, 3 }, filter.TaskTypes.OrderBy(id => id));
                Assert.True(session.BusinessNode("Road").ShouldExpand(filter));
                Assert.True(session.BusinessNode("Design").ShouldExpand(filter));
                // Archive (folder 5) holds no matching task, so it stays closed. Sign (type 20)
                // stays closed too, because no match has that type.
                Assert.False(session.BusinessNode("Archive").ShouldExpand(filter));
                Assert.True(session.BusinessNode("Features").ShouldExpand(filter));
                Assert.True(session.BusinessNode("Road line").ShouldExpand(filter));
                Assert.False(session.BusinessNode("Sign").ShouldExpand(filter));
                // The result nodes exist only once Design and Alignment centre are expanded.
                session.Node("Design").Expanded = true;
                session.Node("Alignment centre").Expanded = true;
                Assert.True(session.BusinessNode(Resources.ResultFeatures).ShouldExpand(filter));
                Assert.True(session.BusinessNode(Resources.ResultNetElements).ShouldExpand(filter));

                // Without features and results only task names count; no words, no filter.
                filter = FilterHelper.MakeFilter(session.Tree.Nodes, model, new[] { "line" }, false, false);
                Assert.Empty(filter.FeatureTypes);
                Assert.False(session.BusinessNode("Features").ShouldExpand(filter));
                Assert.False(session.BusinessNode(Resources.ResultFeatures).ShouldExpand(filter));
                Assert.False(session.BusinessNode(Resources.ResultNetElements).ShouldExpand(filter));
                Assert.Empty(FilterHelper.MakeFilter(session.Tree.Nodes, model, new string[0], true, true).Words);
                Assert.True(FilterHelper.ContainsAllWords("Speed limit 80", new[] { "80", "SPEED" }));
                // An entry containing spaces is matched as one phrase. "Speed limit 80" holds
                // "limit", "8" and "0" as separate pieces, but not "limit 8 0", so the check
                // fails.
                Assert.False(FilterHelper.ContainsAllWords("Speed limit 80", new[] { "limit 8 0" }));
            }
        }

        #endregion

        #region Selection

        [Fact]
        public void SelectedRowsAreTheApplicationsSelectionAndItsSelectionSelectsTheRows()
        {
            using (var session = Open(features: true))
            {
                var changes = new List<object[]>();
                // Every CurrentSelectionChanged event is recorded, so the test can count how many
                // events a change causes.
                EventHandler<SelectionChangedEventArgs> record = (sender, e) => changes.Add(Objects(e.SelectionSet));
                SelectManager.Instance.CurrentSelectionChanged += record;
                try
                {
                    session.Node("Features").Expanded = true;
                    session.Node("Sign").Expanded = true;
                    QuadriModel model = session.Binder.ActiveModel;
                    QuadriFeatureItem yield = model.Project.GetFeatureItemFromId(4);

                    // After the click on Design, SelectNode on the Yield sign row leaves both
                    // objects in the application's selection, in that order.
                    Click(session, "Design");
                    session.Tree.SelectNode(session.Node("Yield sign"));
                    Assert.Equal(new object[] { model.Folder(2), yield }, Objects(SelectManager.Instance.CurrentSelection));

                    changes.Clear();
                    var chosen = new SelectionSet();
                    chosen.Add(model.Folder(5));
                    chosen.Add(model.Project.GetFeatureItemFromId(1));
                    // The selection is chosen from the application side rather than by clicking
                    // rows. Feature 1's row is not shown yet, so only Archive can be selected in
                    // the tree.
                    SelectManager.Instance.MultipleItemsChosen(chosen, ItemCombinationMethod.AddToSelection);

                    // The rows follow without sending the selection back.
                    Assert.Equal(new[] { "Archive" }, SelectedRows(session));
                    // Exactly one event was raised, the one from MultipleItemsChosen, which shows
                    // the tree did not report its own row change back.
                    Assert.Single(changes);
                    Assert.Equal(new object[] { model.Folder(5), model.Project.GetFeatureItemFromId(1) }, Objects(SelectManager.Instance.CurrentSelection));

                    // A selected feature is selected when its row appears.
                    session.Node("Road line").Expanded = true;
                    // Expanding Road line creates the Centre line row, which is selected at once
                    // because its feature is already in the application's selection. No new event
                    // is raised.
                    Assert.Equal(new[] { "Archive", "Centre line" }, SelectedRows(session));
                    Assert.Single(changes);
                }
                finally
                {
                    SelectManager.Instance.CurrentSelectionChanged -= record;
                }
            }
        }

        #endregion

        #region Context menu

        [Fact]
        public void TheMenuHoldsTheNodesRegisteredActionsWithTheDefaultInBold()
        {
            // The MemoryAppender collects log4net events, so the test can check the message logged
            // for an action id that was never registered.
            var log = new MemoryAppender();
            BasicConfigurator.Configure(log);
            using (var session = Open(features: true))
            {
                var runs = new List<object>();
                // Actions other parts of the program register under ids the nodes name.
                Add(session, "Cyvovo.Novapoint.QuadriModelActions.SetActiveModel", "Set Active Model", runs);
                Add(session, "Cyvovo.Novapoint.BinderActions.RemoveModel", "Remove Model", runs);
                Add(session, "Cyvovo.Core.UI.EditActions.Cut", "Cut", runs);
                QuadriModel model = session.Binder.ActiveModel;

                // On the model node, the default action is shown in bold, followed by a separator
                // and the other action. Cut is registered but is not listed for a model row.
                // UpgradeModel is named by the node but not registered, so it is left out and
                // logged.
                Assert.Equal(new[] { "*Set Active Model", "-", "Remove Model" }, Menu(RightClick(session, "Road")));
                Assert.Contains(log.GetEvents(), e => e.RenderedMessage == "Action with id 'Cyvovo.Novapoint.BinderActions.UpgradeModel' not found in ActionManager");
                // The action runs with the model as its target.
                Item(RightClick(session, "Road"), "Set Active Model").PerformClick();
                Assert.Equal(new object[] { model }, runs);

                // Several rows: the actions that take several, run once with all of them.
                Assert.Equal(new[] { "Summary Task", "Rename", "Cut" }, Menu(RightClick(session, "Design")));
                session.Tree.SelectNode(session.Node("Archive"));
                ContextMenuStrip menu = RightClick(session, "Archive");
                Assert.Equal(new[] { "Cut" }, Menu(menu));
                Item(menu, "Cut").PerformClick();
                // Cut runs once, and its target is a collection holding both folders, in row
                // order.
                Assert.Equal(new object[] { model.Folder(2), model.Folder(5) }, (IEnumerable<object>)runs[1]);

                // A double-click runs the default action.
                DoubleClick(session, "Road");
                // The double-click runs the bold Set Active Model a second time, so the model
                // appears twice among the recorded runs.
                Assert.Equal(new object[] { model, model }, runs.Where(r => r is QuadriModel));
            }
        }

        [Fact]
        public void ADefaultActionRegisteredForEveryNodeRunsOnDoubleClick()
        {
            using (var session = Open())
            {
                var runs = new List<object>();
                // What a plug-in registers as the default of every row.
                Add(session, "Tests.PlugIn.Open", "Open", runs);
                // Registering on the base node type makes "Open" apply to every row. The true flag
                // makes it the default, which is what the double-click below runs.
                ExplorerViewNodeBase.RegisterActionId(typeof(ExplorerViewNodeBase), "Tests.PlugIn.Open", true);

                DoubleClick(session, "Design");

                Assert.Equal(new object[] { session.Binder.ActiveModel.Folder(2) }, runs);
            }
        }

        [Fact]
        public void TheMenuKeyOpensTheMenuOfRowsSelectedByKeysBeforeAnyClick()
        {
            using (var session = Open())
            {
                // The 3D windows a plug-in offers for model rows, as a group.
                var group = new GroupAction("Cyvovo.Novapoint.Core.UI.CreateWindowGroupAction:Cyvovo.Novapoint.Core.UI.OSG.Window3D") { Text = "3D View" };
                group.SubActions.Add(new RecordingAction("Tests.Window3D.New", "New window", new List<object>()));
                ApplicationBase.Instance.ActionManager.Add(group);

                // No row is clicked first. Down moves to Road, Shift+Down extends the selection to
                // Tasks, and Apps opens the menu for those two rows.
                Key(session, Keys.Down);
                Key(session, Keys.Down | Keys.Shift);
                Key(session, Keys.Apps);

                Assert.Equal(new[] { "Road", "Tasks" }, SelectedRows(session));
                Assert.Contains("3D View", Menu(ContextMenu(session)));
            }
        }

        #endregion

        #region Tool tips

        [Fact]
        public void EachNodeKindHasItsToolTip()
        {
            WithToolTips(true, () =>
            {
                using (var session = Open(features: true, results: true))
                {
                    session.Node("Design").Expanded = true;
                    session.Node("Alignment centre").Expanded = true;
                    session.Node(Resources.ResultNetElements).Expanded = true;
                    session.Node("Features").Expanded = true;
                    session.Node("Sign").Expanded = true;
                    session.Node("Sub Model").Expanded = true;
                    // The execution time is formatted with the current culture, so the expected
                    // text matches the tool tip on any machine.
                    string time = new DateTime(2024, 1, 1, 10, 0, 0).ToString(System.Globalization.CultureInfo.CurrentCulture);
                    string nl = Environment.NewLine;

                    Assert.Equal("Project" + nl + "Binder" + nl + nl + "Holds the models of the project." + nl, Hover(session, "Project"));
                    Assert.Equal("Road" + nl + "QuadriModel" + nl + nl + "Type registry: NVDB", Hover(session, "Road"));
                    Assert.Equal("Design" + nl + "Task Folder" + nl + nl + "Holds tasks and other task folders. " + nl, Hover(session, "Design"));
                    // A task's second line is the name given by the registered task type
                    // definition.
                    Assert.Equal("Alignment centre" + nl + Resources.TaskDefinitionNodeToolTipDesignTask + nl + nl + "Last Execution: " + time + nl,
                        Hover(session, "Alignment centre"));
                    Assert.Equal("Yield sign" + nl + nl + "Type: Sign" + nl + "ID: 4" + nl + nl + "No post" + nl + "    A sign needs a post.",
                        Hover(session, "Yield sign").TrimEnd());
                    Assert.Equal("Main road" + nl + nl + "ID: 100" + nl + "Assigned to task: Alignment centre", Hover(session, "Main road"));
                    Assert.Equal("Query", Hover(session, "Features"));
                    // The sub model row shows only its type, followed by a line break.
                    Assert.Equal("QuadriModel" + nl, Hover(session, "North part"));
                    // An empty string means a tip was asked for and given but had no text. Null
                    // would mean no tip was given at all.
                    Assert.Equal("", Hover(session, "Missing (file not found)"));
                }
            });
        }

        [Fact]
        public void NoToolTipsWhenTheyAreOff()
        {
            WithToolTips(false, () =>
            {
                using (var session = Open())
                {
                    // The tip was asked for (Hover asserts this) but none was given.
                    Assert.Null(Hover(session, "Road"));
                }
            });
        }

        /// <summary>Runs the test with tool tips on or off and developer info off.</summary>
        private static void WithToolTips(bool on, Action test)
        {
            // These are the application's shared settings, so both values are saved before the
            // test and put back afterwards.
            Properties.Settings settings = Properties.Settings.Default;
            bool toolTips = settings.ShowToolTipModelExplorer, developerInfo = settings.ShowDeveloperInfo;
            settings.ShowToolTipModelExplorer = on;
            settings.ShowDeveloperInfo = false;
            try
            {
                test();
            }
            finally
            {
                settings.ShowToolTipModelExplorer = toolTips;
                settings.ShowDeveloperInfo = developerInfo;
            }
        }

        #endregion

        #region Keys and sort order

        [Fact]
        public void LeftCollapsesRightExpandsF2RenamesAndAppsOpensTheMenu()
        {
            using (var session = Open())
            {
                Click(session, "Design");

                Key(session, Keys.Right);
                Assert.True(session.Node("Design").Expanded);
                Assert.Contains("        Alignment centre", session.Rows());
                Key(session, Keys.Left);
                Assert.False(session.Node("Design").Expanded);

                Key(session, Keys.F2);
                Assert.Equal("Design", session.Tree.ActiveEditor?.Text);
                session.Tree.CloseEditor();

                Key(session, Keys.Apps);
                Assert.Equal(new[] { "Summary Task", "Rename", "Cut" }, Menu(ContextMenu(session)));
            }
        }

        [Fact]
        public void SiblingsAreSortedByTheirParentsSortType()
        {
            using (var session = Open(features: true, results: true))
            {
                session.Node("Design").Expanded = true;
                session.Node("Features").Expanded = true;
                session.Node("Sign").Expanded = true;
                session.Node("Alignment centre").Expanded = true;

                // Sort key (tasks, then features), text in natural order, sort key then text.
                Assert.Equal(new[] { "Tasks", "Features" }, Children(session, "Road").Take(2));
                Assert.Equal(new[] { "Alignment centre", "Locked", "Signs 2", "Signs 10" }, Children(session, "Design"));
                Assert.Equal(new[] { "Road line", "Sign" }, Children(session, "Features"));
                Assert.Equal(new[] { "Speed limit 80", "Speed limit 100", "Yield sign" }, Children(session, "Sign"));
                Assert.Equal(new[] { Resources.ResultFeatures, Resources.ResultNetElements }, Children(session, "Alignment centre"));
            }
        }

        #endregion

        #region Helpers

        /// <summary>The program on the road model, with the settings menu's shows as given.</summary>
        private static ExplorerSession Open(bool features = false, bool results = false)
        {
            // Every show option is set here, so each test starts from the same menu whatever
            // earlier tests left checked. The short FindDelay speeds up Search, and Pump lets the
            // view handle the changes before the test goes on.
            var session = new ExplorerSession(ModelFiles.Write(Road));
            SetMenu(session, Resources.FilterOnlyOnTasks, false);
            SetMenu(session, Resources.ShowNetElements, false);
            SetMenu(session, Resources.ShowAssociationsForFeatures, false);
            SetMenu(session, Resources.ShowFeatures, features);
            SetMenu(session, Resources.ShowResultFeaturesForTasks, results);
            ExplorerSession.Find<ExplorerViewSearchControl>(session.View).Properties.FindDelay = 10;
            ExplorerSession.Pump();
            return session;
        }

        private static void SetMenu(ExplorerSession session, string text, bool check)
        {
            // The settings drop-down is the last item on the view's tool strip. First throws if no
            // item has the given text.
            var button = (ToolStripDropDownButton)ExplorerSession.Find<ToolStrip>(session.View).Items.Cast<ToolStripItem>().Last();
            button.DropDownItems.Cast<ToolStripMenuItem>().First(item => item.Text == text).Checked = check;
        }

        /// <summary>Types the text in the search box and waits until it has searched.</summary>
        private static void Search(ExplorerSession session, string text)
        {
            ExplorerViewSearchControl box = ExplorerSession.Find<ExplorerViewSearchControl>(session.View);
            bool searched = false;
            EventHandler<EventArgs> done = (sender, e) => searched = true;
            // The handler is attached before the text is set, so a search that ends quickly is not
            // missed.
            box.Searched += done;
            box.Text = text;
            Wait(() => searched);
            box.Searched -= done;
        }

        private static void Wait(Func<bool> done)
        {
            // The condition is polled up to 100 times at 20 ms, about two seconds in all. Pending
            // window messages are handled in between, because the search and the tool tips only
            // complete while messages are handled.
            for (int i = 0; i < 100 && !done(); i++)
            {
                Thread.Sleep(20);
                Application.DoEvents();
            }
            Assert.True(done());
        }

        private static List<string> Children(ExplorerSession session, string parent)
        {
            // Rows are read from the "Binder" column, as everywhere in these tests.
            return session.Node(parent).Nodes.Select(n => n.GetDisplayText("Binder")).ToList();
        }

        private static object[] Objects(ReadOnlySelectionSet selection)
        {
            return selection.Select(item => item.ObjectItem).ToArray();
        }

        private static List<string> SelectedRows(ExplorerSession session)
        {
            // The texts are sorted, so the result does not depend on the order in which rows were
            // selected.
            return session.Tree.Selection.Select(n => n.GetDisplayText("Binder")).OrderBy(t => t).ToList();
        }

        private static Point RowPoint(ExplorerSession session, string text)
        {
            Rectangle cell = session.Tree.ViewInfo.RowsInfo[session.Node(text)].Cells[0].Bounds;
            // The point is 4 pixels into the first cell, halfway down the row.
            return new Point(cell.X + 4, cell.Y + cell.Height / 2);
        }

        private static void Click(ExplorerSession session, string text, MouseButtons button = MouseButtons.Left)
        {
            Point point = RowPoint(session, text);
            // A press and a release at the same point make one click with the given button.
            ExplorerSession.Raise(session.Tree, "OnMouseDown", new MouseEventArgs(button, 1, point.X, point.Y, 0));
            ExplorerSession.Raise(session.Tree, "OnMouseUp", new MouseEventArgs(button, 1, point.X, point.Y, 0));
        }

        private static void DoubleClick(ExplorerSession session, string text)
        {
            // OnDoubleClick receives no coordinates, so the real pointer is moved over the row and
            // put back afterwards.
            Point pointer = Cursor.Position;
            Cursor.Position = session.Tree.PointToScreen(RowPoint(session, text));
            Click(session, text);
            ExplorerSession.Raise(session.Tree, "OnDoubleClick", EventArgs.Empty);
            Cursor.Position = pointer;
        }

        private static void Key(ExplorerSession session, Keys key)
        {
            ExplorerSession.Raise(session.Tree, "OnKeyDown", new KeyEventArgs(key));
        }

        private static ContextMenuStrip RightClick(ExplorerSession session, string text)
        {
            Click(session, text, MouseButtons.Right);
            return ContextMenu(session);
        }

        /// <summary>The context menu the tree shows now.</summary>
        private static ContextMenuStrip ContextMenu(ExplorerSession session)
        {
            // The menu the tree shows is read from TreeList's private m_ContextMenu field.
            return (ContextMenuStrip)typeof(TreeList).GetField("m_ContextMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(session.Tree);
        }

        /// <summary>The items' texts, "*" before a bold one and "-" for a separator.</summary>
        private static string[] Menu(ContextMenuStrip menu)
        {
            // For the Road row, this gives "*Set Active Model", "-", "Remove Model".
            return menu.Items.Cast<ToolStripItem>().Select(item => item is ToolStripSeparator ? "-" : (item.Font.Bold ? "*" : "") + item.Text).ToArray();
        }

        private static ToolStripItem Item(ContextMenuStrip menu, string text)
        {
            return menu.Items.Cast<ToolStripItem>().First(item => item.Text == text);
        }

        /// <summary>Rests the mouse on the row and returns the tool tip asked for (null: none was).</summary>
        private static string Hover(ExplorerSession session, string text)
        {
            string tip = null;
            bool asked = false;
            ToolTipControllerGetActiveObjectInfoEventHandler record = (sender, e) =>
            {
                asked = true;
                // No info gives null. An info without text gives "", and otherwise the text of the
                // super tip's first item is returned.
                tip = e.Info?.SuperTip.Items[0].Text ?? (e.Info == null ? null : "");
            };
            ToolTipController controller = session.Tree.ToolTipController;
            controller.GetActiveObjectInfo += record;
            try
            {
                // Moved again (a pixel off) when a stray event of the real pointer stopped the wait.
                Point point = RowPoint(session, text);
                // The pointer is moved up to 5 times, and after each move the test waits up to 50
                // times 20 ms. i % 2 shifts every second move by one pixel, so the tree sees a
                // real move each time.
                for (int i = 0; i < 5 && !asked; i++)
                {
                    ExplorerSession.Raise(session.Tree, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, point.X + i % 2, point.Y, 0));
                    for (int j = 0; j < 50 && !asked; j++)
                    {
                        Thread.Sleep(20);
                        Application.DoEvents();
                    }
                }
                Assert.True(asked);
                // Leaving the tree ends the hover before the next Hover or test.
                ExplorerSession.Raise(session.Tree, "OnMouseLeave", EventArgs.Empty);
                return tip;
            }
            finally
            {
                controller.GetActiveObjectInfo -= record;
            }
        }

        private static void Add(ExplorerSession session, string id, string text, List<object> runs)
        {
            // The action is added to the application's action manager under the id a node names,
            // so the menus find it.
            ApplicationBase.Instance.ActionManager.Add(new RecordingAction(id, text, runs));
        }

        /// <summary>
        /// This action records instead of acting. For a menu over several rows, the recorded target
        /// is a collection of their objects.
        /// </summary>
        private sealed class RecordingAction : ActionBase
        {
            private readonly List<object> m_Runs;

            public RecordingAction(string id, string text, List<object> runs)
                : base(id)
            {
                Text = text;
                m_Runs = runs;
            }

            public override void Execute(object target)
            {
                // Every test that registers these actions shares one list between them, so the
                // order of runs can be checked.
                m_Runs.Add(target);
            }
        }

        #endregion
    }
}
