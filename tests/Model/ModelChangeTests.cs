/*
 * Tests which edits to the road model from ModelFiles are applied or refused, and which
 * notifications reach a DataManager. The constructor makes the freshly loaded binder the
 * DataManager's current set. It then records every object event, batch event and task tree event
 * into one list as text, so each test checks a single ordered list. Queries, lookups, moves,
 * renames, sub-models, executions and result validation all run against the same fixed model, and
 * the ids in the inline data refer to that model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Core.Model;
using Cyvovo.Novapoint.Core;
using Xunit;

namespace Cyvovo.Novapoint.Tests.Model
{
    public class ModelChangeTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets its own
        /// binder, written to its own folder, and an empty event list.
        /// </summary>
        private readonly Binder m_Binder = ModelFiles.Load();
        private readonly DataManager m_DataManager = new DataManager();
        private readonly List<string> m_Events = new List<string>();

        public ModelChangeTests()
        {
            m_DataManager.CurrentModelSet = m_Binder;
            m_DataManager.ObjectsAdded += (s, e) => Record("added", e);
            m_DataManager.ObjectsRemoved += (s, e) => Record("removed", e);
            m_DataManager.ObjectsUpdated += (s, e) => Record("updated", e);
            m_DataManager.BatchUpdatesPerformed += (s, e) => m_Events.Add("batch");
            // A task tree change is recorded as the ids of the modified task types, in the order
            // the event gives them; a move, for example, gives "tasks 3 2 6".
            Model.TaskModelChanged += (s, e) => m_Events.Add("tasks " + string.Join(" ", ((QuadriModel.TaskModelChangedEventArgs)e).IdsOfModifiedTaskTypes));
        }

        private QuadriModel Model => m_Binder.ActiveModel;

        private void Record(string what, ObjectModelEventArgs e)
        {
            // Sub-model notification items are recorded by their GUID and other objects by
            // ToString. For features, the assertions show that this is the feature name.
            m_Events.Add(what + " " + string.Join(" ", e.ObjectCollection.Select(o => o is QuadriSubModelNotificationItem n ? n.SubModel.GUID.ToString() : o.ToString())));
        }

        private static string Ids(IObjectSet set)
        {
            // Reads the set by index, then writes feature ids, or net element ids for any other
            // item. An item that is neither would fail the cast.
            IEnumerable<IObjectBase> items = Enumerable.Range(0, set.Count).Select(set.GetItem);
            return string.Join(" ", items.Select(i => i is QuadriFeatureItem f ? f.FeatureId : ((QuadriNetElementItem)i).NetElementId));
        }

        [Theory]
        [InlineData("all", "1 2 3 4")]
        [InlineData("ids", "2 4")]
        [InlineData("result", "1 2")]
        [InlineData("subModel", "4")]
        [InlineData("chosenTask", "1 2")]
        [InlineData("storedSelection", "3 4")]
        [InlineData("netElements", "100 200")]
        [InlineData("resultNetElements", "100")]
        [InlineData("subModelNetElements", "200")]
        public void Queries_SelectByTypeIdSubModelAndTask(string query, string expected)
        {
            // Task 3's last execution stores a result of features 1 and 2 on net element 100, plus
            // a named selection of type 20 that yields features 3 and 4.
            QuadriTaskDefinition task = (QuadriTaskDefinition)Model.Task(3);
            QuadriFeatureQuery ids = new QuadriFeatureQuery(ModelFiles.RoadId);
            ids.SetFeatureInstances(new List<int> { 2, 4 });
            // A select-all selection narrowed to chosen task 3 gives that task's result, so its
            // expected ids match the "result" case and not all four features.
            QuadriSelection chosen = new QuadriSelection(ModelFiles.RoadId) { FeatureQuery = { SelectAll = true } };
            chosen.ChoosenTaskDefinitionIds.Add(3);
            QuadriSelection stored = task.LastExecution.Properties.GetSelection("IFC_IfcRelContainedInSpatialStructure");
            stored.ModelId = ModelFiles.RoadId;
            // A sub-model query wraps another query and keeps only members of Part A, which holds
            // feature 4 and node 200, giving "4" and "200".
            IQuery run = query switch
            {
                "all" => new QuadriFeatureQuery(ModelFiles.RoadId) { SelectAll = true },
                "ids" => ids,
                "result" => task.LastExecution.ResultQuery,
                "subModel" => new QuadriSubModelQuery(new QuadriFeatureQuery(ModelFiles.RoadId) { SelectAll = true }, ModelFiles.PartAGuid, ModelFiles.RoadId),
                "chosenTask" => chosen,
                "storedSelection" => stored,
                "netElements" => new QuadriNetElementQuery(ModelFiles.RoadId) { SelectAll = true },
                "resultNetElements" => task.LastExecution.NetElementResultQuery,
                _ => new QuadriSubModelQuery(new QuadriNetElementQuery(ModelFiles.RoadId) { SelectAll = true }, ModelFiles.PartAGuid, ModelFiles.RoadId)
            };

            Assert.Equal(expected, Ids(m_DataManager.RunQueryInMemory(run)));
        }

        [Fact]
        public void FeatureLookups_GroupByTypeAndFollowResultsAndAssociations()
        {
            QuadriTaskDefinition task = (QuadriTaskDefinition)Model.Task(3);
            QuadriFeatureSet all = Model.Project.GetCompleteFeatureSet();
            QuadriFeatureItem stop = Model.Project.GetFeatureItemFromId(3);

            // Type 20 holds features 3 and 4, but 3 is a proxy. So the whole set has 3 non-proxy
            // features out of 4, and type 20 has a non-proxy count of 1.
            Assert.Equal(new[] { 1, 2 }, task.LastExecution.ResultQuery.GetTypeInstancesMapFromTypeQuery()[10]);
            Assert.Equal(new[] { 3, 4 }, all.GetFeatureIdsByTypeList()[20]);
            Assert.Equal(3, all.GetNumberOfNonProxyFeatures());
            Assert.Equal(1, Model.Project.FeatureTypes[20].InstanceCountNonProxy);
            // Within Part A only feature 4 belongs to type 20, which gives an instance count of 1.
            Assert.Equal(1, ((QuadriSubModel)Model.Project.GetAllSubModels()[0]).FeatureTypes[20].InstanceCount);
            Assert.Same(task, Model.TaskTree.GetTaskDefinitions(1).Single());
            Assert.Same(task, Model.TaskTree.GetTaskDefinitionsFromNetElement(100).Single());
            // Feature 1 lists feature 3 in a Child association, so asking feature 3 for its
            // Child-type parents leads back to feature 1.
            Assert.Equal(1, stop.GetAssociationParents(QuadriAffiliationType.Child).GetItem(0).FeatureId);
            // Feature 1 is located on link 100, so the features of that link start with Centre.
            Assert.Equal("Centre", ((QuadriRefLink)Model.Project.GetNetElementSetFromIds(Model, new List<int> { 100 }).GetItem(0)).GetAllFeatures().GetItem(0).Name);
        }

        [Fact]
        public void Rename_ChangesTheModel_AndRaisesTheEvents()
        {
            QuadriTaskType task = Model.Task(3);
            int changed = 0;
            task.Changed += (s, e) => changed++;

            task.Name = "Alignment 2";
            Model.Project.GetFeatureItemFromId(1).Name = "Middle";

            // The task raises its own Changed event once. The recorded task change comes before
            // the feature update because the edits were made in that order.
            Assert.Equal(1, changed);
            Assert.Equal(new[] { "tasks 3", "updated Middle" }, m_Events);
        }

        [Fact]
        public void Rename_OfReadOnlyObjects_IsRefused()
        {
            // Task 4 and feature 2 are read-only in the model file. Their setters ignore the new
            // value without throwing, and no event is recorded.
            Model.Task(4).Name = "x";
            Model.Project.GetFeatureItemFromId(2).Name = "x";

            Assert.Equal("Locked", Model.Task(4).Name);
            Assert.Equal("Edge", Model.Project.GetFeatureItemFromId(2).Name);
            Assert.Empty(m_Events);
        }

        [Fact]
        public void MoveInto_MovesTheTask_AndRaisesTheEvents()
        {
            List<string> folderEvents = new List<string>();
            ((QuadriTaskFolder)Model.Folder(2)).SubTaskTypeRemoved += (s, e) => folderEvents.Add("removed " + e.AffectedTaskType.Name);
            ((QuadriCompositeTaskDefinition)Model.Folder(6)).SubTaskTypeAdded += (s, e) => folderEvents.Add("added " + e.AffectedTaskType.Name);

            // Moving task 3 from folder 2 into composite 6 is allowed because 6 accepts the ALIGN
            // tag. The single task tree record lists the moved task, then the old parent, then the
            // new one.
            Assert.True(Model.Folder(6).MoveInto(Model.Task(3)));

            Assert.Equal(new[] { "removed Alignment", "added Alignment" }, folderEvents);
            Assert.Equal(new[] { "tasks 3 2 6" }, m_Events);
            Assert.Same(Model.Folder(6), Model.Task(3).ParentFolder);
        }

        [Theory]
        [InlineData(3, 5)] // into a read-only folder
        [InlineData(4, 1)] // a read-only task
        [InlineData(2, 6)] // a folder into a composite that allows only ALIGN tasks
        [InlineData(7, 1)] // out of a restricted composite
        [InlineData(2, 2)] // into itself
        [InlineData(1, 2)] // the root
        public void MoveInto_IsRefused(int taskId, int folderId)
        {
            QuadriTaskType task = Model.Task(taskId);
            ITaskFolder parent = task.ParentFolder;

            // CanMoveInto and MoveInto must give the same answer, and a refused move changes
            // neither the parent nor the event list.
            Assert.False(Model.Folder(folderId).CanMoveInto(task));
            Assert.False(Model.Folder(folderId).MoveInto(task));
            Assert.Same(parent, task.ParentFolder);
            Assert.Empty(m_Events);
        }

        [Fact]
        public void TaskRules_FollowRestrictionsAndVersions()
        {
            // With ALIGN registered at current version 2, task 3, which is stored at version 1,
            // reports Old. The serializer still reports the stored version, 1.
            TaskPerformerRegistry.Default.Register(new TaskTypeDefinition { Tag = "ALIGN", Name = "Alignment", CurrentVersion = 2 });
            QuadriTaskFolder design = (QuadriTaskFolder)Model.Folder(2);

            Assert.True(Model.Folder(6).IsChildAllowTo("ALIGN", ChildPermission.Copy));
            Assert.False(Model.Folder(6).IsChildAllowTo("PROFILE", ChildPermission.Copy));
            Assert.False(design.IsParentComposite);
            // Folder 2 holds tasks 3 and 4, and both are task definitions.
            Assert.Equal(2, design.CountDefinitions());
            Assert.Equal(TaskVersionState.Old, ((QuadriTaskDefinition)Model.Task(3)).GetTaskVersionState());
            Assert.Equal(1, GenericTaskSerializer.TryCreateAndInitialize((QuadriTaskDefinition)Model.Task(3)).Version);
        }

        [Fact]
        public void CreateTaskFolder_AddsANewFolder_OrIsRefusedWhereRestricted()
        {
            QuadriTaskFolder design = (QuadriTaskFolder)Model.Folder(2);
            ITaskType added = null;
            design.SubTaskTypeAdded += (s, e) => added = e.AffectedTaskType;

            // A folder that has not been saved yet has id -1 and IsNew set. Its task tree record
            // names the parent, 2, and then the new folder's id.
            QuadriTaskFolder folder = (QuadriTaskFolder)design.CreateTaskFolder("New");

            Assert.Same(folder, added);
            Assert.Equal(-1, folder.TaskTypeID);
            Assert.True(folder.IsNew);
            Assert.Equal(new[] { "tasks 2 -1" }, m_Events);
            // Folder 5 is read-only and reports itself as restricted, and composite 6 allows only
            // ALIGN children; both return null instead of creating a folder.
            Assert.True(Model.Folder(5).IsRestricted);
            Assert.Null(Model.Folder(5).CreateTaskFolder("x"));
            Assert.Null(Model.Folder(6).CreateTaskFolder("x"));
        }

        [Fact]
        public void Updates_AreReportedOnce_AndBatchesAsOneBatchEvent()
        {
            // No event is raised between BeginUpdate and EndUpdate. EndUpdate then sends one
            // update holding both features, followed by one task change. A batch update is
            // reported only as a single BatchUpdatesPerformed, with no ObjectsUpdated for the
            // rename inside it.
            Model.BeginUpdate();
            Model.Project.GetFeatureItemFromId(1).Name = "A";
            Model.Project.GetFeatureItemFromId(4).Name = "B";
            Model.Task(3).Name = "C";
            Assert.Empty(m_Events);
            Model.EndUpdate();
            Model.BeginBatchUpdate();
            Model.Project.GetFeatureItemFromId(1).Name = "D";
            Model.EndBatchUpdate();

            Assert.Equal(new[] { "updated A B", "tasks 3", "batch" }, m_Events);
        }

        [Fact]
        public void AddAndDelete_ReportTheFeature_UnlessReadOnly()
        {
            QuadriFeatureItem feature = Model.Project.GetFeatureItemFromId(4);

            // Feature 5 is added to type 20. Deleting read-only feature 2 is ignored, so only
            // feature 4 is reported as removed, leaving ids 1, 2, 3 and 5.
            Model.Project.AddFeature(new QuadriFeatureItem(Model, 5, Model.Project.FeatureTypes[20], "Give way"));
            feature.Delete();
            Model.Project.GetFeatureItemFromId(2).Delete();

            Assert.False(feature.IsAlive);
            Assert.Equal(new[] { "added Give way", "removed Yield" }, m_Events);
            Assert.Equal(new[] { 1, 2, 3, 5 }, Model.Project.GetCompleteFeatureSet().GetFeatureIdsByTypeList().SelectMany(e => e.Value));
        }

        [Fact]
        public void SubModels_AreCreatedAndFilled_WithNotifications()
        {
            Guid guid = Guid.NewGuid();

            // Creating a sub-model records "added" with its GUID, and assigning feature 1 to it
            // counts as an update of that feature.
            QuadriSubModel subModel = Model.Project.CreateSubModel(guid, Model.Project.GetTypeRegistryId(), "p", "o");
            Model.Project.GetFeatureItemFromId(1).SetSubModel(subModel);

            Assert.Equal(new[] { "added " + guid, "updated Centre" }, m_Events);
            // The query runs on the model directly, not through the DataManager, and shows that
            // the new sub-model holds only feature 1.
            Assert.Equal("1", Ids(Model.RunQuery(new QuadriSubModelQuery(new QuadriFeatureQuery(ModelFiles.RoadId) { SelectAll = true }, guid, ModelFiles.RoadId))));
        }

        [Fact]
        public void Executions_AddedAndRemoved_RaiseTheEvents()
        {
            QuadriTaskDefinition task = (QuadriTaskDefinition)Model.Task(3);
            List<string> taskEvents = new List<string>();
            task.ExecutionAdded += (s, e) => taskEvents.Add("added " + e.Execution.Name);
            task.ExecutionRemoved += (s, e) => taskEvents.Add("removed " + e.Execution.Name);
            // Adding an execution makes it the LastExecution. Both the add and the remove also
            // send a task tree change for task 3.
            QuadriTaskExecution execution = new QuadriTaskExecution("Run 2", DateTime.Now, null, null);

            task.AddExecution(execution);
            Assert.Same(execution, task.LastExecution);
            task.RemoveExecution(execution);

            Assert.Equal(new[] { "added Run 2", "removed Run 2" }, taskEvents);
            Assert.Equal(new[] { "tasks 3", "tasks 3" }, m_Events);
        }

        [Theory]
        [InlineData("Features='1 2'", true, false)]
        [InlineData("Features='1 3'", true, true)]
        [InlineData("Features='1 99'", false, false)]
        public void ValidateResultQueries_FindsMissingAndMismatchedFeatures(string features, bool valid, bool mismatch)
        {
            // Only the result's feature list changes. "1 2" matches type 10. Feature 3 exists but
            // is of type 20, so the result is valid but mismatched. Feature 99 does not exist, so
            // validation fails and no mismatch is reported.
            QuadriModel model = ModelFiles.Load(ModelFiles.Road.Replace("Features='1 2'", features)).ActiveModel;

            Assert.Equal(valid, model.TaskTree.ValidateResultQueryTypesAndInstances(false, out bool isMismatch));
            Assert.Equal(mismatch, isMismatch);
        }
    }
}
