using System;
using System.Reflection;
using Cyvovo.Core.Model;
using Cyvovo.Core.Selection;
using log4net;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>
    /// An entry of a model's task tree. A change raises Changed and the model's TaskModelChanged
    /// with the entry's id.
    /// </summary>
    public abstract class QuadriTaskType : QuadriBase, ITaskType, IObjectItem, ISelectableObject
    {
        private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string m_Name;

        protected QuadriTaskType(QuadriModel model, int taskTypeId, string name)
            : base(model)
        {
            TaskTypeID = taskTypeId;
            m_Name = name;
        }

        /// <summary>Ids below zero are entries made here and not yet shared.</summary>
        public int TaskTypeID { get; }

        /// <summary>A read-only entry keeps its name.</summary>
        public string Name
        {
            get { return m_Name; }
            set
            {
                if (ReadOnly)
                {
                    m_Log.Warn("Task type " + TaskTypeID + " is read-only and keeps its name.");
                    return;
                }
                if (m_Name == value)
                    return;
                m_Name = value;
                Changed?.Invoke(this, EventArgs.Empty);
                Model.NotifyTaskTypesChanged(TaskTypeID);
            }
        }

        /// <summary>False once the model has been reloaded.</summary>
        public bool IsAlive { get; internal set; } = true;

        /// <summary>Null for the root of the task tree.</summary>
        public ITaskFolder ParentFolder { get; internal set; }

        public bool IsNew { get; internal set; }

        public bool IsUpdated { get; internal set; }

        public bool ReadOnly { get; internal set; }

        /// <summary>The user who has reserved the entry; empty when nobody has.</summary>
        public string LockedByUser { get; internal set; } = string.Empty;

        public string ReservationStatus => string.IsNullOrEmpty(LockedByUser) ? string.Empty : "Reserved by " + LockedByUser;

        public event EventHandler Changed;

        /// <summary>A writable entry may leave its folder unless that folder is restricted; the root never moves.</summary>
        public bool CanBeMoved()
        {
            return IsAlive && !ReadOnly && ParentFolder != null && !ParentFolder.IsRestricted;
        }

        /// <summary>Nothing to do: a model's tasks are loaded with it.</summary>
        public void EnsureContent()
        {
        }

        public override string ToString()
        {
            return m_Name;
        }
    }
}
