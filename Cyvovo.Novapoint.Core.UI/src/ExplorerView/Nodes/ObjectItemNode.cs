/*
 * Wraps a model object (a feature, a network element or a reference link part) as a node in the
 * model explorer tree. Each time the node's label, tooltip, sort order, icons and relationship
 * suffix are read, they are worked out again from that object's current state. Setting Text
 * renames a feature, and the rename is recorded for undo when the feature's model has undo active.
 * The constructor registers every image from the supplied map, so RegisterImages does nothing.
 * Primary and secondary icon keys get the inactive ending when the object belongs to a model other
 * than the active one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core.Model;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;
using Cyvovo.Novapoint.Properties;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes
{
	public class ObjectItemNode : ExplorerNodeBase
	{
		/// <summary>
		/// Icon keys returned by ImageKey and SecondaryImageKey. This class registers images only
		/// from the map passed to the constructor, so these names need entries in that map.
		/// </summary>
		public const string IkFeatureDefault = "Feature_Default";
		public const string IkFeatureDefaultServer = "Feature_Default_Server";
		public const string IkFeatureModified = "Feature_Modified";
		public const string IkFeatureNew = "Feature_New";
		public const string IkFeatureReadOnly = "Feature_ReadOnly";
		public const string IkFeatureError = "Feature_Error";

		public const string IkNetworksNode = "Networks_Node";
		public const string IkNetworksLink = "Networks_Link";
		public const string IkNetworksDetailedLink = "DetailedLink";
		public const string IkNetworksLinkPart = "Networks_LinkPart";

		/// <summary>
		/// Overlay keys that UpdateOverlayImages adds for outside features and for historic
		/// versions.
		/// </summary>
		public const string IkFeatureOverlayOutside = "Overlay_Outside";
        public const string IkFeatureOverlayHistoric = "Overlay_State_Historic";
        public const string IkFeatureOverlayHistoricChildren = "Overlay_State_HistoricChildren";

        private static readonly log4net.ILog m_Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Stores the wrapped object and registers each key/image pair from the caller's map under
        /// its own key.
        /// </summary>
        public ObjectItemNode(IObjectItem objectItem, Dictionary<string, Image> keyImageMap, ModelExplorerControl parent)
			: base(objectItem, parent)
		{
			m_ObjectItem = objectItem;
			foreach (var kvp in keyImageMap)
				RegisterImageKey(kvp.Key, kvp.Value);
		}

		public override string Text
		{
			get
			{
				// The name is fetched again on every read, so renames show without a cache reset.
				// m_text only keeps the last value returned.
				m_text = GetText();
				return m_text;
			}
			set
			{
				// Only features can be renamed through the node. Assigning Text on any other
				// object type is silently ignored.
				var feature = m_ObjectItem as QuadriFeatureItem;
				if (feature != null)
				{
					var doUndo = false;
					var model = ((QuadriBase)feature).Model;
					// An undo record is opened only when the model exists and has undo active.
					// doUndo makes sure UndoEndRecordChanges is called only after a matching
					// UndoBeginRecordChanges.
					if (model != null && model.IsUndoActive())
					{
						model.UndoBeginRecordChanges(Cyvovo.Novapoint.Properties.ConfigurationResources.Rename);
						doUndo = true;
					}
					// The finally block closes the undo record even if setting Name throws, so
					// recording is not left open.
					try
					{
						feature.Name = value;
					}
					finally
					{
						if (doUndo)
						{
							model.UndoEndRecordChanges();
						}
					}
				}
			}
		}

		public override string ToolTip
		{
			get
			{
				// Chooses the tooltip builder from Tag's runtime type. Any other type gets an
				// empty tooltip.
				var quadriFeature = Tag as QuadriFeatureItem;
				if (quadriFeature != null)
					return GetToolTip(quadriFeature);

				var quadriNetElement = Tag as QuadriNetElementItem;
				if (quadriNetElement != null)
					return GetToolTip(quadriNetElement);

				return string.Empty;
			}
		}

		/// <summary>
		/// Builds the feature tooltip from its name, a blank line, its type and ID, then any task
		/// lines, then validation messages when the feature is dirty. A feature that is no longer
		/// alive gives an empty string.
		/// </summary>
		private string GetToolTip(QuadriFeatureItem feature)
		{
			if (!feature.IsAlive)
				return string.Empty;

			var sb = new System.Text.StringBuilder();
			sb.AppendLine(feature.ToString());
			sb.AppendLine();
			sb.AppendLine($"{Resources.FeatureItem_ToolTip_Type}: {feature.FeatureTypeName}");
			sb.AppendFormat("{0}: {1}", Resources.FeatureItem_ToolTip_ID, feature.FeatureId);

			var model = ((QuadriBase)feature).Model;
			if (model != null)
			{
				var tasks = model.TaskTree.GetTaskDefinitions(feature.FeatureId);
				if (tasks != null && tasks.Count > 0)
				{
					sb.AppendLine();
					// Duplicate task definitions are collapsed first. For example, the list [A, A]
					// gives one distinct entry and prints "Task: A" on one line. Two or more
					// distinct tasks print the plural header, then each task indented four spaces.
					var hs = new HashSet<QuadriTaskDefinition>(tasks);
					if (hs.Count == 1)
					{
						sb.AppendFormat("{0}: {1}", Resources.FeatureItem_ToolTip_Task_Singular, hs.First());
					}
					else
					{
						sb.Append(Resources.FeatureItem_ToolTip_Tasks_Plural);
						foreach (var task in hs)
						{
							sb.AppendLine();
							sb.AppendFormat("    {0}", task);
						}
					}
				}
			}

			// Validation runs only for dirty features. Messages are listed only when the status is
			// anything other than Valid.
			if (feature.IsDirty)
			{
				var msgs = new List<ValidationResult>();
				var status = feature.ValidateFeature(msgs, false, false);
				if (status != ValidationStatus.Valid)
				{
					foreach (var msg in msgs)
					{
						// The header lines mean sb is never empty here, so every message is
						// preceded by a blank-line gap.
						if (sb.Length > 0)
						{
							sb.AppendLine();
							sb.AppendLine();
						}

						sb.Append(msg);
						var detailedText = msg.DetailedText;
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

		/// <summary>
		/// Follows the feature tooltip layout but has no type line. Tasks and validation use the
		/// network element's own ID and validator.
		/// </summary>
		private string GetToolTip(QuadriNetElementItem netElement)
		{
			if (!netElement.IsAlive)
				return string.Empty;

			var sb = new System.Text.StringBuilder();
			sb.AppendLine(netElement.ToString());
			sb.AppendLine();
			sb.AppendFormat("{0}: {1}", Resources.FeatureItem_ToolTip_ID, netElement.NetElementId);

			var model = ((QuadriBase)netElement).Model;
			if (model != null)
			{
				var tasks = model.TaskTree.GetTaskDefinitionsFromNetElement(netElement.NetElementId);
				if (tasks != null && tasks.Count > 0)
				{
					sb.AppendLine();
					var hs = new HashSet<QuadriTaskDefinition>(tasks);
					if (hs.Count == 1)
					{
						sb.AppendFormat("{0}: {1}", Resources.FeatureItem_ToolTip_Task_Singular, hs.First());
					}
					else
					{
						sb.Append(Resources.FeatureItem_ToolTip_Tasks_Plural);
						foreach (var task in hs)
						{
							sb.AppendLine();
							sb.AppendFormat("    {0}", task);
						}
					}
				}
			}

			if (netElement.IsDirty)
			{
				var msgs = new List<ValidationResult>();
				var status = netElement.ValidateNetElement(msgs, false, false);
				if (status != ValidationStatus.Valid)
				{
					foreach (var msg in msgs)
					{
						if (sb.Length > 0)
						{
							sb.AppendLine();
							sb.AppendLine();
						}

						sb.Append(msg);
						var detailedText = msg.DetailedText;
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

		/// <summary>
		/// Reference link parts sort by their part number. Network elements are ranked by server
		/// state and then by type: new links 1, other new elements 2, modified 3/4, all other
		/// states 5/6. For example, a modified non-link element gets 4. Everything else gets 0.
		/// </summary>
		public override int SortKey
		{
			get
			{
				if (Tag is QuadriRefLinkPart refLinkPart)
				{
					return refLinkPart.RefLinkPartNumber;
				}

				if (Tag is QuadriNetElementItem netElement)
				{
					switch (netElement.NetElementState)
					{
						case QuadriItemServerState.New:
							return netElement.NetElementType == QuadriNetElementItemType.Link ? 1 : 2;
						case QuadriItemServerState.Modified:
							return netElement.NetElementType == QuadriNetElementItemType.Link ? 3 : 4;
						default:
							return netElement.NetElementType == QuadriNetElementItemType.Link ? 5 : 6;
					}
				}

				return 0;
			}
		}

		/// <summary>
		/// Gives a suffix only for a feature shown under another ObjectItemNode, to mark how it
		/// relates to that parent. Composite, aggregation-has-parent, association and
		/// aggregation-has-child lists are checked in that order, and the first list containing the
		/// parent's Tag wins. If the parent is in both the composite and association lists, the
		/// result is "(C)". No match gives an empty string.
		/// </summary>
		public override string ExtraText
		{
			get
			{
				if (!(m_ObjectItem is QuadriFeatureItem feature))
					return "";

				if (Parent is ObjectItemNode)
				{
					var parents = feature.GetAssociationParents(QuadriAffiliationType.Composite);
					if (parents != null && parents.Count > 0)
					{
						for (var i = 0; i < parents.Count; i++)
						{
							if (Parent.Tag.Equals(parents.GetItemFromIndex(i)))
								return "(C)";
						}
					}
					parents = feature.GetAssociationParents(QuadriAffiliationType.AggregationHasParent);
					if (parents != null && parents.Count > 0)
					{
						for (var i = 0; i < parents.Count; i++)
						{
							if (Parent.Tag.Equals(parents.GetItemFromIndex(i)))
								return "(AG)";
						}
					}
					parents = feature.GetAssociationParents(QuadriAffiliationType.Association);
					if (parents != null && parents.Count > 0)
					{
						for (var i = 0; i < parents.Count; i++)
						{
							if (Parent.Tag.Equals(parents.GetItemFromIndex(i)))
								return "(AS)";
						}
					}
					parents = feature.GetAssociationParents(QuadriAffiliationType.AggregationHasChild);
					if (parents != null && parents.Count > 0)
					{
						for (var i = 0; i < parents.Count; i++)
						{
							if (Parent.Tag.Equals(parents.GetItemFromIndex(i)))
								return "(AF)";
						}
					}
				}

				return "";
			}
		}

		public override ChildSortType ChildrenSortType => ChildSortType.Alphabetically;

		public override RenderHint RenderHint => RenderHint.Default;

		/// <summary>
		/// Renaming is allowed only for a live, writable feature whose version is in the designed
		/// state and which belongs to the active model.
		/// </summary>
		public override bool CanRename()
		{
			var feature = Tag as QuadriFeatureItem;
			return feature != null && feature.IsAlive && !feature.ReadOnly && feature.IsFeatureVersionDesigned() && ((QuadriBase)feature).Model == Cyvovo.Core.Application.ApplicationBase.DataManager.ActiveModel;
		}
		public override void RegisterImages()
		{
			// nothing to do - we register all our image keys at node creation
		}

		public override string ImageKey
		{
			get
			{
				// A missing or dead object gets no icon at all.
				if (m_ObjectItem == null || !m_ObjectItem.IsAlive)
					return string.Empty;

				if (m_ObjectItem is QuadriFeatureItem feature)
				{
					// A dirty feature shows the error icon. If the feature is read-only, the
					// MarkDirtyObjectsIfReadOnly setting decides whether its dirty state is shown.
					return GetImageKeyForFeature(feature.FeatureState, feature.IsDirty && (!feature.ReadOnly || Settings.Default.MarkDirtyObjectsIfReadOnly));
				}

				if (m_ObjectItem is QuadriNetElementItem netEl)
				{
                    if (netEl is QuadriRefLink link)
                    {
                        // if link detail level (topology level in kernel) is 0 or less use the simple link marker image otherwise use the detailed one
                        return (link.TopologyLevel > 0) ? IkNetworksDetailedLink : IkNetworksLink;
                    }
					
                    // Network elements that are not reference links show the link icon only when
                    // their type is Link, and the node icon otherwise.
                    return netEl.NetElementType == QuadriNetElementItemType.Link ? IkNetworksLink : IkNetworksNode;
				}

				// Objects that are neither features nor network elements fall through to the
				// link-part icon or the default feature icon.
				return m_ObjectItem is QuadriRefLinkPart ? IkNetworksLinkPart : IkFeatureDefault;
			}
		}

		public override string SecondaryImageKey
		{
			get
			{
				// Each object type supplies its own server-state property to the shared badge
				// mapping. Dead objects get no badge.
				if (m_ObjectItem is QuadriFeatureItem feature && feature.IsAlive)
					return GetSecondaryImageKeyForObject(feature.FeatureState);

				if (m_ObjectItem is QuadriNetElementItem netElement && netElement.IsAlive)
					return GetSecondaryImageKeyForObject(netElement.NetElementState);

				if (m_ObjectItem is QuadriRefLinkPart refLinkPart && refLinkPart.IsAlive)
					return GetSecondaryImageKeyForObject(refLinkPart.ServerState);

				return string.Empty;
			}
		}

		/// <summary>
		/// Only leaf nodes (those with no children) offer a default action.
		/// </summary>
		protected override bool SupportsDefaultAction => !HasChildren;

		/// <summary>
		/// Maps a server state to a badge key. States not listed, such as NotInitialized, give an
		/// empty key.
		/// </summary>
		private string GetSecondaryImageKeyForObject(QuadriItemServerState state)
		{
			string imageKey;
			switch (state)
			{
				case QuadriItemServerState.New:
					imageKey = IkFeatureNew;
					break;
				case QuadriItemServerState.Modified:
					imageKey = IkFeatureModified;
					break;
				case QuadriItemServerState.FromServer:
					imageKey = IkFeatureDefaultServer;
					break;
				case QuadriItemServerState.NotModified:
					imageKey = IkFeatureDefault;
					break;
				case QuadriItemServerState.ReadOnlyItem:
					imageKey = IkFeatureReadOnly;
					break;
				default:
					imageKey = string.Empty;
					break;
			}

			// The inactive ending is added only to a non-empty key, so "no badge" stays empty.
			if (!string.IsNullOrEmpty(imageKey) && !IsPartOfActiveModel)
				imageKey += NodeBase.InactiveImageKeyEnding;

			return imageKey;
		}

		/// <summary>
		/// True only for a QuadriBaseObjectItem whose model is the application's active model. Any
		/// other object type counts as inactive.
		/// </summary>
		private bool IsPartOfActiveModel
		{
			get
			{
				var obj = m_ObjectItem as QuadriBaseObjectItem;
				return obj != null && ((QuadriBase)obj).Model == Cyvovo.Core.Application.ApplicationBase.DataManager.ActiveModel;
			}
		}
		/// <summary>
		/// A dirty flag gives the error key. Every server state, including NotModified and
		/// NotInitialized, currently gives the default key. The result then receives the inactive
		/// ending outside the active model.
		/// </summary>
		private string GetImageKeyForFeature(QuadriItemServerState serverState, bool isDirty)
		{
			string imageKey;
			if (isDirty)
			{
				imageKey = IkFeatureError;
			}
			else
			{
				switch (serverState)
				{
					case QuadriItemServerState.NotModified:
					case QuadriItemServerState.NotInitialized:
						imageKey = IkFeatureDefault;
						break;
					default:
						imageKey = IkFeatureDefault;
						break;
				}
			}

			if (!string.IsNullOrEmpty(imageKey) && !IsPartOfActiveModel)
				imageKey += NodeBase.InactiveImageKeyEnding;

			return imageKey;
		}

		/// <summary>
		/// Adds this node's overlays after the base class has added its own. Historic and
		/// historic-children are mutually exclusive: a version with an end date is historic. With
		/// no end date and, say, 3 versions, the node gets HistoricChildren instead. The outside
		/// overlay is independent of both.
		/// </summary>
		public override void UpdateOverlayImages(List<string> overlayImageKeys)
		{
			base.UpdateOverlayImages(overlayImageKeys);

			var feature = m_ObjectItem as QuadriFeatureItem;
			if (feature == null || !feature.IsAlive)
				return;

			var numberOfFeatureVersions = feature.NumberOfFeatureVersions;
			var featureVersionEndDate = feature.VersionEndDate;
			var hasFeatureVersionEndDate = featureVersionEndDate.HasValue;

			if (hasFeatureVersionEndDate)
			{
				overlayImageKeys.Add(IkFeatureOverlayHistoric);
			}
			if (!hasFeatureVersionEndDate && numberOfFeatureVersions > 1)
			{
				overlayImageKeys.Add(IkFeatureOverlayHistoricChildren);
			}

			if (feature.IsOutside)
			{
				overlayImageKeys.Add(IkFeatureOverlayOutside);
			}
		}

		private string GetText()
		{
			// With no wrapped object the label is empty rather than asking the name provider.
			return m_ObjectItem == null ? "" : ApplicationBase.Instance.ObjectInfoProvider.GetObjectName(m_ObjectItem);
		}

		private string m_text;

		private readonly IObjectItem m_ObjectItem;
	}
}
