/*
 * Represents a single network element, a link or a node, in the explorer tree, with the element as
 * the node's tag. Its icon, sort order, state text, dirty flag and tooltip are all derived from
 * that element on each read. A reference link gets one child that groups its link parts, and a
 * network node is always a leaf. The static constructor adds the shared icons and registers the
 * context-menu actions. Developer-only entries are added only when developer info is shown at that
 * time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Novapoint.Core.UI.ExplorerView;
using Cyvovo.Core.UI.Utils;
using Cyvovo.Novapoint.Core;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    class QuadriNetElementItemNode : ExplorerViewNodeBase
    {
        public const string IkNetworksNode = "Networks_Node";
        public const string IkNetworksLink = "Networks_Link";
        public const string IkNetworksDetailedLink = "DetailedLink";

        public QuadriNetElementItemNode(object tag, TreeListBase owner)
            : base(tag, owner)
        { }

        static QuadriNetElementItemNode()
        {
            // Each image is added only if its key is absent. The link icon is rendered from SVG,
            // and the node and detailed-link icons come from ready bitmaps.
            RegisterImages();

            if (!Images.Keys.Contains(IkNetworksLink))
            {
                BaseSvgImageHelper svgHelper = BaseSvgImageHelper.Create();
                Images.Add(IkNetworksLink, svgHelper.ConvertSvgToBitmap_FromResource(nameof(ConfigurationResources.ExplorerNetworkElement_svg), ConfigurationResources.ExplorerNetworkElement_svg, s_ImageSize.Width, s_ImageSize.Height));
            }

            if (!Images.Keys.Contains(IkNetworksNode))
                Images.Add(IkNetworksNode, ConfigurationResources.Networks_Node_16);
            if (!Images.Keys.Contains(IkNetworksDetailedLink))
                Images.Add(IkNetworksDetailedLink, ConfigurationResources.Networks_DetailedLink_16);

            // Called unconditionally, even when every key was already present.
            NotifyImageAdded();
            RegisterActions();
        }

        public QuadriNetElementItem NetElementItem
        {
            // A null tag gives null, which most members below check; a tag of another type throws.
            get { return (QuadriNetElementItem)Tag; }
        }

        public override string DisplayText
        {
            get
            {
                if (NetElementItem == null)
                    return "";

                // The name comes from the application's object info provider, not from the item
                // itself.
                ObjectInfoProvider objectInfoProvider = ApplicationBase.Instance.ObjectInfoProvider;
                return objectInfoProvider.GetObjectName(NetElementItem);
            }
        }

        public override ChildSortType ChildrenSortType
        {
            get { return ChildSortType.SortKeyThenText; }
        }

        public override int SortKey
        {
            get
            {
                if (NetElementItem != null)
                {
                    // Orders out-of-alignment elements first, then out-of-task, then all other
                    // states, with links ahead of nodes in each group. For example, an out-of-task
                    // node gets 4 and sorts after an out-of-task link with 3. A null item gets 0.
                    switch (NetElementItem.NetElementState)
                    {
                        case QuadriItemServerState.OutOfAlignment:
                            return NetElementItem.NetElementType == QuadriNetElementItemType.Link ? 1 : 2;

                        case QuadriItemServerState.OutOfTask:
                            return NetElementItem.NetElementType == QuadriNetElementItemType.Link ? 3 : 4;

                        default:
                            return NetElementItem.NetElementType == QuadriNetElementItemType.Link ? 5 : 6;
                    }
                }

                return 0;
            }
        }

        public override bool IsAlive()
        {
            // Unlike most members here, this reads the item without a null check.
            return NetElementItem.IsAlive;
        }

        public override string ImageKey
        {
            get
            {
                if (NetElementItem != null)
                {
                    // A reference link with TopologyLevel above 0 (for example 1) gets the
                    // detailed-link icon, and level 0 gets the plain link icon. Other items are
                    // chosen by element type.
                    QuadriRefLink quadriRefLink = NetElementItem as QuadriRefLink;
                    if (quadriRefLink != null)
                    {
                        return quadriRefLink.TopologyLevel > 0 ? IkNetworksDetailedLink : IkNetworksLink;
                    }

                    return NetElementItem.NetElementType == QuadriNetElementItemType.Link ? IkNetworksLink : IkNetworksNode;
                }

                return "";
            }
        }

        public override bool IsPartOfActiveModel
        {
            get
            {
                return NetElementItem.Model == ApplicationBase.DataManager.ActiveModel;
            }
        }

        public override int HashCode
        {
            get { return NetElementItem.GetHashCode(); }
        }

        public override BindingList<ExplorerViewNodeBase> GetChildren()
        {
            // Returns null, not an empty list, to mark a network node as a leaf.
            if (NetElementItem is QuadriNetNode)
                return null;

            if (NetElementItem is QuadriRefLink)
            {
                if (m_Children == null)
                {
                    QuadriRefLink quadriRefLink = (QuadriRefLink)NetElementItem;
                    QuadriRefLinkPartSet refLinkParts = quadriRefLink.GetRefLinkParts();
                    // With no parts, m_Children stays null, so the parts are fetched again on the
                    // next call.
                    if (refLinkParts.Count > 0)
                    {
                        m_Children = new BindingList<ExplorerViewNodeBase>();

                        // All parts go under one set node rather than one node per part.
                        QuadriRefLinkPartSetNode set = new QuadriRefLinkPartSetNode(refLinkParts, Owner);
                        m_Children.Add(set);
                    }
                }
            }
            // For any other element type this returns m_Children unchanged.
            return m_Children;
        }

        public override string State
        {
            get
            {
                if (NetElementItem == null)
                    return "";

                // The state text is the enum member's name.
                return NetElementItem.NetElementState.ToString();
            }
        }

        public override bool IsDirty
        {
            get
            {
                if (NetElementItem == null)
                    return false;

                return NetElementItem.IsDirty;
            }
        }

        public override bool CanRename()
        {
            // Renaming is never allowed for this node.
            return false;
        }

        public override string ToolTip
        {
            get
            {
                // A tag that is not a QuadriNetElementItem gives an empty tooltip.
                if (Tag is QuadriNetElementItem netElement)
                    return GetToolTip(netElement);

                return string.Empty;
            }
        }

        private string GetToolTip(QuadriNetElementItem netElement)
        {
            // An element that is no longer alive gets no tooltip text at all.
            if (!netElement.IsAlive)
                return string.Empty;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Layout: the element's text, a blank line, the ID line, then any tasks, then any
            // validation messages.
            sb.AppendLine(netElement.ToString());
            sb.AppendLine();

            sb.AppendFormat("{0}: {1}", Resources.FeatureItem_ToolTip_ID, netElement.NetElementId);

            QuadriModel model = netElement.Model;

            if (model != null)
            {
                // Looks up the task definitions that reference this element's ID in the model's
                // task tree.
                List<QuadriTaskDefinition> taskDefinitions = model.TaskTree.GetTaskDefinitionsFromNetElement(netElement.NetElementId);

                if (taskDefinitions != null && taskDefinitions.Count != 0)
                {
                    sb.AppendLine();

                    // Duplicates are removed so that each task is listed once. One task gives a
                    // single line, and several give a plural header followed by one indented line
                    // per task.
                    HashSet<QuadriTaskDefinition> taskDefinitionsSet = new HashSet<QuadriTaskDefinition>(taskDefinitions);  // Unique task definitions

                    if (taskDefinitionsSet.Count == 1)
                    {
                        sb.AppendFormat("{0}: {1}", Resources.FeatureItem_ToolTip_Task_Singular, taskDefinitionsSet.First());
                    }
                    else
                    {
                        sb.Append(Resources.FeatureItem_ToolTip_Tasks_Plural);

                        foreach (QuadriTaskDefinition taskDefinition in taskDefinitionsSet)
                        {
                            sb.AppendLine();
                            sb.AppendFormat("    {0}", taskDefinition);
                        }
                    }
                }
            }

            // Validation runs only for dirty elements, and only when the result has a severity
            // other than None.
            if (netElement.IsDirty)
            {
                List<ValidationResult> validationResults = new List<ValidationResult>();
                ValidationSeverity severity = netElement.ValidateNetElement(validationResults, false, false);
                if (severity != ValidationSeverity.None)
                {
                    foreach (ValidationResult vr in validationResults)
                    {
                        // The builder already holds the header, so each validation result is
                        // preceded by a blank line.
                        if (sb.Length > 0)
                        {
                            sb.AppendLine();
                            sb.AppendLine();
                        }

                        sb.Append(vr);

                        string detailedText = vr.DetailedText;

                        // Detailed text, when present, is indented on the line below its result.
                        if (!string.IsNullOrWhiteSpace(detailedText))
                        {
                            sb.AppendLine();
                            sb.AppendFormat("    {0}", detailedText);
                        }
                    }
                }
            }

            return sb.ToString();
        }

        private static void RegisterActions()
        {
            // Entries are registered in list order, with "-" entries acting as separators as
            // marked.
            RegisterActionId(typeof(QuadriNetElementItemNode), "Cyvovo.Core.UI.Navigation.ZoomToSelection:ExplorerContextMenu", true, true, null);

            RegisterActionId(typeof(QuadriNetElementItemNode), ExplorerViewNodeBase.ActionIdWindow3D, false, true, null);
            RegisterActionId(typeof(QuadriNetElementItemNode), ExplorerViewNodeBase.ActionIdWindow2D, false, true, null);
            RegisterActionId(typeof(QuadriNetElementItemNode), ExplorerViewNodeBase.ActionIdWindowHTMLReport, false, true, null);

            RegisterActionId(typeof(QuadriNetElementItemNode), "-", false, true, null); // Separator

            RegisterActionId(typeof(QuadriNetElementItemNode), "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.RenameTreeNode", false, false, null);
            RegisterActionId(typeof(QuadriNetElementItemNode), "Cyvovo.Core.UI.EditActions.Delete", false, true, null);
            RegisterActionId(typeof(QuadriNetElementItemNode), "-", false, true, null); // Separator
            RegisterActionId(typeof(QuadriNetElementItemNode), "Cyvovo.Novapoint.BinderActions.ValidateFeature", false, true, null);
            RegisterActionId(typeof(QuadriNetElementItemNode), "Cyvovo.Novapoint.BinderActions.SelectCorrespondingTasks", false, false, null);
            RegisterActionId(typeof(QuadriNetElementItemNode), "Cyvovo.Novapoint.QuadriModelActions.SelectConnectedFeatures", false, false, null);
            RegisterActionId(typeof(QuadriNetElementItemNode), "Novapoint.Core.UI.PropertyPresentation.PropertyView.ShowProperties", false, false, null);
            RegisterActionId(typeof(QuadriNetElementItemNode), "Cyvovo.Novapoint.TaskActions.UpgradeCorridorTask", false, true, null);

            RegisterActionId(typeof(QuadriNetElementItemNode), "-", false, true, null); // Separator
            RegisterActionId(typeof(QuadriNetElementItemNode), "Cyvovo.Novapoint.QuadriModelActions.ShowObjectAsJson", false, false, null);

            // This is read in the static constructor, so developer entries depend on the setting
            // when the type is first used, not on later changes.
            if (!Novapoint.ShowDeveloperInfo)
                return;

            RegisterActionId(typeof(QuadriNetElementItemNode), "-", false, true, null); // Separator
            RegisterActionId(typeof(QuadriNetElementItemNode), "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugDeleteLocationalAttributesOnRefLinks", false, true, null);
            RegisterActionId(typeof(QuadriNetElementItemNode), "Cyvovo.Novapoint.QuadriModelActions.EditGDTasksAsJson", false, false, null);
            RegisterActionId(typeof(QuadriNetElementItemNode), "Cyvovo.Novapoint.QuadriModelActions.EditDataSetAsJson", false, false, null);

        }

        public override string SecondaryImageKey
        {
            get
            {
                // Dead or missing items get no secondary icon; for live items the base helper
                // picks one from the element state.
                if (NetElementItem != null && NetElementItem.IsAlive)
                    return GetSecondaryImageKeyForObject(NetElementItem.NetElementState);

                return null;
            }
        }
    }
}
