/*
 * Shows a tree node that lists the network elements returned by the query held in its tag, and
 * keeps a cached count of that query's results for the node's counter. The constructor subscribes
 * to the add, remove and batch-update events of the model that owns the query, and Dispose
 * unsubscribes from the same model. Those events only reset the cached count and raise a property
 * change, so the count is re-read on the next Counter access. Child nodes are built lazily on the
 * first GetChildren call, either from a matching sub-model or from an in-memory run of the query.
 * RefreshChildren rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Novapoint.Core.UI.ExplorerView;
using Cyvovo.Core.Selection;
using Cyvovo.Core.UI.Utils;
using Cyvovo.Novapoint.Core;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    public class NetElementsNode : ExplorerViewNodeBase
    {
        /// <summary>
        /// Key under which this node's icon is stored in the inherited Images collection and
        /// returned from ImageKey.
        /// </summary>
        private const string ImageNetElements = "NetElements";
        /// <summary>
        /// Sentinel for "count not known"; a real count is never negative, so -1 cannot collide
        /// with one.
        /// </summary>
        private const int UnknownInstanceCount = -1;
        /// <summary>
        /// Starts unknown, so the first Counter read runs the query.
        /// </summary>
        private int m_CurrentInstanceCount = UnknownInstanceCount;

        public NetElementsNode(object tag, TreeListBase owner)
            : base(tag, owner)
        {
            // Subscribing here means every constructed node stays attached to the model until
            // Dispose runs.
            RegisterEvents();
        }

        protected override void Dispose(bool disposing)
        {
            // Detach before base disposal so the model stops calling handlers on a disposed node.
            UnRegisterEvents();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs once per type before first use; the image is added only if no other code has
        /// already stored this key.
        /// </summary>
        static NetElementsNode()
        {
            RegisterActions();

            if (!Images.Keys.Contains(ImageNetElements))
            {
                BaseSvgImageHelper svgHelper = BaseSvgImageHelper.Create();

                // Renders the SVG resource to a bitmap at the shared s_ImageSize.
                Images.Add(ImageNetElements, svgHelper.ConvertSvgToBitmap_FromResource(nameof(ConfigurationResources.ExplorerNetworkElement_svg), ConfigurationResources.ExplorerNetworkElement_svg, s_ImageSize.Width, s_ImageSize.Height));
                // Raised only when an image was actually added.
                NotifyImageAdded();
            }
        }

        private static void RegisterActions()
        {
            RegisterActionId(typeof(NetElementsNode), ActionIdWindow3D, false, true, null);
            RegisterActionId(typeof(NetElementsNode), ActionIdWindow2D, false, true, null);
            RegisterActionId(typeof(NetElementsNode), ActionIdWindowHTMLReport, false, true, null);
        }

        private void RegisterEvents()
        {
            // If the model found for the query's ModelId is not a QuadriModel, nothing is wired
            // and the count changes only through InvalidateInstanceCount or RefreshChildren.
            QuadriModel quadriModel = ApplicationBase.DataManager.FindModel(NetElementsQuery.ModelId) as QuadriModel;
            if (quadriModel != null)
            {
                quadriModel.BatchUpdatePerformed += ObjectModelBatchUpdatePerformedHandler;
                quadriModel.ObjectsAdded += ObjectModelObjectsAddedOrRemoved;
                quadriModel.ObjectsRemoved += ObjectModelObjectsAddedOrRemoved;
            }
        }

        private void UnRegisterEvents()
        {
            // Repeats the lookup; removal only takes effect if it finds the same model instance
            // that was subscribed to.
            QuadriModel quadriModel = ApplicationBase.DataManager.FindModel(NetElementsQuery.ModelId) as QuadriModel;
            if (quadriModel != null)
            {
                quadriModel.BatchUpdatePerformed -= ObjectModelBatchUpdatePerformedHandler;
                quadriModel.ObjectsAdded -= ObjectModelObjectsAddedOrRemoved;
                quadriModel.ObjectsRemoved -= ObjectModelObjectsAddedOrRemoved;
            }
        }

        /// <summary>
        /// Only the cached count is reset; existing child nodes are not regenerated here.
        /// </summary>
        private void ObjectModelObjectsAddedOrRemoved(object sender, ObjectModelEventArgs e)
        {
            InvalidateInstanceCount();
            NotifyPropertyChanged();
        }

        private void ObjectModelBatchUpdatePerformedHandler(object sender, ObjectModelBatchEventArgs e)
        {
            InvalidateInstanceCount();
            NotifyPropertyChanged();
        }

        public override string ImageKey
        {
            get { return ImageNetElements; }
        }

        public IQuery NetElementsQuery
        {
            // Throws InvalidCastException if the tag is not an IQuery.
            get { return (IQuery)Tag; }
        }

        public override int HashCode
        {
            get { return NetElementsQuery.GetHashCode(); }
        }

        public override string DisplayText
        {
            get { return Resources.Node_Networks; }
        }

        public override string ToolTip
        {
            get { return Resources.QueryNodeToolTip; }
        }

        public override BindingList<ExplorerViewNodeBase> GetChildren()
        {
            // The list is created once; later calls return it as is, even when it ended up empty.
            if (m_Children == null)
            {
                m_Children = new BindingList<ExplorerViewNodeBase>();
                GenerateChildren();
            }

            return m_Children;
        }

        private void GenerateChildren()
        {
            // A sub-model query reads elements from the one sub-model whose GUID matches. Any
            // other query is run in memory by the data manager.
            if (NetElementsQuery is QuadriSubModelQuery)
            {
                QuadriSubModelQuery quadriSubModelQuery = (QuadriSubModelQuery)NetElementsQuery;
                QuadriModel quadriModel = (QuadriModel)ApplicationBase.DataManager.FindModel(quadriSubModelQuery.ModelId);

                List<QuadriSubModel> quadriSubModels = quadriModel.Project.GetAllSubModels();
                foreach (QuadriSubModel quadriSubModel in quadriSubModels)
                {
                    // Stops at the first matching GUID; with no match the node has no children.
                    if (quadriSubModel.GUID == quadriSubModelQuery.SubModelGuid)
                    {
                        // The `as` cast gives null when the wrapped query is not a
                        // QuadriNetElementQuery, and that null is passed on to GetNetElements.
                        QuadriNetElementQuery query = quadriSubModelQuery.WrappedQuery as QuadriNetElementQuery;
                        IObjectSet netElementsSubModel = quadriSubModel.GetNetElements(query, true);

                        GenerateChildrenNetElementItems(netElementsSubModel);
                        break;
                    }
                }
            }
            else
            {
                IObjectSet result = ApplicationBase.DataManager.RunQueryInMemory(NetElementsQuery);
                GenerateChildrenNetElementItems(result);
            }
        }

        private void GenerateChildrenNetElementItems(IObjectSet objectSet)
        {
            // A null result leaves the children list empty rather than failing.
            if (objectSet == null)
            {
                return;
            }

            int count = objectSet.Count;

            for (int i = 0; i < count; i++)
            {
                IObjectBase obj = objectSet.GetItem(i);
                QuadriNetElementItem netElementItem = obj as QuadriNetElementItem;
                // Objects of other types in the set are skipped, so the child count can be lower
                // than the set's Count.
                if (netElementItem != null)
                {
                    QuadriNetElementItemNode node = new QuadriNetElementItemNode(netElementItem, Owner);
                    m_Children.Add(node);
                }
            }
        }

        public override int SortKey
        {
            // Fixed position of this node among its siblings when they sort by key.
            get { return 3; }
        }

        public override ChildSortType ChildrenSortType
        {
            get { return ChildSortType.SortKeyThenText; }
        }

        public override bool IsPartOfActiveModel
        {
            get
            {
                IModel model = ApplicationBase.DataManager.FindModel(NetElementsQuery.ModelId);
                // Reference comparison of the query's model with the active model.
                return model == ApplicationBase.DataManager.ActiveModel;
            }
        }

        public override void AddChild(object newItem)
        {
            // Other item types are ignored. The children list must already exist, that is,
            // GetChildren has run.
            if (newItem is QuadriNetElementItem)
            {
                QuadriNetElementItemNode node = new QuadriNetElementItemNode(newItem as QuadriNetElementItem, Owner);
                m_Children.Add(node);
                InvalidateInstanceCount();
            }
        }

        public override void RemoveChild(ExplorerViewNodeBase removeItem)
        {
            // Nodes that are not children here are ignored, and the count stays cached.
            if (m_Children.Contains(removeItem))
            {
                m_Children.Remove(removeItem);
                InvalidateInstanceCount();
                base.RemoveChild(removeItem);
            }
        }

        public override int? Counter
        {
            get { return GetInstanceCount(); }
        }

        public override void RefreshChildren()
        {
            // Nothing to refresh until the children have been built once.
            if (m_Children == null)
                return;

            foreach (ExplorerViewNodeBase node in m_Children)
            {
                // Each old child is passed to the base removal before the list is cleared, then
                // the list is refilled from the query.
                base.RemoveChild(node);
            }

            m_Children.Clear();

            GenerateChildren();

            HasDirtyChildren = false;

            InvalidateInstanceCount();
        }

        private int GetInstanceCount()
        {
            // Runs the query once and caches its size; for example 12 results give 12 until the
            // next invalidation, and a null result caches 0. This counts every object in the set,
            // including ones GenerateChildrenNetElementItems skips.
            if (m_CurrentInstanceCount == UnknownInstanceCount)
            {
                int count = 0;

                IObjectSet netElementSet = ApplicationBase.DataManager.RunQueryInMemory(NetElementsQuery);
                if (netElementSet != null)
                {
                    count = netElementSet.Count;

                    // The result set is disposed when it supports it, because only its Count is
                    // needed.
                    IDisposable disposable = netElementSet as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }

                m_CurrentInstanceCount = count;
            }

            return m_CurrentInstanceCount;
        }

        public override void InvalidateInstanceCount()
        {
            m_CurrentInstanceCount = UnknownInstanceCount;
        }
    }
}
