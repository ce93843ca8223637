/*
 * Tests for loading a binder file written by ModelFiles, saving it back, giving it to a
 * DataManager as the current model set, and reloading the active model from disk. Each test loads
 * a binder from a new folder, so edits never carry from one test to another. The binder lists
 * three models. The two that cannot be read come back as UnloadedModelProxy entries with a status
 * text, and they keep their places in the model list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Core.Model;
using Cyvovo.Novapoint.Core;
using Xunit;

namespace Cyvovo.Novapoint.Tests.Model
{
    public class BinderTests
    {
        [Fact]
        public void Load_ReadsTheModels_AndMakesUnreadableOnesProxies()
        {
            Binder binder = ModelFiles.Load();

            Assert.Equal("Project", binder.Name);
            // The order follows the Model entries in the binder file, whether or not they loaded,
            // so the missing and broken models still sit at positions 1 and 2.
            Assert.Equal(new[] { "Road", "Missing", "Broken" }, binder.Models.Select(m => m.Name));
            Assert.Equal("Road", binder.ActiveModel.Name);
            Assert.Equal(ModelFiles.RoadId, binder.ActiveModel.ModelId);
            // The missing file's proxy has an exact status text, but only the start of the broken
            // file's text is asserted.
            Assert.Equal("file not found", ((UnloadedModelProxy)binder.Models[1]).StatusText);
            Assert.StartsWith("cannot be read", ((UnloadedModelProxy)binder.Models[2]).StatusText);
        }

        [Fact]
        public void Save_WritesTheBinderFile_AndRaisesSaved()
        {
            Binder binder = ModelFiles.Load();
            int saved = 0;
            binder.Saved += (s, e) => saved++;

            binder.Save();
            // Reading the saved file back shows that the proxies were written as entries too, so a
            // round trip keeps the unreadable models and which model is active.
            Binder again = Binder.Load(binder.Filename);

            Assert.Equal(1, saved);
            Assert.Equal(binder.Models.Select(m => m.Name), again.Models.Select(m => m.Name));
            Assert.Equal("Road", again.ActiveModel.Name);
            Assert.Equal("file not found", ((UnloadedModelProxy)again.Models[1]).StatusText);
        }

        [Fact]
        public void DataManager_FollowsTheCurrentModelSet()
        {
            Binder binder = ModelFiles.Load();
            DataManager dataManager = new DataManager();
            List<string> events = new List<string>();
            dataManager.ModelAdded += (s, e) => events.Add("added " + e.Model.Name);
            dataManager.ModelRemoved += (s, e) => events.Add("removed " + e.Model.Name);
            dataManager.CurrentModelSetChanged += (s, e) => events.Add("changed");

            // Setting the set adds the models one at a time in binder order and then raises a
            // single CurrentModelSetChanged. Setting it to null removes them in the same order
            // before that event.
            dataManager.CurrentModelSet = binder;

            Assert.Equal(new[] { "added Road", "added Missing", "added Broken", "changed" }, events);
            Assert.Same(binder.ActiveModel, dataManager.ActiveModel);
            Assert.Same(binder.ActiveModel, dataManager.FindModel(ModelFiles.RoadId));
            events.Clear();
            dataManager.CurrentModelSet = null;
            Assert.Equal(new[] { "removed Road", "removed Missing", "removed Broken", "changed" }, events);
            Assert.Null(dataManager.ActiveModel);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Reload_ReadsTheModelFileAgain(bool rollback)
        {
            Binder binder = ModelFiles.Load();
            QuadriModel model = binder.ActiveModel;
            DataManager dataManager = new DataManager { CurrentModelSet = binder };
            // These references are taken before the reload. Afterwards they must be dead objects
            // rather than items updated in place, while fresh lookups return live ones.
            QuadriTaskType oldTask = model.Task(3);
            QuadriFeatureItem oldFeature = model.Project.GetFeatureItemFromId(1);
            // This rename is never saved and the reload must discard it; the name asserted
            // afterwards is the one stored in the file.
            oldTask.Name = "Changed";
            List<string> events = new List<string>();
            model.TaskModelReloaded += (s, e) => events.Add("reloaded");
            dataManager.BatchUpdatesPerformed += (s, e) => events.Add("batch " + e.ObjectModelList.Single().Name);
            string locked = null;

            // Both paths must raise the same events in the same order. The callback given to
            // RollbackAndReload never runs here, so locked stays null.
            if (rollback)
                model.RollbackAndReload(file => locked = file);
            else
                model.ReloadModel();

            Assert.Null(locked);
            Assert.Equal(new[] { "reloaded", "batch Road" }, events);
            Assert.False(oldTask.IsAlive);
            Assert.False(oldFeature.IsAlive);
            Assert.Equal("Alignment", model.Task(3).Name);
            Assert.True(model.Project.GetFeatureItemFromId(1).IsAlive);
        }
    }
}
