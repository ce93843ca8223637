/*
 * Shows a model that is not loaded as a greyed-out node whose label joins the model name with a
 * status text. The proxy is the node's tag, and a null proxy is rejected at construction. The node
 * has no tooltip or extra text, a single fixed icon, and a label that cannot be edited.
 */
using System;
using Divelements.SandGrid;
using Cyvovo.Core;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.Selection;
using Cyvovo.Core.UI;
using Cyvovo.Core.UI.VisualNodes;
using System.Drawing;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes
{
    public class UnloadedModelProxyNode : ModelNodeBase
    {
        public UnloadedModelProxyNode(UnloadedModelProxy model, ModelExplorerControl parent) : base(model, parent)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            // Grey text sets unloaded models apart from loaded ones in the tree.
            BranchForeColor = SystemColors.GrayText;
        }

        internal UnloadedModelProxy UnloadedModelProxy
        {
            get { return (UnloadedModelProxy)Tag; }
        }

        public override string ToolTip
        {
            get { return string.Empty; }
        }

        public override string Text
        {
            get
            {
                // A null or empty status falls back to a resource string. For example, a proxy
                // named Roads with no status shows "Roads (" followed by that string and ")".
                var statusText = string.IsNullOrEmpty(UnloadedModelProxy.StatusText) ?
                                     Resources.UnloadedModelProxyNode_Unavaliable :
                                     UnloadedModelProxy.StatusText;

                return string.Format("{0} ({1})", UnloadedModelProxy.Name, statusText);
            }
            // Assignments are ignored; the label is always rebuilt from the proxy.
            set { }
        }

        public override string ExtraText
        {
            get { return string.Empty; }
        }

        public override RenderHint RenderHint
        {
            get { return RenderHint.None; }
        }

        public override void RegisterImages()
        {
            RegisterImageKey("quadri_model_unloaded_16", ConfigurationResources.quadri_model_unloaded_16);
        }

        public override string ImageKey
        {
            get { return "quadri_model_unloaded_16"; }
        }
    }
}
