using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>Finds the entries of a task tree.</summary>
    public interface ITaskIndex
    {
        /// <summary>Every entry, the root first.</summary>
        IEnumerable<QuadriTaskType> All { get; }

        QuadriTaskType FindTaskType(int taskTypeId);

        /// <summary>The task with this id; null when there is none or the id is a folder's.</summary>
        QuadriTaskDefinition FindTaskDefinition(int taskTypeId);
    }

    /// <summary>A model's tasks: a composite task as root, with folders, tasks and composite tasks below.</summary>
    public class QuadriTaskTree : ITaskIndex
    {
        private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly QuadriModel m_Model;

        internal QuadriTaskTree(QuadriModel model)
        {
            m_Model = model;
        }

        /// <summary>Null for a model without tasks.</summary>
        internal QuadriCompositeTaskDefinition Root { get; set; }

        public ITaskIndex TaskIndex => this;

        /// <summary>The handle the server API takes for the model's tasks: the tree itself.</summary>
        public object TaskManagerPtr => this;

        IEnumerable<QuadriTaskType> ITaskIndex.All => Root == null ? Enumerable.Empty<QuadriTaskType>() : WithDescendants(Root);

        QuadriTaskType ITaskIndex.FindTaskType(int taskTypeId)
        {
            return TaskIndex.All.FirstOrDefault(t => t.TaskTypeID == taskTypeId);
        }

        QuadriTaskDefinition ITaskIndex.FindTaskDefinition(int taskTypeId)
        {
            return TaskIndex.FindTaskType(taskTypeId) as QuadriTaskDefinition;
        }

        /// <summary>The tasks whose last execution resulted in the feature.</summary>
        public List<QuadriTaskDefinition> GetTaskDefinitions(int featureId)
        {
            QuadriFeatureItem feature = m_Model.Project.GetFeatureItemFromId(featureId);
            if (feature == null)
                return new List<QuadriTaskDefinition>();
            return Definitions.Where(d => d.LastExecution?.ResultQuery?.Matches(feature) == true).ToList();
        }

        /// <summary>The tasks whose last execution resulted in the net element.</summary>
        public List<QuadriTaskDefinition> GetTaskDefinitionsFromNetElement(int netElementId)
        {
            return Definitions.Where(d => d.LastExecution?.NetElementResultQuery?.NetElementIds.Contains(netElementId) == true).ToList();
        }

        /// <summary>
        /// Checks that the features the executions' result queries list exist (else not valid) and
        /// are of the listed type (else a mismatch), logging each fault. The queries read from the
        /// file are never dirty, so with dirtyOnly nothing is checked.
        /// </summary>
        public bool ValidateResultQueryTypesAndInstances(bool dirtyOnly, out bool isMismatch)
        {
            bool valid = true;
            isMismatch = false;
            if (dirtyOnly)
                return true;
            foreach (QuadriTaskDefinition definition in Definitions)
            {
                foreach (QuadriTaskExecution execution in definition.Executions.Where(e => e.ResultQuery != null))
                {
                    foreach (KeyValuePair<int, List<int>> entry in execution.ResultQuery.GetTypeInstancesMapFromTypeQuery())
                    {
                        if (!m_Model.Project.FeatureTypes.ContainsKey(entry.Key))
                        {
                            m_Log.Error($"Task {definition.TaskTypeID} '{execution.Name}': feature type {entry.Key} does not exist.");
                            valid = false;
                        }
                        foreach (int featureId in entry.Value)
                        {
                            QuadriFeatureItem feature = m_Model.Project.GetFeatureItemFromId(featureId);
                            if (feature == null)
                            {
                                m_Log.Error($"Task {definition.TaskTypeID} '{execution.Name}': feature {featureId} does not exist.");
                                valid = false;
                            }
                            else if (feature.FeatureTypeId != entry.Key)
                            {
                                m_Log.Error($"Task {definition.TaskTypeID} '{execution.Name}': feature {featureId} is of type {feature.FeatureTypeId}, not {entry.Key}.");
                                isMismatch = true;
                            }
                        }
                    }
                }
            }
            return valid;
        }

        /// <summary>An id below every id in use and below zero, for an entry made here.</summary>
        internal int NewTaskTypeId()
        {
            return System.Math.Min(0, TaskIndex.All.Select(t => t.TaskTypeID).DefaultIfEmpty(0).Min()) - 1;
        }

        private IEnumerable<QuadriTaskDefinition> Definitions => TaskIndex.All.OfType<QuadriTaskDefinition>();

        private static IEnumerable<QuadriTaskType> WithDescendants(QuadriTaskType taskType)
        {
            yield return taskType;
            if (taskType is ITaskFolder folder)
            {
                foreach (QuadriTaskType child in TaskFolderContent.Of(folder).Items.SelectMany(WithDescendants))
                    yield return child;
            }
        }
    }
}
