/*
 * Gives a model node a single child that stands for the project's full list of submodels, built by
 * whatever node builder the factory has for that list. The child is rebuilt through the factory
 * whenever the model reports added or removed submodel notifications or finishes a batch update.
 * Handlers are attached to the specific model on registration and removed on unregistration.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.VisualNodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
    public class ModelSubModelBuilder : NodeChildBuilderBase
    {
        /// <summary>
        /// Returns an empty list for a parent that is not a model. Otherwise it returns at most one
        /// node: the factory's node for the whole submodel list, even when that list is empty.
        /// </summary>
        public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
        {
            List<NodeBase> list = new List<NodeBase>();

            QuadriModel model = parent as QuadriModel;
            if (model == null)
            {
                return list;
            }

            NodeBase nb = factory.Build(model.Project.GetAllSubModels());
            if (nb != null)
            {
                list.Add(nb);
            }

            return list;
        }

        public override Type ParentType
        {
            get
            {
                return typeof(QuadriModel);
            }
        }

        /// <summary>
        /// Reports children only when the project has at least one submodel and the factory has a
        /// builder for the list; it does not build the node itself.
        /// </summary>
        public override bool HasChildren(object parent, NodeFactory factory)
        {
            QuadriModel model = parent as QuadriModel;
            if (model == null || factory == null)
            {
                return false;
            }

            List<QuadriSubModel> list = model.Project.GetAllSubModels();
            if (list.Count == 0)
            {
                return false;
            }

            NodeBuilderBase nodeBuilder = factory.FindBuilder(list);
            if (nodeBuilder == null)
            {
                return false;
            }

            return true;
        }

        protected override void RegisterParentEventHandlers(object parent)
        {
            base.RegisterParentEventHandlers(parent);

            QuadriModel model = parent as QuadriModel;
            if (model != null)
            {
                // Each registration adds another set of handlers; each is removed by the matching
                // unregister call.
                model.ObjectsAdded += QuadriModel_ObjectsAddedOrRemoved;
                model.ObjectsRemoved += QuadriModel_ObjectsAddedOrRemoved;
                model.BatchUpdatePerformed += QuadriModel_BatchUpdatePerformed;
            }
        }

        /// <summary>
        /// Rebuilds the submodel child once for every submodel notification item in the collection,
        /// so three such items cause three rebuilds; other objects are ignored. The list is read
        /// from the project of the notified submodel's model.
        /// </summary>
        private void QuadriModel_ObjectsAddedOrRemoved(object sender, ObjectModelEventArgs args)
        {
            QuadriModel model = sender as QuadriModel;
            if (model == null)
            {
                return;
            }

            foreach (IObjectBase obj in args.ObjectCollection)
            {
                QuadriSubModelNotificationItem subModelItem = obj as QuadriSubModelNotificationItem;
                if (subModelItem != null)
                {
                    Factory.BuildAndReplaceChildType(model, subModelItem.SubModel.Model.Project.GetAllSubModels());
                }
            }
        }

        /// <summary>
        /// Rebuilds unconditionally after a batch update, since the batch arguments are not
        /// inspected.
        /// </summary>
        private void QuadriModel_BatchUpdatePerformed(object sender, ObjectModelBatchEventArgs args)
        {
            QuadriModel model = sender as QuadriModel;
            if (model != null)
            {
                Factory.BuildAndReplaceChildType(model, model.Project.GetAllSubModels());
            }
        }

        protected override void UnregisterParentEventHandlers(object parent)
        {
            base.UnregisterParentEventHandlers(parent);

            QuadriModel model = parent as QuadriModel;
            if (model != null)
            {
                model.ObjectsAdded -= QuadriModel_ObjectsAddedOrRemoved;
                model.ObjectsRemoved -= QuadriModel_ObjectsAddedOrRemoved;
                model.BatchUpdatePerformed -= QuadriModel_BatchUpdatePerformed;
            }
        }
    }
}
