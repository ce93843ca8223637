// Stand-in for the model server's client API (QuadriBIMClientAPI). The server is not rebuilt:
// what it would compute from the model, the items that must be shared together with some tasks,
// is worked out here from the task tree in memory.
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Core.Model;
using Cyvovo.Novapoint.Core;

namespace QuadriBIMClientAPI.Model
{
    /// <summary>What must be shared together: features, net elements and task types, by id.</summary>
    public class ItemsToShare
    {
        public List<int> FeatureIDs { get; } = new List<int>();

        public List<int> NetElementIDs { get; } = new List<int>();

        public List<int> TaskTypeIDs { get; } = new List<int>();
    }

    public class ServerManagerInterface
    {
        /// <summary>
        /// The given task types with everything under them, and the features and net elements
        /// their last executions made. The task manager is the model's task tree.
        /// </summary>
        public ItemsToShare getShareDependencies(string path, object taskManager, List<int> rootTaskTypeIds, object featureIds, object netElementIds)
        {
            var tree = (QuadriTaskTree)taskManager;
            var items = new ItemsToShare();
            foreach (int id in rootTaskTypeIds)
            {
                AddTaskType(tree.TaskIndex.FindTaskType(id), items);
            }
            return items;
        }

        private static void AddTaskType(ITaskType taskType, ItemsToShare items)
        {
            if (taskType == null || items.TaskTypeIDs.Contains(taskType.TaskTypeID))
                return;
            items.TaskTypeIDs.Add(taskType.TaskTypeID);

            QuadriTaskExecution execution = (taskType as QuadriTaskDefinition)?.LastExecution;
            if (execution?.ResultQuery != null)
            {
                items.FeatureIDs.AddRange(execution.ResultQuery.GetTypeInstancesMapFromTypeQuery().Values.SelectMany(ids => ids).Except(items.FeatureIDs).ToList());
            }
            if (execution?.HasNetElementResult == true)
            {
                IObjectSet netElements = taskType.Model.RunQueryInMemory(execution.NetElementResultQuery);
                for (int i = 0; i < netElements.Count; i++)
                {
                    int netElementId = ((QuadriNetElementItem)netElements.GetItem(i)).NetElementId;
                    if (!items.NetElementIDs.Contains(netElementId)) items.NetElementIDs.Add(netElementId);
                }
            }

            if (taskType is ITaskFolder folder)
            {
                foreach (ITaskType child in folder.SubTaskTypes)
                {
                    AddTaskType(child, items);
                }
            }
        }
    }

    public static class ServerManagerFactory
    {
        private static readonly ServerManagerInterface s_Instance = new ServerManagerInterface();

        public static ServerManagerInterface Instance()
        {
            return s_Instance;
        }
    }
}

namespace QuadriBIMClientAPIModel
{
    /// <summary>A namespace of the client API that the explorer imports and uses nothing from.</summary>
    internal static class NamespaceMarker
    {
    }
}
