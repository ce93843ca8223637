/*
 * Explorer tree node for a model proxy that is not loaded, labelled with its name and status. Its
 * static constructor runs once before first use of the type, adds the shared unloaded-model image
 * if it is not already registered, and registers the remove, reload and rollback binder actions
 * for this node type.
 */
using System;
using System.Linq;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    public class UnloadedModelProxyNode : ExplorerViewNodeBase
    {
        public UnloadedModelProxyNode(object tag, TreeListBase owner) : base(tag, owner)
        {
        }

        static UnloadedModelProxyNode()
        {
            RegisterImages();

            // The image dictionary is shared with other node types, so the bitmap is built and
            // added only when the key is absent, and listeners are notified only then.
            if (!ExplorerViewNodeBase.Images.Keys.Contains(ImageUnloadedModel))
            {
                Cyvovo.Core.UI.Utils.BaseSvgImageHelper svgImageHelper = Cyvovo.Core.UI.Utils.BaseSvgImageHelper.Create();
                ExplorerViewNodeBase.Images.Add(ImageUnloadedModel, svgImageHelper.ConvertSvgToBitmap_FromResource(
                    "ExplorerBinderDataSetSingleUser_inactive_svg",
                    Cyvovo.Novapoint.Core.ConfigurationResources.ExplorerBinderDataSetSingleUser_inactive_svg,
                    s_ImageSize.Width,
                    s_ImageSize.Height));
                NotifyImageAdded();
            }
            RegisterActions();
        }

        /// <summary>
        /// Tag must be an UnloadedModelProxy; any other tag makes this cast throw.
        /// </summary>
        public Cyvovo.Core.Model.UnloadedModelProxy UnloadedModelProxy => (Cyvovo.Core.Model.UnloadedModelProxy)Tag;

        public override String DisplayText
        {
            get
            {
                // A missing status falls back to the unavailable resource text; a proxy named Road
                // with status Locked shows "Road (Locked)".
                string usageInfo = string.IsNullOrEmpty(UnloadedModelProxy.StatusText) ?
                   Resources.UnloadedModelProxyNode_Unavaliable :
                   UnloadedModelProxy.StatusText;
                return string.Format("{0} ({1})", UnloadedModelProxy.Name, usageInfo);
            }
        }

        public override String ImageKey => ImageUnloadedModel;

        public const String ImageUnloadedModel = "quadri_model_unloaded_16";

        public override String ToolTip => string.Empty;

        private static void RegisterActions()
        {
            Type nodeType = typeof(UnloadedModelProxyNode);
            RegisterActionId(nodeType, "Cyvovo.Novapoint.BinderActions.RemoveModel", false, true);
            RegisterActionId(nodeType, "Cyvovo.Novapoint.BinderActions.ReloadModel");
            RegisterActionId(nodeType, "Cyvovo.Novapoint.BinderActions.RollbackModel");
        }
    }
}
