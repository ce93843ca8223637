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
    }
}
