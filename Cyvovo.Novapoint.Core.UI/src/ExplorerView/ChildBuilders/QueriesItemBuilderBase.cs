/*
 * Base for builders whose parents are queries: it keeps a map from each model to its registered
 * queries and a registration count. The data manager's ObjectsAdded, ObjectsRemoved and
 * BatchUpdatesPerformed events are subscribed when the first parent registers and dropped when the
 * last one unregisters. Subclasses implement the three handlers and use the Find methods to pick
 * which query gets the node changes.
 */
namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
    using System.Collections.Generic;
    using Cyvovo.Core.Application;
    using Cyvovo.Core.Model;
    using Cyvovo.Core.UI.VisualNodes;
    using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;

    public abstract class QueriesItemBuilderBase : NodeChildBuilderBase
    {
        /// <summary>
        /// Filled from query.ModelId; a list is dropped once it empties, and queries whose model
        /// cannot be found are never recorded.
        /// </summary>
        private readonly Dictionary<IModel, List<IQuery>> m_ModelQueriesMap = new Dictionary<IModel, List<IQuery>>();
        /// <summary>
        /// Counts every registered parent, query or not; handlers are attached on the change from 0
        /// to 1 and detached on the change from 1 to 0.
        /// </summary>
        private int m_RegisterCount;
        
        /// <summary>
        /// Reads the instance count from the first node already built for the parent; no node gives
        /// false.
        /// </summary>
        public override bool HasChildren(object parent, NodeFactory factory)
        {
            List<NodeBase> nodes = factory.FindNodes(parent);
            if (nodes == null)
            {
                return false;
            }
            else
            {
                var queryNode = nodes[0] as QueryNode;
                return (queryNode.InstanceCount > 0);
            }
        }

        protected abstract void DataManager_BatchUpdatesPerformed(object sender, Cyvovo.Core.Model.ModelListEventArgs e);

        protected override void RegisterParentEventHandlers(object parent)
        {
            base.RegisterParentEventHandlers(parent);

            if (m_RegisterCount == 0)
            {
                IDataManager dataManager = ApplicationBase.DataManager;
                dataManager.ObjectsAdded += this.DataManager_ObjectsAdded;
                dataManager.ObjectsRemoved += this.DataManager_ObjectsRemoved;
                dataManager.BatchUpdatesPerformed += this.DataManager_BatchUpdatesPerformed; 
            }
            m_RegisterCount++;

            IQuery query = parent as IQuery;
            if (query != null)
            {
                RegisterQuery(query);
            }
        }
        protected abstract void DataManager_ObjectsRemoved(object sender, ObjectModelEventArgs e);
        protected abstract void DataManager_ObjectsAdded(object sender, ObjectModelEventArgs e);

        protected override void UnregisterParentEventHandlers(object parent)
        {
            base.UnregisterParentEventHandlers(parent);

            IQuery query = parent as IQuery;
            if (query != null)
            {
                this.UnRegisterQuery(query);
            }

            // For example, two registrations followed by one unregistration leave the count at 1
            // with the handlers still attached.
            m_RegisterCount--;
            if (m_RegisterCount == 0)
            {
                IDataManager dataManager = ApplicationBase.DataManager;

                dataManager.ObjectsAdded -= this.DataManager_ObjectsAdded;
                dataManager.ObjectsRemoved -= this.DataManager_ObjectsRemoved;
                dataManager.BatchUpdatesPerformed -= this.DataManager_BatchUpdatesPerformed;
            }
        }

        /// <summary>
        /// The model is found again through ModelId; if it can no longer be found, the query stays
        /// in the map.
        /// </summary>
        private void UnRegisterQuery(IQuery query)
        {
            var model = ApplicationBase.DataManager.FindModel(query.ModelId);
            List<IQuery> queries;
            if (model != null)
            {
                if (m_ModelQueriesMap.TryGetValue(model, out queries))
                {
                    if (queries.Remove(query) && queries.Count == 0)
                    {
                        m_ModelQueriesMap.Remove(model);
                    }
                }
            }
        }

        /// <summary>
        /// A query registered twice appears twice in its model's list; a new list starts with
        /// capacity for one query.
        /// </summary>
        private void RegisterQuery(IQuery query)
        {
            var model = ApplicationBase.DataManager.FindModel(query.ModelId);
            if (model != null)
            {
                if (m_ModelQueriesMap.ContainsKey(model))
                {
                    m_ModelQueriesMap[model].Add(query);

                }
                else
                {
                    List<IQuery> queries = new List<IQuery>(1);
                    queries.Add(query);
                    m_ModelQueriesMap[model] = queries;

                }

            }
        }

        /// <summary>
        /// Returns the first query, in registration order, that the item lies inside; it returns
        /// null when the item's model is unmapped or no query matches.
        /// </summary>
        protected IQuery FindQueryForItem(IObjectItem objItem)
        {
            IQuery Return = null;
            List<IQuery> queries;
            if (m_ModelQueriesMap.TryGetValue(objItem.Model, out queries))
            {
                foreach (var q in queries)
                {
                    if (objItem.IsInsideQuery(q))
                    {
                        Return = q;
                        break;
                    }
                  
                }
            }

            return Return;
        }


        /// <summary>
        /// Returns the first query registered for the model, whatever its content, or null.
        /// </summary>
        protected IQuery FindQueryForModel(IModel model)
        {
            List<IQuery> queries;
            if (m_ModelQueriesMap.TryGetValue(model ,out queries))
            {
                if (queries.Count > 0)
                {
                    return queries[0];

                }
            }
            return null;
        }

        /// <summary>
        /// Returns the stored list itself when the model is mapped, otherwise a new empty list, so
        /// callers never get null.
        /// </summary>
        protected List<IQuery> FindQueriesForModel(IModel model)
        {
            List<IQuery> queries;
            if (!m_ModelQueriesMap.TryGetValue(model, out queries))
            {
                queries = new List<IQuery>(0);
            }

            return queries;
        }
    }
}
