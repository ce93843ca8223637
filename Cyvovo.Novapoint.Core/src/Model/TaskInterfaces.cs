using System;
using System.Collections.Generic;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>An entry of a model's task tree: a task folder, a task or a composite task.</summary>
    public interface ITaskType
    {
        int TaskTypeID { get; }

        string Name { get; }

        QuadriModel Model { get; }
    }

    /// <summary>A task tree entry that holds other entries.</summary>
    public interface ITaskFolder : ITaskType
    {
        IEnumerable<ITaskType> SubTaskTypes { get; }

        /// <summary>True when no new entry may be made here: the folder is read-only or restricted.</summary>
        bool IsRestricted { get; }

        /// <summary>Whether a task with this task-type tag may be a child here.</summary>
        bool IsChildAllowTo(string taskTypeTag, ChildPermission permission);

        bool CanMoveInto(ITaskType taskType);

        /// <summary>Moves the entry here; false, and nothing changed, when CanMoveInto is false.</summary>
        bool MoveInto(ITaskType taskType);

        /// <summary>Makes a new task folder here; null when IsRestricted.</summary>
        ITaskFolder CreateTaskFolder(string name);
    }

    public enum ChildPermission
    {
        Copy
    }

    public class QuadriTaskTypeEventArgs : EventArgs
    {
        internal QuadriTaskTypeEventArgs(ITaskType affectedTaskType)
        {
            AffectedTaskType = affectedTaskType;
        }

        public ITaskType AffectedTaskType { get; }
    }

    public class QuadriTaskExecutionEventArgs : EventArgs
    {
        internal QuadriTaskExecutionEventArgs(QuadriTaskExecution execution)
        {
            Execution = execution;
        }

        public QuadriTaskExecution Execution { get; }
    }
}
