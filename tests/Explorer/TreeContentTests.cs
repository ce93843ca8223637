/*
 * Checks the explorer's tree by opening a generated binder in an ExplorerSession and reading the
 * rows it shows, either as text through session.Rows and RowsBelow or as painted rows with icon
 * keys, cells and styles through Painted. Each test first sets ExplorerSettings, then writes a
 * binder with WriteBinder and opens it with Open. It then expands rows by their text, often
 * changes the model or the settings, and compares the result with expected row strings. The
 * settings, the developer-info flag and the layout file are shared with the application, so they
 * are captured when the instance is built and put back in Dispose. The "UI" collection keeps xUnit
 * from running these tests in parallel with other tests of that collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Cyvovo.Core.Model;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Tests.Model;
using Cyvovo.Novapoint.Tests.Support;
using DevExpress.Utils;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Xunit;
using ExplorerSettings = Cyvovo.Novapoint.Core.UI.ExplorerView.Properties.ExplorerSettings;
using Resources = Cyvovo.Novapoint.Core.UI.ExplorerView.Resources;

namespace Cyvovo.Novapoint.Tests.Explorer
{
    /// <summary>
    /// What the Model Explorer's tree shows of the open binder, and how it follows the settings
    /// menu, Refresh, the saved tree state and changes of the model (jobs 13-16, 24, 26).
    /// </summary>
    [Collection("UI")]
    public class TreeContentTests : IDisposable
    {
        /// <summary>
        /// Dispose restores these six settings by index against m_Settings. The first five are the
        /// on/off switches of the settings menu, which is why the settings-menu theory takes only
        /// five of them.
        /// </summary>
        private static readonly string[] s_SettingNames = { "ShowFeatures", "ShowNetElements", "ShowAssociationsForFeature", "ShowResultFeaturesForTasks", "FilterOnlyOnTasks", "UsedColumns" };

        /// <summary>
        /// This model is written as Bridge.npmodel and listed second in the binder, so it is
        /// Models[1]. It is never active at first, which is why its rows are expected grey until a
        /// test makes it active.
        /// </summary>
        private const string Bridge = @"<Model Id='33333333-3333-3333-3333-333333333333' Name='Bridge' Category='LandXml'>
  <FeatureType Id='10' Name='Deck'/><Feature Id='1' Type='10' Name='Deck 1'/>
  <Tasks Id='1'><Folder Id='2' Name='Spans'><Task Id='3' Name='Span' Tag='SPAN'/></Folder></Tasks>
</Model>";

        /// <summary>The road model with a unit type, a type without features and an IFC task.</summary>
        private static readonly string s_Road = ModelFiles.Road
            .Replace("<FeatureType Id='20' Name='Sign'/>", "<FeatureType Id='20' Name='Sign'/><FeatureType Id='30' Name='Metre' Category='Unit'/><FeatureType Id='40' Name='Empty'/><Feature Id='5' Type='30' Name='m'/>")
            .Replace("Name='Centre'", "Name='Centre' State='Reserved'").Replace("Name='Yield'", "Name='Yield' State='Modified'")
            .Replace("</Tasks>", @"<Task Id='8' Name='Site' Tag='IfcSite'><Execution Name='Run' Time='2024-03-01T09:00:00'>
  <Result><Type Id='20' Features='4'/></Result><Selection Name='IFC_IfcRelContainedInSpatialStructure'><Type Id='10'/></Selection></Execution></Task></Tasks>");

        /// <summary>
        /// The layout file the explorer reads column order and widths from. Tests overwrite it, so
        /// its text is snapshotted and restored per test.
        /// </summary>
        private static readonly string s_Layout = new Cyvovo.Core.Application.ApplicationConfiguration().ExplorerViewLayoutFilename;

        /// <summary>
        /// xUnit builds a new instance for each test, so these initializers take a fresh snapshot
        /// before every test. A null snapshot means there was no file, and Dispose then deletes
        /// whatever the test left behind.
        /// </summary>
        private readonly string m_Layout = File.Exists(s_Layout) ? File.ReadAllText(s_Layout) : null;
        /// <summary>
        /// Holds the values in the same order as s_SettingNames, so index i of both arrays belongs
        /// to the same setting.
        /// </summary>
        private readonly object[] m_Settings = s_SettingNames.Select(name => ExplorerSettings.Default[name]).ToArray();
        private readonly bool m_DeveloperInfo = Properties.Settings.Default.ShowDeveloperInfo;

        public void Dispose()
        {
            // This puts back every value the test or the settings menu changed, including
            // UsedColumns.
            for (int i = 0; i < s_SettingNames.Length; i++)
                ExplorerSettings.Default[s_SettingNames[i]] = m_Settings[i];
            // Saving is needed because tests call Reload, which reads the stored copy. Without
            // saving, values stored by the menu during a test would come back in the next one.
            ExplorerSettings.Default.Save();
            // This flag is only assigned and not saved, so it matches ShowDeveloperInfo, which
            // also only assigns it.
            Properties.Settings.Default.ShowDeveloperInfo = m_DeveloperInfo;
            // When no layout file existed before the test, any file written during the test is
            // removed.
            if (m_Layout != null)
                File.WriteAllText(s_Layout, m_Layout);
            else
                File.Delete(s_Layout);
        }

        /// <summary>A binder with the road model (active), a LandXml bridge model and a missing one.</summary>
        private static string WriteBinder(string road = null)
        {
            // The path returned for the road model is reused. Its directory receives
            // Bridge.npmodel, and the file itself is replaced by the binder text.
            string binder = ModelFiles.Write(road ?? s_Road);
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(binder), "Bridge.npmodel"), Bridge);
            // Missing.npmodel is never written, which gives the "Missing (file not found)" row
            // with the unloaded icon.
            File.WriteAllText(binder, "<Binder Name='Project'><Model File='Road.npmodel' Active='true'/><Model File='Bridge.npmodel'/><Model File='Missing.npmodel'/></Binder>");
            return binder;
        }

        private static ExplorerSession Open(string binder)
        {
            // The session builds the main form and the explorer view for the binder path.
            var session = new ExplorerSession(binder);
            // Painted looks up every shown row in dictionaries filled while drawing, so a shown
            // row that is never drawn would throw KeyNotFoundException. The tall form keeps the
            // expected trees inside the drawn area.
            session.MainForm.Size = new Size(900, 1000);
            // Pumping lets the tree load and lay out before the caller asserts on it.
            ExplorerSession.Pump();
            return session;
        }

        /// <summary>
        /// Paints the tree and gives each shown row as "text icon+overlay [cells] style": the icon
        /// and overlay by the keys of the images drawn, the cells of the other columns, and bold or
        /// grey as the row is drawn.
        /// </summary>
        private static List<string> Painted(ExplorerSession session)
        {
            TreeList tree = session.Tree;
            var icons = new Dictionary<TreeListNode, string>();
            var styles = new Dictionary<TreeListNode, string>();
            // NodeImageIndex here indexes the state image list. A node without an image yields an
            // empty key; "Road  [||6]" shows it as two spaces between text and cells.
            GetStateImageEventHandler icon = (s, e) => icons[e.Node] = Key(tree.StateImageList, e.NodeImageIndex);
            // The += reads icons[e.Node] first, so it relies on the state-image event having fired
            // for the node before its select-image event. The "+" separates the overlay, as in
            // "Feature_Default+StatusModified".
            GetSelectImageEventHandler overlay = (s, e) => icons[e.Node] += Key(tree.SelectImageList, e.NodeImageIndex, "+");
            // The handler runs once per cell and overwrites the entry, so the last drawn cell of a
            // row decides its style. A row can be both " bold" and " grey".
            CustomDrawNodeCellEventHandler style = (s, e) => styles[e.Node] = (e.Appearance.FontStyleDelta == FontStyle.Bold ? " bold" : "") + (e.Appearance.ForeColor == Color.Gray ? " grey" : "");
            tree.GetStateImage += icon;
            tree.GetSelectImage += overlay;
            tree.CustomDrawNodeCell += style;
            // Pending messages are handled before drawing, so the painted layout matches the
            // current tree.
            ExplorerSession.Pump();
            // DrawToBitmap forces a full paint, which fires the three handlers for each drawn row.
            // The bitmap itself is then discarded.
            using (var bitmap = new Bitmap(tree.Width, tree.Height))
                tree.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
            // The handlers are detached so that later paints in the same test, or a second Painted
            // call, do not write into these dictionaries or subscribe twice.
            tree.GetStateImage -= icon;
            tree.GetSelectImage -= overlay;
            tree.CustomDrawNodeCell -= style;

            var rows = new List<string>();
            // Skip(1) drops the first visible column, whose text AddRows already writes. For
            // columns Binder, Counter, LastExecution and Id, the Tasks row gives "[||1]": an empty
            // counter, an empty time and Id 1.
            AddRows(tree.Nodes, "", rows, node => icons[node] + " [" + string.Join("|", tree.VisibleColumns.Skip(1).Select(c => node.GetDisplayText(c))) + "]" + styles[node]);
            return rows;
        }

        /// <summary>
        /// The cast throws if the tree's image list is not an ImageCollection. An index of -1 or
        /// past the end gives "" instead of a key.
        /// </summary>
        private static string Key(object images, int index, string prefix = "")
        {
            var keys = ((ImageCollection)images).Images.Keys;
            return index >= 0 && index < keys.Count ? prefix + keys[index] : "";
        }

        private static void AddRows(TreeListNodes nodes, string indent, List<string> rows, Func<TreeListNode, string> describe)
        {
            // This walks depth first in tree order, adding two spaces per level. Hidden nodes are
            // skipped together with their subtree.
            foreach (TreeListNode node in nodes)
            {
                if (!node.Visible) continue;
                rows.Add(indent + node.GetDisplayText("Binder") + " " + describe(node));
                // Only expanded nodes are descended into, so collapsed children never appear,
                // matching what the tree shows.
                if (node.Expanded) AddRows(node.Nodes, indent + "  ", rows, describe);
            }
        }

        /// <summary>The shown rows below the first row of the given text, "/" between them, each indented as far as it is deeper than that row.</summary>
        private static string RowsBelow(ExplorerSession session, string text)
        {
            // These are text-only rows indented like AddRows' output, as the ExpandState test
            // shows.
            List<string> rows = session.Rows();
            // This takes the first match, so "Road" finds the model row before the task of that
            // name. If no row matches, start is -1 and the next line throws.
            int start = rows.FindIndex(row => row.Trim() == text);
            // The indent is the number of leading spaces of the matched row. For "    Tasks" with
            // text "Tasks" it is 4.
            int indent = rows[start].Length - text.Length;
            // The walk stops at the first row not deeper than the matched one. With indent 4, "
            // Alignment" becomes "  Alignment" after Substring(6), and "    Sub Model" ends the
            // list.
            return string.Join("/", rows.Skip(start + 1).TakeWhile(row => row.Length - row.TrimStart().Length > indent).Select(row => row.Substring(indent + 2)));
        }

        private static void Expand(ExplorerSession session, params string[] texts)
        {
            // First throws if no node has the text. Texts are expanded in the order given, so
            // callers list a parent before its children.
            foreach (string text in texts)
                session.Tree.NodesIterator.All.First(n => n.GetDisplayText("Binder") == text).Expanded = true;
            ExplorerSession.Pump();
        }

        /// <summary>A button of the explorer's tool strip (by tool tip), or an item of its settings menu (by text).</summary>
        private static ToolStripItem ToolItem(ExplorerSession session, string text)
        {
            // This uses the first tool strip found in the view. The settings menu is reached
            // through the drop-down items of its drop-down buttons.
            ToolStrip strip = ExplorerSession.Find<ToolStrip>(session.View);
            // && binds tighter than ||, so a tool tip only matches items with empty text. Single
            // throws if the text matches no item or more than one.
            return strip.Items.Cast<ToolStripItem>()
                .Concat(strip.Items.OfType<ToolStripDropDownButton>().SelectMany(button => button.DropDownItems.Cast<ToolStripItem>()))
                .Single(item => item.Text == text || item.ToolTipText == text && item.Text == "");
        }

        /// <summary>
        /// This builds the expected LastExecution cell text for the given month, day and hour,
        /// formatted with the current culture, so the expectation follows the machine's culture as
        /// the cell does.
        /// </summary>
        private static string Time(int month, int day, int hour) => new DateTime(2024, month, day, hour, 0, 0).ToString(CultureInfo.CurrentCulture);

        /// <summary>
        /// Turns developer info on. Each node type registers its actions once, on first use, the
        /// developer actions only while developer info is on; every node type is made to register
        /// here with it off, so what other tests see does not depend on the order tests run in.
        /// </summary>
        private static void ShowDeveloperInfo()
        {
            // The session is opened while the flag still has the value captured by the fixture.
            using (Open(WriteBinder()))
            {
                // IsAssignableFrom also accepts the base type itself and abstract subclasses.
                // RunClassConstructor does nothing for a type whose static constructor has already
                // run.
                foreach (Type type in typeof(Core.UI.ExplorerViewNodeBase).Assembly.GetTypes().Where(typeof(Core.UI.ExplorerViewNodeBase).IsAssignableFrom))
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
            // The flag is set only after the session is closed, so the next Open sees developer
            // info on.
            Properties.Settings.Default.ShowDeveloperInfo = true;
        }

        /// <summary>
        /// A .TreeState file's text from a short form: "Name+" an expanded row, "Name-" a collapsed
        /// one, its children in [ ], siblings after a comma. A text starting with '&lt;' is taken as it is.
        /// </summary>
        private static string StateFile(string state)
        {
            // The raw form lets a test supply text that is not well-formed XML, such as the
            // truncated case of the saved-state theory.
            if (state.StartsWith("<"))
                return state;
            // For "Tasks+[Design+,Road-]", closing brackets become end tags and commas are
            // dropped. This gives "Tasks+[Design+Road-</TreeStateNode>", and the regex turns each
            // name and sign into an element, open when "[" follows and self-closing otherwise.
            // Names cannot contain brackets, "+", "-", "<" or ">".
            string nodes = Regex.Replace(state.Replace("]", "</TreeStateNode>").Replace(",", ""), @"([^\[\]+\-<>]+)([+-])(\[?)",
                m => "<TreeStateNode Name='" + m.Groups[1].Value + "' Expanded='" + (m.Groups[2].Value == "+") + "'" + (m.Groups[3].Value == "[" ? ">" : "/>"));
            return "<TreeState>" + nodes + "</TreeState>";
        }

        [Fact]
        public void TheTree_ShowsModelsAndTasks_WithIconsColumnsAndTheActiveModel()
        {
            // This is called first, so it opens and closes its own session before the settings
            // below are set.
            ShowDeveloperInfo();
            // These four columns give three cells per row after the Binder text.
            ExplorerSettings.Default.UsedColumns = new[] { "Binder", "Counter", "LastExecution", "Id" };
            // The expected icon keys of Alignment and Locked begin with this tag. The registry is
            // static, so the registration stays for the rest of the run.
            TaskPerformerRegistry.Default.Register(new TaskTypeDefinition { Tag = "ALIGN", Name = "Alignment", CurrentVersion = 2, Icon = new Bitmap(16, 16) });
            using (var session = Open(WriteBinder()))
            {
                // No Pump is needed here, because Painted pumps before drawing.
                session.Node("Design").Expanded = true;

                // Road is bold as the active model, and the rows of Bridge's tasks are grey. The
                // Missing row has no icon overlay and empty cells.
                Assert.Equal(new[]
                {
                    "Project binder_16 [||]",
                    "  Road quadri_model_16 [||] bold",
                    "    Tasks SummaryTask [||1]",
                    "      Archive SummaryTask [0||]",
                    "      Design SummaryTask [2||]",
                    "        Alignment ALIGNOverlay_State_Upgrade_16 [|" + Time(1, 1, 10) + "|3]",
                    "        Locked ALIGNOverlay_State_Upgrade_16 [||4]",
                    "      Road  [||6]",
                    "      Site  [|" + Time(3, 1, 9) + "|8]",
                    "    Sub Model QuadriDCMProject_16 [1||]",
                    "  Missing (file not found) quadri_model_unloaded_16 [||]",
                    "  Bridge quadri_model_16 [||]",
                    "    Tasks SummaryTask [||1] grey",
                    "      Spans SummaryTask [1||] grey",
                    "        Span  [||3] grey",
                }, Painted(session));
            }
        }

        /// <summary>
        /// item names the Resources property holding the menu text, and setting names the stored
        /// key; they differ for the associations case. alreadyOn is a switch the row needs switched
        /// on as well, and rows are the expected rows below the first part of path.
        /// </summary>
        [Theory]
        [InlineData("ShowFeatures", "ShowFeatures", "", "Features/Road line/Sign", "Road line/  Centre/  Edge/Sign/  Yield")]
        [InlineData("ShowNetElements", "ShowNetElements", "", "Networks/L1/Link Parts", "L1/  Link Parts/    L1 part 1/    L1 part 2/Node 200")]
        [InlineData("ShowAssociationsForFeatures", "ShowAssociationsForFeature", "ShowFeatures", "Features/Road line/Centre/Sign", "Road line/  Centre/    Stop/  Edge/Sign/  Yield")]
        [InlineData("ShowResultFeaturesForTasks", "ShowResultFeaturesForTasks", "", "Design/Alignment/Result Features/Result Networks", "Alignment/  Result Features/    Road line/  Result Networks/    L1/Locked")]
        [InlineData("FilterOnlyOnTasks", "FilterOnlyOnTasks", "", "Tasks", "Archive/Design/Road/Site")]
        public void SettingsMenu_TogglesWhatTheTreeShows_AndKeepsItAcrossARestart(string item, string setting, string alreadyOn, string path, string rows)
        {
            // All five switches are turned off except alreadyOn, so the menu item under test
            // starts unchecked.
            foreach (string name in s_SettingNames.Take(5))
                ExplorerSettings.Default[name] = name == alreadyOn;
            string binder = WriteBinder();
            string[] nodes = path.Split('/');
            using (var session = Open(binder))
            {
                // Resources properties are static, hence GetValue(null).
                var menuItem = (ToolStripMenuItem)ToolItem(session, (string)typeof(Resources).GetProperty(item).GetValue(null));
                Assert.False(menuItem.Checked);

                menuItem.PerformClick();
                // Expanding after the click lets the nodes the switch adds be found.
                Expand(session, nodes);

                Assert.Equal(rows, RowsBelow(session, nodes[0]));
                // The session is closed before the assertion below, which checks that the setting
                // is set afterwards.
                session.MainForm.Close();
            }
            // A click that only changed the tree without storing the setting fails here.
            Assert.True((bool)ExplorerSettings.Default[setting]);

            // Reload replaces the in-memory values with the stored ones, so the second session
            // proves the setting was saved and not just kept in memory.
            ExplorerSettings.Default.Reload();
            using (var session = Open(binder))
            {
                Expand(session, nodes);

                // The reopened menu must show the stored state checked.
                Assert.True(((ToolStripMenuItem)ToolItem(session, (string)typeof(Resources).GetProperty(item).GetValue(null))).Checked);
                Assert.Equal(rows, RowsBelow(session, nodes[0]));
            }
        }

        [Fact]
        public void SubModels_ShowEachSubModelWithItsFeaturesAndNetworks()
        {
            ExplorerSettings.Default.ShowFeatures = true;
            ExplorerSettings.Default.ShowNetElements = true;
            using (var session = Open(WriteBinder()))
            {
                Expand(session, "Sub Model");
                // Part A's children and their children are expanded, two levels in all, which
                // shows the Sign features and the network node.
                foreach (TreeListNode node in session.Node("Part A").Nodes)
                {
                    node.Expanded = true;
                    foreach (TreeListNode child in node.Nodes)
                        child.Expanded = true;
                }

                List<string> rows = Painted(session);
                // Yield carries the StatusModified overlay set in s_Road. Only the rows from Sub
                // Model down to the Missing model are compared.
                Assert.Equal(new[]
                {
                    "    Sub Model QuadriDCMProject_16 [1|]",
                    "      Part A quadri_model_16 [|]",
                    "        Features Features [1|]",
                    "          Sign FeatureType [1|]",
                    "            Yield Feature_Default+StatusModified [|]",
                    "        Networks NetElements [1|]",
                    "          Node 200 Networks_Node [|]",
                }, rows.SkipWhile(row => !row.StartsWith("    Sub Model ")).TakeWhile(row => !row.StartsWith("  Missing")));
            }
        }

        [Fact]
        public void ASubModelOfTheActiveSharedModel_HasTheActiveSharedIcon()
        {
            // Adding Category='Server' beside the type registry makes the expected sub-model icon
            // the shared one.
            using (var session = Open(WriteBinder(s_Road.Replace("TypeRegistry='NVDB'", "TypeRegistry='NVDB' Category='Server'"))))
            {
                Expand(session, "Sub Model");
                Assert.Contains("      Part A quadri_model_shared_16 [|]", Painted(session));
            }
        }

        [Fact]
        public void Refresh_ReloadsTheTree()
        {
            using (var session = Open(WriteBinder()))
            {
                // The collapse must not survive Refresh: afterwards Tasks shows its four children
                // again.
                session.Node("Tasks").Expanded = false;
                object tasks = session.BusinessNode("Tasks");

                ToolItem(session, Resources.RefreshButtonToolTip).PerformClick();

                // A new business object means the tree was rebuilt, not repainted.
                Assert.NotSame(tasks, session.BusinessNode("Tasks"));
                Assert.Equal("Archive/Design/Road/Site", RowsBelow(session, "Tasks"));
            }
        }

        [Fact]
        public void ExpandState_IsSavedBesideTheBinder_AndRestoredWhenItOpens_WithColumnsAndLayout()
        {
            string binder = WriteBinder();
            using (var session = Open(binder))
            {
                Expand(session, "Design");
                // Both column changes must come back from the saved layout after the restart.
                session.Tree.Columns["Counter"].Visible = false;
                session.Tree.Columns["LastExecution"].Width = 150;

                // The binder is saved and the form closed before the tree-state file is read
                // below.
                session.Binder.Save();
                session.MainForm.Close();
            }
            // The file sits beside the binder with the .TreeState extension. The collapsed Missing
            // row is stored under the name "Missing " with a trailing space.
            Assert.Contains("<TreeStateNode Name=\"Missing \" Expanded=\"False\" />", File.ReadAllText(Path.ChangeExtension(binder, ".TreeState")));

            ExplorerSettings.Default.Reload();
            using (var session = Open(binder))
            {
                // Design comes back expanded, and Bridge's rows come back expanded down to Span.
                Assert.Equal(new[] { "Project", "  Road", "    Tasks", "      Archive", "      Design", "        Alignment", "        Locked", "      Road", "      Site", "    Sub Model", "  Missing (file not found)", "  Bridge", "    Tasks", "      Spans", "        Span" }, session.Rows());
                // Counter, hidden before the restart, is no longer among the used columns.
                Assert.Equal(new[] { "Binder", "LastExecution" }, session.Tree.GetUsedColumns());
                Assert.Equal(150, session.Tree.Columns["LastExecution"].Width);
            }
        }

        [Fact]
        public void ColumnOrder_IsRestoredAsTheLayoutFileHoldsIt()
        {
            // The settings list Counter before LastExecution, and the layout file's VisibleIndex
            // values put it after.
            ExplorerSettings.Default.UsedColumns = new[] { "Binder", "Counter", "LastExecution" };
            File.WriteAllText(s_Layout, "<TreeListLayout><Column FieldName='Binder' Width='200' VisibleIndex='0'/><Column FieldName='Counter' Width='60' VisibleIndex='2'/>" +
                "<Column FieldName='LastExecution' Width='150' VisibleIndex='1'/></TreeListLayout>");

            // The expected order follows VisibleIndex, so the layout file wins over UsedColumns.
            using (var session = Open(WriteBinder()))
                Assert.Equal(new[] { "Binder", "LastExecution", "Counter" }, session.Tree.GetUsedColumns());
        }

        [Fact]
        public void ModelChanges_UpdateTheTreeWithoutAReload()
        {
            ExplorerSettings.Default.ShowFeatures = true;
            using (var session = Open(WriteBinder()))
            {
                QuadriModel road = session.Binder.ActiveModel;
                Expand(session, "Features", "Road line", "Sign");
                // Design's business object is kept to prove below that the model changes update
                // nodes in place.
                object design = session.BusinessNode("Design");

                // Feature 9 of type 20 appears under Sign as "Give way", the rename appears as
                // "Yield 2", and the deletion removes Centre from Road line.
                road.Project.AddFeature(new QuadriFeatureItem(road, 9, road.Project.FeatureTypes[20], "Give way"));
                road.Project.GetFeatureItemFromId(4).Name = "Yield 2";
                road.Project.GetFeatureItemFromId(1).Delete();
                // Folder 2 is Design, so the new folder shows as "Summary" below it without
                // reopening the binder.
                road.Folder(2).CreateTaskFolder("Summary");
                ((QuadriTaskDefinition)road.Task(3)).AddExecution(new QuadriTaskExecution("Run 2", new DateTime(2024, 5, 1), null, null));
                ((ModelSet)session.Binder).ActiveModel = session.Binder.Models[1];
                Expand(session, "Design");

                // The same object means the tree was not rebuilt by the changes.
                Assert.Same(design, session.BusinessNode("Design"));
                Assert.Equal("Alignment/Locked/Summary", RowsBelow(session, "Design"));
                Assert.Equal("Road line/  Edge/Sign/  Give way/  Yield 2", RowsBelow(session, "Features"));
                List<string> rows = Painted(session);
                Assert.Contains("  Road quadri_model_16 [|]", rows);
                // Alignment's LastExecution cell shows the time of the added execution. The row is
                // grey because Road is no longer active.
                Assert.Contains(rows, row => row.StartsWith("        Alignment ") && row.EndsWith("[|" + Time(5, 1, 0) + "] grey"));
                // Models[1] is Bridge, which becomes bold, and its Tasks row is no longer grey.
                Assert.Contains("  Bridge quadri_model_16 [|] bold", rows);
                Assert.Contains("    Tasks SummaryTask [|]", rows);
            }
        }

        [Fact]
        public void ASubModelAddedToTheModel_ShowsUnderTheSubModelsNode()
        {
            using (var session = Open(WriteBinder()))
            {
                Expand(session, "Sub Model");

                // The new sub-model shows under the already expanded Sub Model row without another
                // expand.
                session.Binder.ActiveModel.Project.CreateSubModel(Guid.NewGuid(), "NVDB", "Brimeto", "SVV").Name = "Part B";

                Assert.Equal("Part A/Part B", RowsBelow(session, "Sub Model"));
            }
        }

        [Fact]
        public void TasksAddedToAFolderOrCompositeNotShownYet_ShowWithTheOthersWhenExpanded()
        {
            // This inserts folder 20 with task Kerb and composite 22 with task Slab before Locked,
            // so none of them has been expanded when the test adds children.
            string road = s_Road.Replace("<Task Id='4' Name='Locked'", "<Folder Id='20' Name='Inner'><Task Id='21' Name='Kerb' Tag='KERB'/></Folder>" +
                "<Composite Id='22' Name='Deck' Tag='DECK'><Task Id='23' Name='Slab' Tag='SLAB'/></Composite><Task Id='4' Name='Locked'");
            using (var session = Open(WriteBinder(road)))
            {
                QuadriModel model = session.Binder.ActiveModel;
                ((ModelSet)session.Binder).ActiveModel = session.Binder.Models[1];

                // Folder(22) reaches the composite by its Id.
                model.Folder(20).CreateTaskFolder("Drain");
                model.Folder(22).CreateTaskFolder("Joints");
                // Each expected list holds both the added folder and the loaded task, sorted
                // together.
                Expand(session, "Design", "Inner", "Deck");

                Assert.Equal("Alignment/Deck/  Joints/  Slab/Inner/  Drain/  Kerb/Locked", RowsBelow(session, "Design"));
            }
        }

        /// <summary>
        /// The cases in order: with no file, Tasks is expanded; Design and Sub Model expanded;
        /// Design and task Road expanded, which shows Profile; Road listed before Design, where
        /// only Design is restored; a collapsed Tasks, where the default rows come back; an
        /// unmatched root name; and unreadable text. The last three give the same rows as no file.
        /// </summary>
        [Theory]
        [InlineData("", "Tasks/  Archive/  Design/  Road/  Site/Sub Model")]
        [InlineData("Project+[Road+[Tasks+[Design+],Sub Model+]]", "Tasks/  Archive/  Design/    Alignment/    Locked/  Road/  Site/Sub Model/  Part A")]
        [InlineData("Project+[Road+[Tasks+[Design+,Road+]]]", "Tasks/  Archive/  Design/    Alignment/    Locked/  Road/    Profile/  Site/Sub Model")]
        [InlineData("Project+[Road+[Tasks+[Road+,Design+]]]", "Tasks/  Archive/  Design/    Alignment/    Locked/  Road/  Site/Sub Model")]
        [InlineData("Project+[Road+[Tasks-[Design+]]]", "Tasks/  Archive/  Design/  Road/  Site/Sub Model")]
        [InlineData("Other+[Road+[Tasks+[Design+]]]", "Tasks/  Archive/  Design/  Road/  Site/Sub Model")]
        [InlineData("<TreeState><TreeStateNode Name='Project'", "Tasks/  Archive/  Design/  Road/  Site/Sub Model")]
        public void SavedTreeState_IsMatchedRowByRow_InOrder_ByText(string state, string rows)
        {
            string binder = WriteBinder();
            // An empty state writes no file, so the case shows the tree's own default expansion.
            if (state != "")
                File.WriteAllText(Path.ChangeExtension(binder, ".TreeState"), StateFile(state));

            using (var session = Open(binder))
                Assert.Equal(rows, RowsBelow(session, "Road"));
        }

        [Fact]
        public void Siblings_AreOrderedByKind_ThenByNaturalText()
        {
            // All three switches are on, so Road has four kinds of children to order.
            ExplorerSettings.Default.ShowFeatures = true;
            ExplorerSettings.Default.ShowNetElements = true;
            ExplorerSettings.Default.ShowResultFeaturesForTasks = true;
            using (var session = Open(WriteBinder()))
            {
                ITaskFolder design = session.Binder.ActiveModel.Folder(2);
                // "Folder 10" and "folder 9" test natural ordering without regard to case: 9 comes
                // before 10 although "1" sorts before "9" as text.
                design.CreateTaskFolder("Folder 10");
                design.CreateTaskFolder("folder 9");
                Expand(session, "Design", "Site");

                // Only direct children of Road are kept, since deeper rows start with spaces.
                Assert.Equal("Tasks/Features/Networks/Sub Model", string.Join("/", RowsBelow(session, "Road").Split('/').Where(row => !row.StartsWith(" "))));
                Assert.Equal("Alignment/folder 9/Folder 10/Locked", RowsBelow(session, "Design"));
                // The results group comes before the contained-in relation group.
                Assert.Equal("Result Features/" + Resources.ContainedIn, RowsBelow(session, "Site"));
            }
        }

        /// <summary>
        /// Stop appears under Sign only with developer info, and the Features counter goes from 4
        /// to 5 with it. The unit type Metre and the type Empty never appear.
        /// </summary>
        [Theory]
        [InlineData(false, "4", "Road line/  Centre/  Edge/Sign/  Yield")]
        [InlineData(true, "5", "Road line/  Centre/  Edge/Sign/  Stop/  Yield")]
        public void Features_AreGroupedByType_WithoutUnitAndEmptyTypes_AndProxiesOnlyForDevelopers(bool developerInfo, string counter, string rows)
        {
            if (developerInfo)
                ShowDeveloperInfo();
            ExplorerSettings.Default.ShowFeatures = true;
            using (var session = Open(WriteBinder()))
            {
                Expand(session, "Features", "Road line", "Sign");

                Assert.Equal(rows, RowsBelow(session, "Features"));
                Assert.Equal(counter, session.Node("Features").GetDisplayText("Counter"));
                List<string> painted = Painted(session);
                // Centre's overlay comes from State='Reserved' in s_Road, while Edge's read-only
                // overlay comes from the model file.
                Assert.Contains(painted, row => row.StartsWith("        Centre Feature_Default+StatusReserved ["));
                Assert.Contains(painted, row => row.StartsWith("        Edge Feature_Default+StatusReadonly ["));
            }
        }

        [Fact]
        public void TaskResults_AreGroupedByType_WithoutKnowledgeFeatures_ProxiesAndIfcRelationsThatSelectNothing()
        {
            ExplorerSettings.Default.ShowResultFeaturesForTasks = true;
            // Knowledge type 50 and its feature Rule are added to the results, and Sign's results
            // become features 3 and 4. An IfcRelAggregates selection is added for type 40, which
            // has no features.
            string road = s_Road.Replace("<FeatureType Id='40' Name='Empty'/>", "<FeatureType Id='40' Name='Empty'/><FeatureType Id='50' Name='Rules' Category='TwitSisKnowledgeFeatures'/><Feature Id='6' Type='50' Name='Rule'/>")
                .Replace("<Type Id='20' Features='4'/></Result>", "<Type Id='20' Features='3 4'/><Type Id='50' Features='6'/></Result><Selection Name='IFC_IfcRelAggregates'><Type Id='40'/></Selection>");
            using (var session = Open(WriteBinder(road)))
            {
                Expand(session, "Site", "Result Features", "Sign", Resources.ContainedIn, "Road line");

                // Sign lists only Yield although features 3 and 4 are both results, and neither
                // Rules nor the aggregates relation appears.
                Assert.Equal("Result Features/  Sign/    Yield/" + Resources.ContainedIn + "/  Road line/    Centre/    Edge", RowsBelow(session, "Site"));
                // The Result Features counter is 2 while Sign's own counter is 1.
                Assert.Equal("2", session.Node("Result Features").GetDisplayText("Counter"));
                Assert.Equal("1", session.Node("Sign").GetDisplayText("Counter"));
            }
        }

        [Fact]
        public void LinkParts_OfTheActiveModel_AreNotGrey()
        {
            ExplorerSettings.Default.ShowNetElements = true;
            using (var session = Open(WriteBinder()))
            {
                Expand(session, "Networks", "L1", "Link Parts");

                // Single throws if no row or more than one row shows Link Parts.
                string linkParts = Painted(session).Single(row => row.TrimStart().StartsWith("Link Parts "));
                // The row is passed as the message, so a failure shows its text.
                Assert.False(linkParts.EndsWith(" grey"), linkParts);
            }
        }

        /// <summary>
        /// The Server cases map the task's attributes to an overlay: New gives Added, Updated gives
        /// Modified, Updated with ReadOnly gives Warning, ReadOnly gives ReadOnly, ReadOnly with
        /// LockedBy gives Locked, and none gives Reserved. A Normal model gets no overlay even for
        /// a new task.
        /// </summary>
        [Theory]
        [InlineData("Server", "New='true'", "TaskDefinition_Added")]
        [InlineData("Server", "Updated='true'", "TaskDefinition_Modified")]
        [InlineData("Server", "Updated='true' ReadOnly='true'", "TaskDefinition_Warning")]
        [InlineData("Server", "ReadOnly='true'", "TaskDefinition_ReadOnly")]
        [InlineData("Server", "ReadOnly='true' LockedBy='ola'", "TaskDefinition_Locked")]
        [InlineData("Server", "", "TaskDefinition_Reserved")]
        [InlineData("Normal", "New='true'", "")]
        public void TaskStatusOverlay_FollowsTheServerStateOfTheTask(string category, string attributes, string overlay)
        {
            // The category is set beside the type registry of the model, and the attributes are
            // added to the Alignment task.
            string road = s_Road.Replace("TypeRegistry='NVDB'", "TypeRegistry='NVDB' Category='" + category + "'")
                .Replace("Name='Alignment'", "Name='Alignment' " + attributes);
            using (var session = Open(WriteBinder(road)))
            {
                Expand(session, "Design");

                string row = Painted(session).Single(r => r.StartsWith("        Alignment "));
                // The regex takes the overlay key between "+" and " [". With no overlay there is
                // no match, and the empty group value equals the expected "".
                Assert.Equal(overlay, Regex.Match(row, @"\+(\S+) \[").Groups[1].Value);
            }
        }
    }
}
