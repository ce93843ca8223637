using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyvovo.Novapoint.Core
{
    public enum TaskVersionState
    {
        Current,
        Old
    }

    /// <summary>A task: a task-type tag, named selections and the executions run so far.</summary>
    public class QuadriTaskDefinition : QuadriTaskType
    {
        internal QuadriTaskDefinition(QuadriModel model, int taskTypeId, string name, string taskTypeTag)
            : base(model, taskTypeId, name)
        {
            TaskTypeTag = taskTypeTag;
        }

        public string TaskTypeTag { get; }

        /// <summary>The version of its task type the task was saved with.</summary>
        internal int Version { get; set; }

        public QuadriTaskProperties Properties { get; } = new QuadriTaskProperties();

        internal List<QuadriTaskExecution> ExecutionList { get; } = new List<QuadriTaskExecution>();

        /// <summary>Oldest first.</summary>
        public IReadOnlyList<QuadriTaskExecution> Executions => ExecutionList;

        public QuadriTaskExecution LastExecution => ExecutionList.LastOrDefault();

        public event EventHandler<QuadriTaskExecutionEventArgs> ExecutionAdded;
        public event EventHandler<QuadriTaskExecutionEventArgs> ExecutionRemoved;

        /// <summary>Old when the task type registered for the tag has a newer version than the task.</summary>
        public TaskVersionState GetTaskVersionState()
        {
            TaskTypeDefinition definition = TaskPerformerRegistry.Default.FindTaskTypeDefinition(TaskTypeTag);
            return definition != null && Version < definition.CurrentVersion ? TaskVersionState.Old : TaskVersionState.Current;
        }

        /// <summary>Adds a newest execution; raises ExecutionAdded and TaskModelChanged.</summary>
        internal void AddExecution(QuadriTaskExecution execution)
        {
            ExecutionList.Add(execution);
            ExecutionAdded?.Invoke(this, new QuadriTaskExecutionEventArgs(execution));
            Model.NotifyTaskTypesChanged(TaskTypeID);
        }

        internal void RemoveExecution(QuadriTaskExecution execution)
        {
            if (!ExecutionList.Remove(execution))
                return;
            ExecutionRemoved?.Invoke(this, new QuadriTaskExecutionEventArgs(execution));
            Model.NotifyTaskTypesChanged(TaskTypeID);
        }
    }

    /// <summary>A task made of sub-tasks; the root of a task tree is one, without a parent.</summary>
    public class QuadriCompositeTaskDefinition : QuadriTaskDefinition, ITaskFolder
    {
        internal QuadriCompositeTaskDefinition(QuadriModel model, int taskTypeId, string name, string taskTypeTag)
            : base(model, taskTypeId, name, taskTypeTag)
        {
            Content = new TaskFolderContent(this,
                t => SubTaskTypeAdded?.Invoke(this, new QuadriTaskTypeEventArgs(t)),
                t => SubTaskTypeRemoved?.Invoke(this, new QuadriTaskTypeEventArgs(t)));
        }

        internal TaskFolderContent Content { get; }

        public event EventHandler<QuadriTaskTypeEventArgs> SubTaskTypeAdded;
        public event EventHandler<QuadriTaskTypeEventArgs> SubTaskTypeRemoved;

        public IEnumerable<ITaskType> SubTaskTypes => Content.Items;

        public int SubTaskTypeCount => Content.Items.Count;

        public bool IsRestricted => Content.IsRestricted;

        public bool IsChildAllowTo(string taskTypeTag, ChildPermission permission)
        {
            return Content.IsChildAllowTo(taskTypeTag);
        }

        public bool CanMoveInto(ITaskType taskType)
        {
            return Content.CanMoveInto(taskType);
        }

        public bool MoveInto(ITaskType taskType)
        {
            return Content.MoveInto(taskType);
        }

        public ITaskFolder CreateTaskFolder(string name)
        {
            return Content.CreateTaskFolder(name);
        }
    }

    /// <summary>Named selections kept with a task or an execution.</summary>
    public class QuadriTaskProperties
    {
        internal Dictionary<string, QuadriSelection> Selections { get; } = new Dictionary<string, QuadriSelection>();

        /// <summary>The selection of this name, or null.</summary>
        public QuadriSelection GetSelection(string name)
        {
            Selections.TryGetValue(name, out QuadriSelection selection);
            return selection;
        }
    }

    /// <summary>One run of a task: when, and the features and net elements it resulted in.</summary>
    public class QuadriTaskExecution
    {
        internal QuadriTaskExecution(string name, DateTime time, QuadriFeatureQuery resultQuery, QuadriNetElementQuery netElementResultQuery)
        {
            Name = name;
            Time = time;
            ResultQuery = resultQuery;
            NetElementResultQuery = netElementResultQuery;
        }

        public string Name { get; }

        public DateTime Time { get; }

        /// <summary>Selects the result features; null when the run gave none.</summary>
        public QuadriFeatureQuery ResultQuery { get; }

        /// <summary>Selects the result net elements; null when the run gave none.</summary>
        public QuadriNetElementQuery NetElementResultQuery { get; }

        public bool HasNetElementResult => NetElementResultQuery != null;

        public QuadriTaskProperties Properties { get; } = new QuadriTaskProperties();

        /// <summary>An execution does not change here once made; nothing raises it.</summary>
        public event EventHandler Changed;
    }
}
