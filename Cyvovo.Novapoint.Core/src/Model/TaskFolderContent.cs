using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>
    /// The children of a task folder or composite task and the rules for changing them. A
    /// restricted owner accepts only tasks whose tag it allows.
    /// </summary>
    internal sealed class TaskFolderContent
    {
        private readonly QuadriTaskType m_Owner;
        private readonly Action<QuadriTaskType> m_Added;
        private readonly Action<QuadriTaskType> m_Removed;
        private readonly List<QuadriTaskType> m_Items = new List<QuadriTaskType>();

        public TaskFolderContent(QuadriTaskType owner, Action<QuadriTaskType> added, Action<QuadriTaskType> removed)
        {
            m_Owner = owner;
            m_Added = added;
            m_Removed = removed;
            Items = m_Items.AsReadOnly();
        }

        public ReadOnlyCollection<QuadriTaskType> Items { get; }

        public bool Restricted { get; set; }

        public HashSet<string> AllowedTags { get; } = new HashSet<string>();

        public bool IsRestricted => m_Owner.ReadOnly || Restricted;

        public static TaskFolderContent Of(ITaskFolder folder)
        {
            return folder is QuadriTaskFolder taskFolder ? taskFolder.Content : ((QuadriCompositeTaskDefinition)folder).Content;
        }

        public bool IsChildAllowTo(string taskTypeTag)
        {
            return !Restricted || (taskTypeTag != null && AllowedTags.Contains(taskTypeTag));
        }

        /// <summary>
        /// The owner must be writable and allow the entry; the entry must be movable, of the same
        /// model, and not the owner or one of its folders.
        /// </summary>
        public bool CanMoveInto(ITaskType taskType)
        {
            QuadriTaskType item = taskType as QuadriTaskType;
            return item != null && m_Owner.IsAlive && !m_Owner.ReadOnly && item.Model == m_Owner.Model
                && item.CanBeMoved() && IsChildAllowTo((item as QuadriTaskDefinition)?.TaskTypeTag)
                && !IsOwnerOrItsFolder(item);
        }

        public bool MoveInto(ITaskType taskType)
        {
            if (!CanMoveInto(taskType))
                return false;
            QuadriTaskType item = (QuadriTaskType)taskType;
            ITaskFolder oldFolder = item.ParentFolder;
            Of(oldFolder).Remove(item);
            Add(item);
            m_Owner.Model.NotifyTaskTypesChanged(item.TaskTypeID, oldFolder.TaskTypeID, m_Owner.TaskTypeID);
            return true;
        }

        public ITaskFolder CreateTaskFolder(string name)
        {
            if (IsRestricted)
                return null;
            QuadriTaskFolder folder = new QuadriTaskFolder(m_Owner.Model, m_Owner.Model.TaskTree.NewTaskTypeId(), name) { IsNew = true };
            Add(folder);
            m_Owner.Model.NotifyTaskTypesChanged(m_Owner.TaskTypeID, folder.TaskTypeID);
            return folder;
        }

        /// <summary>The task definitions at any depth below the owner, composite tasks included.</summary>
        public int CountDefinitions()
        {
            return m_Items.Sum(t => (t is QuadriTaskDefinition ? 1 : 0) + (t is ITaskFolder folder ? Of(folder).CountDefinitions() : 0));
        }

        /// <summary>Adds the entry as the last child and raises the owner's SubTaskTypeAdded.</summary>
        public void Add(QuadriTaskType item)
        {
            m_Items.Add(item);
            item.ParentFolder = (ITaskFolder)m_Owner;
            m_Added(item);
        }

        private void Remove(QuadriTaskType item)
        {
            m_Items.Remove(item);
            item.ParentFolder = null;
            m_Removed(item);
        }

        private bool IsOwnerOrItsFolder(QuadriTaskType item)
        {
            for (ITaskFolder folder = (ITaskFolder)m_Owner; folder != null; folder = ((QuadriTaskType)folder).ParentFolder)
            {
                if (folder == item)
                    return true;
            }
            return false;
        }
    }
}
