/*
 * Shows a query as an explorer node whose label and icon depend on the kind of query; a sub-model
 * query is first unwrapped to the query it wraps. The instance count comes from running the query
 * in memory, counting the result and disposing it. That count is cached until the query's model
 * reports added, removed or batch-updated objects. To receive those reports, the model is looked
 * up from the query's ModelId and its three events are wired to handlers that clear the cache and
 * notify the tree. Unregistration looks up the model the same way, so the same handlers are
 * removed again.
 */
using System;
using System.Windows.Forms;
using Divelements.SandGrid;
using log4net;
using Cyvovo.Core;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.VisualNodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes
{
    public class QueryNode : ExplorerNodeBase
    {
        /// <summary>
        /// -1 marks the cached count as unknown, so the next read runs the query again.
        /// </summary>
        private const int UnknownInstanceCount = -1;

        private static readonly ILog m_Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private int m_CurrentInstanceCount = UnknownInstanceCount;

        public QueryNode(IQuery query, ModelExplorerControl parent)
            : base(query, parent)
        {
        }

        public override string Text
        {
            get
            {
                // The default label, used for queries that are neither feature queries nor network
                // queries.
                string returnString = Resources.Node_ObjectSet;

                IQuery referenceQuery = Query;
                // A sub-model query is judged by the query it wraps, so a wrapped feature query
                // still gets the features label.
                if (Query is Core.QuadriSubModelQuery)  
                    referenceQuery = (Query as Core.QuadriSubModelQuery).WrappedQuery;
                
                // Check if feature query
                if (referenceQuery is QuadriFeatureQuery)
                {
                    returnString = Resources.Node_Features;
                }

                // Check if network query
                if (referenceQuery is QuadriNetElementQuery)
                {
                    returnString = Resources.Node_Networks;
                }

                return returnString;
            }
            set { }
        }

        public override string ExtraText
        {
            get
            {
                if (ShowCountersForNodes)
                {
                    return String.Format("({0})", InstanceCount);
                }

                return "";
            }
        }

        public override string ToolTip
        {
            get { return Resources.QueryNodeToolTip; }
        }

        public override RenderHint RenderHint
        {
            get { return RenderHint.None; }
        }

        public override int SortKey
        {
            get
            {
                // Feature queries sort ahead of all other queries (key 2 against 3). Unlike Text,
                // this tests Query directly, so a sub-model query that wraps a feature query gets
                // 3.
                if (Query is QuadriFeatureQuery)
                {
                    return 2;
                }

                return 3;
            }
        }

        public override ChildSortType ChildrenSortType
        {
            get { return ChildSortType.BySortKeyThenByName; }
        }

        public override void RegisterImages()
        {
            RegisterImageKey("ObjectSet_Default", global::Cyvovo.Novapoint.Core.UI.ExplorerView.Resources.ObjectSet_Default);
            RegisterImageKey("Features", ConfigurationResources.feature_node_16);
            RegisterImageKey("Networks", ConfigurationResources.Networks_16);
        }

        public override string ImageKey
        {
            get
            {
                // For now only these icons
                string returnKey = "ObjectSet_Default";

                IQuery referenceQuery = Query;
                if (Query is Core.QuadriSubModelQuery)
                    referenceQuery = (Query as Core.QuadriSubModelQuery).WrappedQuery;

                // Check if feature query
                if (referenceQuery is QuadriFeatureQuery)
                {
                    returnKey = "Features";
                }

                // Check if network query
                if (referenceQuery is QuadriNetElementQuery)
                {
                    returnKey = "Networks";
                }

                return returnKey;
            }
        }

        public int InstanceCount
        {
            get
            {
                if (m_CurrentInstanceCount == UnknownInstanceCount)
                {
                    int instanceCount = 0;

                    // Each cache miss runs the whole query in memory, and the resulting set is
                    // used only for its count.
                    IObjectSet objSet = ApplicationBase.DataManager.RunQueryInMemory(Query);

                    // A null result leaves the count at zero. That zero is still cached, so the
                    // query is not rerun until the cache is invalidated.
                    if (objSet != null)
                    {
                        // Outside developer mode, proxy features are left out of a feature set's
                        // count; every other kind of set uses Count.
                        if(!Cyvovo.Novapoint.Novapoint.ShowDeveloperInfo && objSet is QuadriFeatureSet)
                        {
                            instanceCount = ((QuadriFeatureSet)objSet).GetNumberOfNonProxyFeatures();
                        }
                        else
                        {
                            instanceCount = objSet.Count;
                        }

                        // The result set is disposed right away because the node keeps only the
                        // number.
                        var objToDispose = objSet as IDisposable;
                        if (objToDispose != null)
                        {
                            objToDispose.Dispose();
                        }
                    }

                    m_CurrentInstanceCount = instanceCount;
                }

                return m_CurrentInstanceCount;
            }
        }

        public IQuery Query
        {
            get { return (IQuery) Tag; }
        }

        protected override void RegisterEventHandlers(object tag)
        {
            base.RegisterEventHandlers(tag);

            IQuery query = tag as IQuery;
            if (query == null)
            {
                return;
            }

            // If the model is not found or is not a QuadriModel, the null check in
            // RegisterObjectModelEventHandlers skips subscribing.
            var model = ApplicationBase.DataManager.FindModel(query.ModelId) as QuadriModel;

            RegisterObjectModelEventHandlers(model);
        }

        protected override void UnregisterEventHandlers(object tag)
        {
            base.UnregisterEventHandlers(tag);

            IQuery query = tag as IQuery;
            if (query == null)
            {
                return;
            }

            var model = ApplicationBase.DataManager.FindModel(query.ModelId) as QuadriModel;

            UnregisterObjectModelEventHandlers(model);
        }

        private void RegisterObjectModelEventHandlers(QuadriModel model)
        {
            if (model == null)
            {
                return;
            }

            model.BatchUpdatePerformed += ObjectModelBatchUpdatePerformedHandler;
            model.ObjectsAdded += ObjectModelObjectsAddedOrRemoved;
            model.ObjectsRemoved += ObjectModelObjectsAddedOrRemoved;
        }

        private void UnregisterObjectModelEventHandlers(QuadriModel model)
        {
            if (model == null)
            {
                return;
            }

            model.BatchUpdatePerformed -= ObjectModelBatchUpdatePerformedHandler;
            model.ObjectsAdded -= ObjectModelObjectsAddedOrRemoved;
            model.ObjectsRemoved -= ObjectModelObjectsAddedOrRemoved;
        }

        private void ObjectModelObjectsAddedOrRemoved(object sender, ObjectModelEventArgs e)
        {
            // Only clears the cache and notifies the tree. The query runs again when ExtraText
            // next reads InstanceCount.
            InvalidateInstanceCount();
            NotifyChanged();
        }

        private void ObjectModelBatchUpdatePerformedHandler(object sender, ObjectModelBatchEventArgs e)
        {
            InvalidateInstanceCount();
            NotifyChanged();
        }

        private void InvalidateInstanceCount()
        {
            m_CurrentInstanceCount = UnknownInstanceCount;
        }
    }
} 
