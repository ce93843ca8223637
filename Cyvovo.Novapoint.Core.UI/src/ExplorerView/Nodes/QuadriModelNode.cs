/*
 * Tree node for a Quadri model in the explorer that shows which model is active and describes the
 * model through its label suffix, tooltip, icon and text style. The active state is read from the
 * data manager when the node is built or drawn, and it is updated through the binder's
 * active-model event. A change to the model's modified flag triggers a change notification. Event
 * handlers are attached in RegisterEventHandlers and must be removed in UnregisterEventHandlers.
 */
using System;
using System.Drawing;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI;
using Cyvovo.Core.UI.VisualNodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes
{
    public class QuadriModelNode : ModelNodeBase
    {
        /// <summary>
        /// Casts the node's tag to a model: a tag of another type throws InvalidCastException,
        /// while a null tag gives null.
        /// </summary>
        internal QuadriModel QuadriModel
        {
            get { return (QuadriModel)Tag; }
        }

        public QuadriModelNode(QuadriModel model, ModelExplorerControl parent)
            : base(model, parent)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            // The active model is drawn in the default color and every other model in gray text.
            BranchForeColor = (model == ApplicationBase.DataManager.ActiveModel) ? Color.Empty : SystemColors.GrayText;
        }

        protected override void RegisterEventHandlers(object tag)
        {
            base.RegisterEventHandlers(tag);

            // The binder can be absent; active-model changes are then not followed, and the color
            // set at construction stays.
            Binder b = Novapoint.CurrentBinder;
            if (b != null)
            {
                b.ActiveModelChanged += ActiveModelChanged;
            }

            QuadriModel.ModifiedChanged += ModelModifiedChanged;
        }

        protected override void UnregisterEventHandlers(object tag)
        {
            base.UnregisterEventHandlers(tag);

            QuadriModel.ModifiedChanged -= ModelModifiedChanged;

            Binder b = Novapoint.CurrentBinder;
            if (b != null)
            {
                b.ActiveModelChanged -= ActiveModelChanged;
            }
        }

        /// <summary>
        /// Compares the newly active model by reference with this node's model and recolors the
        /// branch to match.
        /// </summary>
        private void ActiveModelChanged(object sender, ModelSetEventArgs e)
        {
            BranchForeColor = (IsModelEqual(e.Model)) ? Color.Empty : SystemColors.GrayText;
        }

        /// <summary>
        /// Passes the model's modified-state change on as a node change notification.
        /// </summary>
        private void ModelModifiedChanged(object sender, EventArgs e)
        {
            NotifyChanged();
        }

        private bool IsModelEqual(IModel model)
        {
            return QuadriModel == model;
        }

        /// <summary>
        /// Empty for a normal model; for a recovered one, the localized recovered text in
        /// parentheses.
        /// </summary>
        public override string ExtraText
        {
            get
            {
                if (QuadriModel == null || !QuadriModel.IsRecovered)
                {
                    return string.Empty;
                }

                return string.Format("({0})", Resources.QuadriModelNode_ExtraText_recovered);
            }
        }

        /// <summary>
        /// Builds a multi-line tooltip: a heading, then a server or normal description formatted
        /// with the model's type registry id, then a recovered note if needed. In developer mode,
        /// for a model with a server source, it also adds the server address, schema name and
        /// workset owner.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                string toolTip = Resources.QuadriModelNodeToolTipQuadriModel + Environment.NewLine;
                if (QuadriModel.Category == QuadriModelCategory.Server)
                {
                    toolTip += string.Format(Resources.QuadriModelNodeToolTipServer, QuadriModel.GetTypeRegistryId());
                }
                else
                {
                    toolTip += string.Format(Resources.QuadriModelNodeToolTip, QuadriModel.GetTypeRegistryId());
                }

                if (QuadriModel.IsRecovered)
                {
                    toolTip += Environment.NewLine + Resources.QuadriModelNodeToolTip_Recovered;
                }

                if (Novapoint.ShowDeveloperInfo && QuadriModel.ServerSource != null)
                {
                    ServerItemProperties p = QuadriModel.ServerSource.Properties;

                    string protocol = p.UseSSL ? "https" : "http";
                    string uriPath;
                    if (p.UseSSL ? "443" == p.Port : "80" == p.Port)
                    {
                        uriPath = protocol + "://" + p.ServerName + "/" + p.ApplicationName + "/";
                    }
                    else
                    {
                        uriPath = protocol + "://" + p.ServerName + ":" + p.Port + "/" + p.ApplicationName + "/";
                    }
                    toolTip += Environment.NewLine + Environment.NewLine + uriPath;
                    toolTip += Environment.NewLine + "Schema: " + p.ModelSchemaName;
                    toolTip += Environment.NewLine + "Workset Owner: " + p.UserName;
                }

                return toolTip;
            }
        }

        /// <summary>
        /// Bold for the active model and normal for all others; it is read on each access, so it
        /// follows active-model changes.
        /// </summary>
        public override RenderHint RenderHint
        {
            get
            {
                IModel m = ApplicationBase.DataManager.ActiveModel;
                if (QuadriModel != m)
                {
                    return RenderHint.Normal;
                }

                return RenderHint.Bold;
            }
        }

        /// <summary>
        /// Model nodes always open expanded.
        /// </summary>
        public override bool AutoExpand
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Picks the icon by category. Server models get shared-model icons, with an inactive
        /// variant when the model is not active. Reference-link models get a link icon, and normal
        /// models or any other category get the plain model icon.
        /// </summary>
        public override string ImageKey
        {
            get
            {
                string retImageKey = "quadri_model_16";
                switch (QuadriModel.Category)
                {
                    case QuadriModelCategory.Normal:
                        retImageKey = "quadri_model_16";
                        break;

                    case QuadriModelCategory.Server:
                        IModel m = ApplicationBase.DataManager.ActiveModel;
                        retImageKey = (QuadriModel == m) ? "quadri_model_shared_16" : "quadri_model_shared_inactive_16";
                        break;

                    case QuadriModelCategory.ReferenceLink:
                        retImageKey = "model_referencetype_link_16";
                        break;
                }

                return retImageKey;
            }
        }
    }
}
