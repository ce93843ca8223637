/*
 * Shows one part of a reference link as an explorer node whose Tag is the QuadriRefLinkPart. The
 * static constructor adds two icons, a plain link one and a historic one composed from an inactive
 * link image and a historic marker, then registers the context menu actions. RefreshNodeData
 * re-reads the part from its link so that Tag holds current data, and most members give empty or
 * null values once Tag has become null.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Core;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.Utils;
using Novapoint.Core.Resources;
using DevExpress.XtraTreeList;
using DevExpress.Utils;
using System.CodeDom;
using Cyvovo.Core.UI.EditActions;
using Cyvovo.Novapoint.Core.UI.PropertyPresentation;
using Cyvovo.Core.Analytics;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    class QuadriRefLinkPartNode : ExplorerViewNodeBase
    {
        public const string IkNetworksLinkPart = "Networks_LinkPart";
        public const string IkNetworksLinkPartHistoric = "Networks_LinkPart_Historic";

        public QuadriRefLinkPartNode(object tag, TreeListBase owner) : base(tag, owner)
        {
        }

        static QuadriRefLinkPartNode()
        {
            ExplorerViewNodeBase.RegisterImages();

            var helper = BaseSvgImageHelper.Create();

            var linkPart = helper.ConvertSvgToBitmap_FromResource("ExplorerLink_svg", ConfigurationResources.ExplorerLink_svg, s_ImageSize.Width, s_ImageSize.Height);
            Images.Add(IkNetworksLinkPart, linkPart);

            // Each tuple gives an image name, a resource name and the svg bytes; the list is
            // turned into one bitmap.
            var linkPartHistoric = ExplorerViewNodeBase.ComposeBitmapFromSvgImages(new List<(string, string, byte[])>
            {
                ("Networks_LinkPart_Inactive", "ExplorerLink_inactive_svg", ConfigurationResources.ExplorerLink_inactive_svg),
                ("Historic", "ExplorerHistoric_svg", ConfigurationResources.ExplorerHistoric_svg)
            }, helper);
            Images.Add(IkNetworksLinkPartHistoric, linkPartHistoric);

            // Called once, after both icons are in place.
            ExplorerViewNodeBase.NotifyImageAdded();

            RegisterActions();
        }

        /// <summary>
        /// Finds this part again by its part number among the link's current parts. If it is gone,
        /// Tag is set to null, and later refreshes leave it so.
        /// </summary>
        public override void RefreshNodeData()
        {
            if (QuadriRefLinkPart == null) return;

            QuadriRefLinkPartSet set = QuadriRefLinkPart.RefLink.GetRefLinkParts();
            // Matched by RefLinkPartNumber rather than object identity; the first part with that
            // number is taken.
            for (int i = 0; i < set.Count; i++)
            {
                QuadriRefLinkPart part = set.GetItem(i);
                if (part.RefLinkPartNumber == QuadriRefLinkPart.RefLinkPartNumber)
                {
                    Tag = part;
                    return;
                }
            }

            Tag = null;
        }

        /// <summary>
        /// Null once the part has vanished; a Tag of another type makes the cast throw.
        /// </summary>
        public QuadriRefLinkPart QuadriRefLinkPart => (QuadriRefLinkPart)Tag;

        public override string DisplayText
        {
            get
            {
                if (QuadriRefLinkPart == null) return "";

                ObjectInfoProvider infoProvider = ApplicationBase.Instance.ObjectInfoProvider;
                return infoProvider.GetObjectName(QuadriRefLinkPart);
            }
        }

        public override int HashCode => QuadriRefLinkPart.GetHashCode();
        public override string State => QuadriRefLinkPart == null ? "" : "State " + "";

        /// <summary>
        /// Renaming is refused for every link part.
        /// </summary>
        public override bool CanRename()
        {
            return false;
        }

        /// <summary>
        /// True only while the part exists and belongs to the data manager's active model.
        /// </summary>
        public override bool IsPartOfActiveModel => QuadriRefLinkPart != null && QuadriRefLinkPart.Model == ApplicationBase.DataManager.ActiveModel;

        /// <summary>
        /// Runs once from the static constructor; the last three entries are registered only if
        /// Novapoint.ShowDeveloperInfo is true at that moment.
        /// </summary>
        private static void RegisterActions()
        {
            RegisterActionId(typeof(QuadriRefLinkPartNode), "Cyvovo.Core.UI.Navigation.ZoomToSelection:ExplorerContextMenu", true, true);

            RegisterActionId(typeof(QuadriRefLinkPartNode), ActionIdWindow3D, false, true);
            RegisterActionId(typeof(QuadriRefLinkPartNode), ActionIdWindow2D, false, true);
            RegisterActionId(typeof(QuadriRefLinkPartNode), ActionIdWindowHTMLReport, false, true);

            RegisterActionId(typeof(QuadriRefLinkPartNode), "-", false, true);

            RegisterActionId(typeof(QuadriRefLinkPartNode), "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.RenameTreeNode", false, false);
            RegisterActionId(typeof(QuadriRefLinkPartNode), "Cyvovo.Core.UI.EditActions.Delete", false, true);
            RegisterActionId(typeof(QuadriRefLinkPartNode), "-", false, true);

            RegisterActionId(typeof(QuadriRefLinkPartNode), "Cyvovo.Novapoint.BinderActions.SelectCorrespondingTasks", false, false);
            RegisterActionId(typeof(QuadriRefLinkPartNode), "Novapoint.Core.UI.PropertyPresentation.PropertyView.ShowProperties", false, false);
            RegisterActionId(typeof(QuadriRefLinkPartNode), "-", false, true);

            RegisterActionId(typeof(QuadriRefLinkPartNode), "Cyvovo.Novapoint.QuadriModelActions.ShowObjectAsJson", false, false);

            if (!Novapoint.ShowDeveloperInfo) return;

            RegisterActionId(typeof(QuadriRefLinkPartNode), "-", false, true);
            RegisterActionId(typeof(QuadriRefLinkPartNode), "Cyvovo.Novapoint.QuadriModelActions.EditGDTasksAsJson", false, false);
            RegisterActionId(typeof(QuadriRefLinkPartNode), "Cyvovo.Novapoint.QuadriModelActions.EditDataSetAsJson", false, false);
        }

        /// <summary>
        /// Parts with no end date use the plain link icon. Those with an end date use the historic
        /// one. A part that has disappeared has no icon.
        /// </summary>
        public override string ImageKey => (this.QuadriRefLinkPart == null) ? null : (this.QuadriRefLinkPart.EndDate == null) ? QuadriRefLinkPartNode.IkNetworksLinkPart : QuadriRefLinkPartNode.IkNetworksLinkPartHistoric;
        /// <summary>
        /// A secondary icon is chosen from the server state only for a live part; otherwise there
        /// is none.
        /// </summary>
        public override string SecondaryImageKey => (this.QuadriRefLinkPart != null && this.QuadriRefLinkPart.IsAlive) ? GetSecondaryImageKeyForObject(this.QuadriRefLinkPart.ServerState) : null;
    }
}
