using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyvovo.Core.Model;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>
    /// A model read from a model file (see README): its project and its task tree. Object changes
    /// are reported through ObjectsAdded, ObjectsRemoved and ObjectsUpdated, task changes through
    /// TaskModelChanged. Between BeginUpdate and EndUpdate these are held and raised once each at the
    /// end; between BeginBatchUpdate and EndBatchUpdate object changes are not reported one by one,
    /// and the end raises BatchUpdatePerformed instead.
    /// </summary>
    public class QuadriModel : IModel
    {
        /// <summary>The ids of the task tree entries a change touched.</summary>
        public class TaskModelChangedEventArgs : EventArgs
        {
            internal TaskModelChangedEventArgs(IEnumerable<int> idsOfModifiedTaskTypes)
            {
                IdsOfModifiedTaskTypes = idsOfModifiedTaskTypes;
            }

            public IEnumerable<int> IdsOfModifiedTaskTypes { get; }
        }

        private readonly List<IObjectBase> m_PendingAdded = new List<IObjectBase>();
        private readonly List<IObjectBase> m_PendingRemoved = new List<IObjectBase>();
        private readonly List<IObjectBase> m_PendingUpdated = new List<IObjectBase>();
        private readonly List<int> m_PendingTaskTypeIds = new List<int>();
        private int m_UpdateDepth;
        private int m_BatchDepth;
        private bool m_Modified;

        private QuadriModel(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>Reads a model file; throws (IOException, XmlException, FormatException ...) when it cannot.</summary>
        internal static QuadriModel Load(string fileName)
        {
            QuadriModel model = new QuadriModel(Path.GetFullPath(fileName));
            QuadriModelReader.Read(model);
            return model;
        }

        public string FileName { get; }

        public Guid ModelId { get; internal set; }

        public string Name { get; internal set; }

        public QuadriModelCategory Category { get; internal set; }

        /// <summary>True for a model recovered after the program stopped unexpectedly.</summary>
        public bool IsRecovered { get; internal set; }

        /// <summary>Null unless the model comes from a server.</summary>
        public QuadriServerSource ServerSource { get; internal set; }

        public QuadriProject Project { get; internal set; }

        public QuadriTaskTree TaskTree { get; internal set; }

        /// <summary>The root composite task; null for a model without tasks.</summary>
        public ITaskFolder TaskRoot => TaskTree.Root;

        public event EventHandler TaskModelChanged;
        public event EventHandler TaskModelReloaded;
        public event EventHandler ModifiedChanged;
        public event EventHandler<ObjectModelEventArgs> ObjectsAdded;
        public event EventHandler<ObjectModelEventArgs> ObjectsRemoved;
        public event EventHandler<ObjectModelEventArgs> ObjectsUpdated;
        public event EventHandler<ObjectModelBatchEventArgs> BatchUpdatePerformed;

        public string GetTypeRegistryId()
        {
            return Project.GetTypeRegistryId();
        }

        public bool IsFromServer()
        {
            return Category == QuadriModelCategory.Server;
        }

        /// <summary>
        /// Runs a QuadriFeatureQuery, QuadriSelection (a QuadriFeatureSet), QuadriNetElementQuery (a
        /// QuadriNetElementSet) or a QuadriSubModelQuery wrapping either; null for any other query or
        /// an unknown sub-model.
        /// </summary>
        public IObjectSet RunQueryInMemory(IQuery query)
        {
            switch (query)
            {
                case QuadriFeatureQuery featureQuery:
                    return Project.GetFeatures(featureQuery, true);
                case QuadriSelection selection:
                    return Project.GetFeatures(selection);
                case QuadriNetElementQuery netElementQuery:
                    return Project.GetNetElements(netElementQuery);
                case QuadriSubModelQuery subModelQuery:
                    QuadriSubModel subModel = Project.SubModelList.FirstOrDefault(s => s.GUID == subModelQuery.SubModelGuid);
                    if (subModelQuery.WrappedQuery is QuadriFeatureQuery wrappedFeatureQuery)
                        return subModel?.GetFeatures(wrappedFeatureQuery);
                    if (subModelQuery.WrappedQuery is QuadriNetElementQuery wrappedNetElementQuery)
                        return subModel?.GetNetElements(wrappedNetElementQuery, true);
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>The same as RunQueryInMemory: the whole model is in memory.</summary>
        public IObjectSet RunQuery(IQuery query)
        {
            return RunQueryInMemory(query);
        }

        public void BeginUpdate()
        {
            m_UpdateDepth++;
        }

        public void EndUpdate()
        {
            m_UpdateDepth--;
            FlushIfDone();
        }

        public void BeginBatchUpdate()
        {
            m_BatchDepth++;
        }

        /// <summary>The outermost end raises BatchUpdatePerformed, even when nothing changed.</summary>
        public void EndBatchUpdate()
        {
            m_BatchDepth--;
            if (m_BatchDepth == 0)
                BatchUpdatePerformed?.Invoke(this, new ObjectModelBatchEventArgs());
            FlushIfDone();
        }

        /// <summary>
        /// Reads the model file again. Every old feature, net element, feature type and task entry is
        /// then dead (IsAlive false); TaskModelReloaded and BatchUpdatePerformed are raised. When the
        /// file cannot be read the exception goes to the caller and the model is unchanged.
        /// </summary>
        public void ReloadModel()
        {
            QuadriProject oldProject = Project;
            List<QuadriTaskType> oldTaskTypes = TaskTree.TaskIndex.All.ToList();
            QuadriModelReader.Read(this);

            foreach (QuadriFeatureItem feature in oldProject.FeatureList)
                feature.IsAlive = false;
            foreach (QuadriNetElementItem netElement in oldProject.NetElementList)
                netElement.IsAlive = false;
            foreach (QuadriFeatureTypeItem featureType in oldProject.FeatureTypes.Values.Concat(oldProject.SubModelList.SelectMany(s => s.FeatureTypes.Values)))
                featureType.IsAlive = false;
            foreach (QuadriTaskType taskType in oldTaskTypes)
                taskType.IsAlive = false;
            m_PendingAdded.Clear();
            m_PendingRemoved.Clear();
            m_PendingUpdated.Clear();
            m_PendingTaskTypeIds.Clear();
            SetModified(false);
            TaskModelReloaded?.Invoke(this, EventArgs.Empty);
            BatchUpdatePerformed?.Invoke(this, new ObjectModelBatchEventArgs());
        }

        /// <summary>
        /// Drops the changes made since the model was read and reads it again. When another program
        /// holds the file, lockedFileMessage is called with the file name and nothing changes.
        /// </summary>
        public void RollbackAndReload(Action<string> lockedFileMessage)
        {
            try
            {
                using (new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                }
            }
            catch (IOException)
            {
                lockedFileMessage(FileName);
                return;
            }
            ReloadModel();
        }

        internal void NotifyAdded(IObjectBase item)
        {
            Notify(m_PendingAdded, item);
        }

        internal void NotifyRemoved(IObjectBase item)
        {
            Notify(m_PendingRemoved, item);
        }

        internal void NotifyUpdated(IObjectBase item)
        {
            Notify(m_PendingUpdated, item);
        }

        internal void NotifyTaskTypesChanged(params int[] taskTypeIds)
        {
            SetModified(true);
            m_PendingTaskTypeIds.AddRange(taskTypeIds.Except(m_PendingTaskTypeIds));
            FlushIfDone();
        }

        private void Notify(List<IObjectBase> pending, IObjectBase item)
        {
            SetModified(true);
            if (m_BatchDepth > 0)
                return;
            if (!pending.Contains(item))
                pending.Add(item);
            FlushIfDone();
        }

        private void FlushIfDone()
        {
            if (m_UpdateDepth > 0 || m_BatchDepth > 0)
                return;
            Raise(ObjectsAdded, m_PendingAdded);
            Raise(ObjectsRemoved, m_PendingRemoved);
            Raise(ObjectsUpdated, m_PendingUpdated);
            if (m_PendingTaskTypeIds.Count > 0)
            {
                int[] ids = m_PendingTaskTypeIds.ToArray();
                m_PendingTaskTypeIds.Clear();
                TaskModelChanged?.Invoke(this, new TaskModelChangedEventArgs(ids));
            }
        }

        private void Raise(EventHandler<ObjectModelEventArgs> handler, List<IObjectBase> pending)
        {
            if (pending.Count == 0)
                return;
            IObjectBase[] items = pending.ToArray();
            pending.Clear();
            handler?.Invoke(this, new ObjectModelEventArgs(items));
        }

        private void SetModified(bool modified)
        {
            if (m_Modified == modified)
                return;
            m_Modified = modified;
            ModifiedChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
