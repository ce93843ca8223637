/*
 * Shows a single sub-model as an explorer node; its text is the sub-model's name and can be edited
 * through the tree. The node listens to its owning model's ObjectsUpdated event and notifies the
 * tree only when the updated objects include this sub-model. The handler delegate is created once
 * and kept in a field, so the same instance can be removed on unregister. InstanceCount counts
 * every sub-model of the project and is computed once, then cached.
 */
namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes
{
    using System;
    using System.Windows.Forms;
    using Divelements.SandGrid;
    using log4net;
    using Cyvovo.Core;
    using Cyvovo.Core.Model;
    using Cyvovo.Core.UI;
    using Cyvovo.Core.UI.VisualNodes;
    using Cyvovo.Core.UI.TreeList;

    public class SubModelNode : ExplorerNodeBase
    {
        /// <summary>
        /// Kept so that unregistering removes the exact delegate that was added. A newly created
        /// lambda would not match it, and the subscription would stay in place.
        /// </summary>
        private EventHandler<ObjectModelEventArgs> m_ObjectsUpdatedHandler;

        public SubModelNode(QuadriSubModel submodel, ModelExplorerControl parent) : base(submodel, parent)
        {
            if (submodel == null)
            {
                throw new ArgumentNullException("submodel");
            }
        }

        internal QuadriSubModel SubModel
        {
            get { return (QuadriSubModel)Tag; }
        }

        protected override void RegisterEventHandlers(object tag)
        {
            base.RegisterEventHandlers(tag);
            // The delegate is created on the first registration only; later registrations attach
            // the same instance again.
            if (m_ObjectsUpdatedHandler == null)
            {
                m_ObjectsUpdatedHandler = (sender, args) =>
                {
                    // Updates to other objects in the model are ignored, so unrelated edits do not
                    // refresh this node.
                    if (args.ObjectCollection.Contains(SubModel))
                    {
                        NotifyChanged();
                    }
                };
            }

            SubModel.Model.ObjectsUpdated += m_ObjectsUpdatedHandler;
        }

        protected override void UnregisterEventHandlers(object tag)
        {
            base.UnregisterEventHandlers(tag);
            if (m_ObjectsUpdatedHandler != null)
            {
                SubModel.Model.ObjectsUpdated -= m_ObjectsUpdatedHandler;
            }
        }

        public override void RegisterImages()
        {
            RegisterImageKey("quadri_model_16", ConfigurationResources.quadri_model_16);
            RegisterImageKey("quadri_model_shared_16", ConfigurationResources.QuadriDCMProject_16);
            RegisterImageKey("quadri_model_shared_inactive_16", ConfigurationResources.QuadriDCMProject_Inactive_16);
            RegisterImageKey("model_referencetype_link_16", ConfigurationResources.model_referencetype_link_16);
        }

        public override string ExtraText
        {
            get
            {
                return string.Empty;
            }
        }

        public override string ToolTip
        {
            get { return Resources.QuadriModelNodeToolTipQuadriModel + Environment.NewLine; }
        }

        public override RenderHint RenderHint
        {
            get { return RenderHint.None; }
        }

        public override bool AutoExpand
        {
            get { return true; }
        }

        public override string ImageKey
        {
            get {return "quadri_model_16"; }
        }

        public override string Text
        {
            get { return SubModel.Name; }
            // Writes straight through to the sub-model, so renaming in the tree changes its Name.
            set { SubModel.Name = value; }
        }

        public override ChildSortType ChildrenSortType
        {
            get { return ChildSortType.ByName; }
        }

        private int m_CurrentInstanceCount = -1;
        
        public int InstanceCount
        {
            get
            {
                if (m_CurrentInstanceCount == -1)
                {
                    // Counts every sub-model of the project, not the objects inside this one. Once
                    // computed the value is kept, because nothing in this class sets it back to
                    // -1.
                    m_CurrentInstanceCount = SubModel.Model.Project.GetAllSubModels().Count;
                }
                return m_CurrentInstanceCount;
                
            }
        }
    }
}
