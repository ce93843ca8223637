using System;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes
{
    /// <summary>
    /// This node represents an IModel or any of its derived classes.
    /// </summary>
    public abstract class ModelNodeBase : ExplorerNodeBase
    {
        

        /// <summary>
        /// Create a new node to represent this IModel object.
        /// </summary>
        /// <param name="model">The new IModel's tag that gets associated with the node.</param>
        /// <param name="parent">The control that shows the node.</param>
        protected ModelNodeBase(IModel model, ModelExplorerControl parent) : base(model, parent)
        {
            // Subscribes to modification events until UnregisterEventHandlers. This is also where
            // a null tag fails, before Text is ever read.
            Model.ModifiedChanged += new EventHandler(Model_ModifiedChanged);
        }

        protected override void UnregisterEventHandlers(object tag)
        {
            base.UnregisterEventHandlers(tag);

            Model.ModifiedChanged -= new EventHandler(Model_ModifiedChanged);
        }

        private void Model_ModifiedChanged(object sender, EventArgs e)
        {
            // The change is only logged, and only when developer info is on.
            if (Cyvovo.Novapoint.Novapoint.ShowDeveloperInfo)
                m_Log.Debug(string.Format("Model '{0}' modified changed [{1}]", Model.Name, Model.Modified));
        }

        /// <summary>
        /// Returns the tag object of the node itself.
        /// </summary>
        internal IModel Model
        {
            get { return (IModel)Tag; }
        }

        /// <summary>
        /// Returns the name of the model, followed by an asterisk when the
        /// model has been modified and developer info is shown.
        /// </summary>
        public override String Text
        {
            get
            {
                String modifiedFlag = String.Empty;
                // Model is read here before the null check below. A null model would fail at this
                // line, so that later check does nothing.
                if (Model.Modified)
                {
                    if (Cyvovo.Novapoint.Novapoint.ShowDeveloperInfo)
                        modifiedFlag = "*";
                }

                if (Model == null)
                    return String.Empty;
                return String.Format("{0}{1}", Model.Name, modifiedFlag);
            }
            set
            {
            }
        }

        /// <summary>
        /// Children keep their insertion order instead of being sorted alphabetically.
        /// </summary>
        public override ChildSortType ChildrenSortType
        {
            get
            {
                return ChildSortType.Index;
            }
        }

        public override int SortKey
        {
            get
            {
                // The key is the model's position in the current binder, or -1 if the model is not
                // in it.
                Binder binder = Cyvovo.Novapoint.Novapoint.CurrentBinder;
                return binder.Models.IndexOf(Model);
            }
        }

        #region Images

        public override void RegisterImages()
        {
            NodeBase.RegisterImageKey("quadri_model_16", Cyvovo.Novapoint.Core.ConfigurationResources.quadri_model_16);
            NodeBase.RegisterImageKey("quadri_model_shared_16", Cyvovo.Novapoint.Core.ConfigurationResources.QuadriDCMProject_16);
            NodeBase.RegisterImageKey("quadri_model_shared_inactive_16", Cyvovo.Novapoint.Core.ConfigurationResources.QuadriDCMProject_Inactive_16);
            NodeBase.RegisterImageKey("model_referencetype_link_16", Cyvovo.Novapoint.Core.ConfigurationResources.model_referencetype_link_16);
        }

        /// <summary>
        /// Always the plain model icon; the shared and link images registered above are not chosen
        /// here.
        /// </summary>
        public override string ImageKey
        {
            get
            {
                return "quadri_model_16";
            }
        }


        #endregion

        #region logging stuff
        private static readonly log4net.ILog m_Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

    }
}
