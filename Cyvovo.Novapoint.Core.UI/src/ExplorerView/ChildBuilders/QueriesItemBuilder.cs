/*
 * Fills query nodes with one child per object the query returns when run in memory, for queries
 * other than feature and sub-model queries. Data-manager add and remove events, subscribed by the
 * base class, are mapped to the registered query that contains each object, and its node is then
 * added, replaced or removed. A QuadriRefLinkPart is never given its own node: its RefLink's node
 * is rebuilt in place, or removed once the link is no longer alive.
 */
namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Cyvovo.Core.Model;
    using Cyvovo.Core.UI.VisualNodes;
    using Cyvovo.Novapoint.Core;

    public partial class QueriesItemBuilder : QueriesItemBuilderBase
    {
        private readonly static ILog m_log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A QuadriFeatureQuery parent gets an empty list here. Items are read by index from 0 to
        /// Count - 1, null builds are skipped, and a null object set gives an empty list.
        /// </summary>
        public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            List<NodeBase> Return = new List<NodeBase>();
            if (!(parent is QuadriFeatureQuery))
            {

                var query = (IQuery)parent;
                var objectSet = Cyvovo.Core.Application.ApplicationBase.DataManager.RunQueryInMemory(query);
                if (objectSet != null)
                {
                    int count = objectSet.Count;
                    for (int i = 0; i < count; i++)
                    {
                        var ChildNode = factory.Build(objectSet.GetItem(i));

                        if (ChildNode != null)
                        {
                            Return.Add(ChildNode);
                        }

                    }
                }
            }
            return Return;

        }

        public override Type ParentType
        {
            get
            {
                return typeof(IQuery);
            }
        }

        /// <summary>
        /// Leaves feature and sub-model queries to the builders that handle them.
        /// </summary>
        public override bool CanHandleParent(object parent)
        {
            return base.CanHandleParent(parent) && !(parent is QuadriFeatureQuery) && !(parent is QuadriSubModelQuery);
        }

        /// <summary>
        /// A dead ref link is removed from every query of its model. A live one is rebuilt in place
        /// under the first query that contains it. Any other object is removed from every query
        /// registered for its model.
        /// </summary>
        protected override void DataManager_ObjectsRemoved(object sender, ObjectModelEventArgs e)
        {
            foreach (IObjectItem item in e.ObjectCollection)
            {
                if (item is QuadriRefLinkPart)
                {
                    var refLink = (item as QuadriRefLinkPart).RefLink;

                    if (!refLink.IsAlive)
                    {
                        RemoveNodeForItem(refLink);
                    }
                    else
                    {
                        var query = this.FindQueryForItem(refLink);
                        if (query != null)
                        {
                            Factory.BuildAndReplaceChild(query, refLink);
                        }
                    }
                }

                else
                {
                    RemoveNodeForItem(item);
                }
            }
        }

        /// <summary>
        /// Each object whose node was built or replaced is recorded in addedObjects, and later
        /// objects are checked against that record before being handled. Objects that lie inside no
        /// registered query are ignored.
        /// </summary>
        protected override void DataManager_ObjectsAdded(object sender, ObjectModelEventArgs e)
        {
            var objects = e.ObjectCollection;
            ObjectCollection addedObjects = new ObjectCollection();
            foreach (IObjectItem ob in objects)
            {
                if (ob is QuadriRefLinkPart)
                {
                    var item = (ob as QuadriRefLinkPart).RefLink;

                    if (!CheckDuplicateNode(addedObjects, item))
                    {
                        var query = this.FindQueryForItem(item);
                        if (query != null)
                        {
                            Factory.BuildAndReplaceChild(query, item);
                            addedObjects.Add(ob);

                        }
                    }



                }
                else if (!CheckDuplicateNode(addedObjects, ob))
                {
                    var query = this.FindQueryForItem(ob);
                    if (query != null)
                    {
                        Factory.BuildAndAddChild(query, ob);
                        addedObjects.Add(ob);
                    }
                }
            }
        }
        #region Private

        /// <summary>
        /// A linear scan: true when the item equals an object already handled, comparing a ref-link
        /// part through its RefLink; an empty collection gives false.
        /// </summary>
        private bool CheckDuplicateNode(ObjectCollection objects, IObjectItem item)
        {
            bool Return = false;
            foreach (var handledObject in objects)
            {
                if (item is QuadriRefLinkPart)
                {
                    if (!(item as QuadriRefLinkPart).RefLink.Equals(handledObject))
                        continue;
                    else
                    {
                        Return = true;
                        break;
                    }

                }
                else
                {
                    if (item.Equals(handledObject))
                    {
                        Return = true;
                        break;
                    }

                }
            }
            return Return;
        }

        /// <summary>
        /// Tears the node down under every query registered for the item's model, since the item
        /// may show under any of them; with no queries this does nothing.
        /// </summary>
        private void RemoveNodeForItem(IObjectItem objItem)
        {
            var queries = FindQueriesForModel(objItem.Model);

            foreach (var query in queries)
            {
                Factory.TearDownAndRemoveChild(query, objItem);
            }
        }

        #endregion
    }
}
