/*
 * These tests open the Model Explorer through ExplorerSession on binder files written by
 * ModelFiles.Write, then check the rows it shows, where its tree state is saved, and which binders
 * it still follows after it is closed. The "UI" collection makes xUnit run these tests one after
 * another with the other UI tests, never in parallel with them.
 */
using System.IO;
using Cyvovo.Core.Application;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Tests.Model;
using Cyvovo.Novapoint.Tests.Support;
using Xunit;

namespace Cyvovo.Novapoint.Tests.Explorer
{
    [Collection("UI")]
    public class ExplorerTests
    {
        [Fact]
        public void TheMainWindowShowsTheBinderItsModelsAndTheirTasks()
        {
            using (var session = new ExplorerSession(Model.ModelFiles.Write()))
            {
                var rows = session.Rows();
                // The broken model's row ends with the read error, so only its start is checked.
                // It is then removed so the remaining rows can be compared exactly.
                Assert.StartsWith("  Broken (cannot be read: ", rows[8]);
                rows.RemoveAt(8);
                Assert.Equal(new[]
                {
                    "Project",
                    "  Road",
                    "    Tasks",
                    "      Archive",
                    "      Design",
                    "      Road",
                    "    Sub Model",
                    "  Missing (file not found)",
                }, rows);
            }
        }

        [Fact]
        public void ABinderWhoseExtensionIsInCapitalsKeepsItsTreeStateBesideIt()
        {
            string written = ModelFiles.Write();
            // The copy has its extension in capitals, so the tree state has to be found beside
            // "Plan.NPBINDER".
            string binder = Path.Combine(Path.GetDirectoryName(written), "Plan.NPBINDER");
            File.Copy(written, binder);
            using (var session = new ExplorerSession(binder))
            {
                session.Binder.Save();
            }

            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(binder), "Plan.TreeState")));
            Assert.Equal("Project", Binder.Load(binder).Name);
        }

        [Fact]
        public void AClosedExplorerNoLongerFollowsItsBinder()
        {
            string binder = ModelFiles.Write();
            Binder opened;
            using (var session = new ExplorerSession(binder))
            {
                opened = session.Binder;
            }

            // Saved after the explorer has gone: no explorer writes its expand state.
            opened.Save();

            // ChangeExtension keeps the binder's folder and base name, so this is the tree state
            // file an open explorer would have written.
            Assert.False(File.Exists(Path.ChangeExtension(binder, ".TreeState")));
        }

        [Fact]
        public void AnExplorerClosedBeforeItShowedABinderIsNotToldOfTheNextOnesChanges()
        {
            // An explorer that never showed a binder, closed; then the next one on a binder.
            ExplorerSession.Start("/NoServer");
            // Disposing the main form closes the explorer started without a binder.
            ApplicationBase.Instance.MainForm.Dispose();

            using (var session = new ExplorerSession(ModelFiles.Write()))
            {
                session.Binder.ActiveModel.Task(2).Name = "Drawings";

                // The new name has to appear as a node's text, which shows that the open explorer
                // still follows changes to its binder.
                Assert.Contains(session.Tree.NodesIterator.All, node => node.GetDisplayText("Binder") == "Drawings");
            }
        }
    }
}
