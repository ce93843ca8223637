/*
 * Represents a task-tree folder and hands every child operation to its TaskFolderContent, which
 * holds the children and enforces the move and creation rules. The constructor gives that content
 * two callbacks, so adding or removing a child raises this folder's SubTaskTypeAdded or
 * SubTaskTypeRemoved for that child.
 */
using System;
using System.Collections.Generic;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>A folder of the task tree ("summary task"): it groups tasks and other folders.</summary>
    public class QuadriTaskFolder : QuadriTaskType, ITaskFolder
    {
        internal QuadriTaskFolder(QuadriModel model, int taskTypeId, string name)
            : base(model, taskTypeId, name)
        {
            Content = new TaskFolderContent(this,
                t => SubTaskTypeAdded?.Invoke(this, new QuadriTaskTypeEventArgs(t)),
                t => SubTaskTypeRemoved?.Invoke(this, new QuadriTaskTypeEventArgs(t)));
        }

        internal TaskFolderContent Content { get; }

        public event EventHandler<QuadriTaskTypeEventArgs> SubTaskTypeAdded;
        public event EventHandler<QuadriTaskTypeEventArgs> SubTaskTypeRemoved;

        public IEnumerable<ITaskType> SubTaskTypes => Content.Items;

        /// <summary>
        /// True when the folder is read-only, not only when its content is marked restricted.
        /// </summary>
        public bool IsRestricted => Content.IsRestricted;

        /// <summary>True inside a composite task; the root of the tree, itself a composite, does not count.</summary>
        public bool IsParentComposite => ParentFolder is QuadriCompositeTaskDefinition composite && composite.ParentFolder != null;

        public bool IsChildAllowTo(string taskTypeTag, ChildPermission permission)
        {
            // Only the tag decides: unrestricted content accepts any tag, and restricted content
            // accepts only its allowed tags.
            return Content.IsChildAllowTo(taskTypeTag);
        }

        public bool CanMoveInto(ITaskType taskType)
        {
            return Content.CanMoveInto(taskType);
        }

        public bool MoveInto(ITaskType taskType)
        {
            // On success, takes the entry out of its old folder, appends it last here, and reports
            // the entry's, old folder's and this folder's ids to the model.
            return Content.MoveInto(taskType);
        }

        public ITaskFolder CreateTaskFolder(string name)
        {
            // The new folder's id lies below every id in the tree and below zero: with ids 5 and
            // -2 it gets -3.
            return Content.CreateTaskFolder(name);
        }

        public int CountDefinitions()
        {
            // Counts tasks at any depth, including those inside composite tasks below.
            return Content.CountDefinitions();
        }
    }
}
