/*
 * Shows a feature item as an explorer tree node. The static constructor adds the four feature
 * images to the shared image table and registers the context-menu actions for this node type.
 * Instance members read the wrapped feature to produce text, state, image keys, dirty and rename
 * flags. Children are built lazily from the feature's attributes, and only when the owner's view
 * settings show associations. Tooltips are built from the model's task tree and validation
 * results, then stored in the owner tree's tooltip cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.Selection;
using Cyvovo.Core.UI.Utils;
using Cyvovo.Novapoint.Core;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
  /// <summary>
  /// Non proxy FeatureItem
  /// </summary>
  public partial class QuadriFeatureItemNode : ExplorerViewNodeBase
  {
    /// <summary>
    /// Keys into the shared ExplorerViewNodeBase.Images table; ImageKey returns exactly one of
    /// these four, picked by the feature's state.
    /// </summary>
    public const string ImageFeatureDefault = "Feature_Default";
    public const string ImageFeatureHistoric = "Feature_Historic";
    public const string ImageFeatureVersions = "Feature_Versions";
    public const string ImageFeatureError = "Feature_Error";

    /// <summary>
    /// FeatureItem casts the tag directly, so the tag is expected to be a QuadriFeatureItem or
    /// null.
    /// </summary>
    public QuadriFeatureItemNode(Object tag, TreeListBase owner)
      : base(tag, owner)
    {

    }

    #region CompletionStateInitialization

    /// <summary>
    /// Runs once, before first use of this type. Unlike the composite task node, the four keys are
    /// added without a prior Contains check, so they must be registered only here.
    /// </summary>
    static QuadriFeatureItemNode()
    {
      ExplorerViewNodeBase.RegisterImages();
      var svgImageHelper = BaseSvgImageHelper.Create();
      // Every image is rasterized at the shared s_ImageSize so all node icons match.
      Image img = svgImageHelper.ConvertSvgToBitmap_FromResource("ExplorerFeatureInstance_svg"
                                                                 , ConfigurationResources.ExplorerFeatureInstance_svg
                                                                 , ExplorerViewNodeBase.s_ImageSize.Width
                                                                 , ExplorerViewNodeBase.s_ImageSize.Height);
      ExplorerViewNodeBase.Images.Add(ImageFeatureDefault, img);

      // Each overlay image is built from an ordered list of named SVG resources.
      Bitmap overlappingImages = ComposeBitmapFromSvgImages(new List<(string, string, byte[])>() {("Feature_Inactive", "ExplorerFeatureInstance_inactive_svg", ConfigurationResources.ExplorerFeatureInstance_inactive_svg), ("Historic", "ExplorerHistoric_svg", ConfigurationResources.ExplorerHistoric_svg)}, svgImageHelper);
      // The historic image starts from the inactive feature icon, while the versions image below
      // starts from the normal one.
      ExplorerViewNodeBase.Images.Add(ImageFeatureHistoric, overlappingImages);

      overlappingImages = ComposeBitmapFromSvgImages(new List<(string, string, byte[])>() {("Feature_Inactive", "ExplorerFeatureInstance_svg", ConfigurationResources.ExplorerFeatureInstance_svg), ("Versions", "ExplorerVersions_svg", ConfigurationResources.ExplorerVersions_svg)}, svgImageHelper);
      ExplorerViewNodeBase.Images.Add(ImageFeatureVersions, overlappingImages);

      // The error image is a single SVG with no overlay.
      ExplorerViewNodeBase.Images.Add(ImageFeatureError
                                      , svgImageHelper.ConvertSvgToBitmap_FromResource("ExplorerFeatureInstanceError_svg"
                                                                                       , ConfigurationResources.ExplorerFeatureInstanceError_svg
                                                                                       , ExplorerViewNodeBase.s_ImageSize.Width
                                                                                       , ExplorerViewNodeBase.s_ImageSize.Height));
      // One notification covers all four images added above.
      ExplorerViewNodeBase.NotifyImageAdded();

      RegisterActions();
    }

    #endregion CompletionStateInitialization

    /// <summary>
    /// A null tag yields null here, which the members below check for before using it.
    /// </summary>
    public QuadriFeatureItem FeatureItem
    {
      get { return (QuadriFeatureItem) this.Tag; }
    }

    /// <summary>
    /// The shown name comes from the application's ObjectInfoProvider, but the setter writes
    /// FeatureItem.Name directly. With no feature, the text is empty and renames are ignored.
    /// </summary>
    public override String DisplayText
    {
      get
      {
        if (this.FeatureItem == null)
          return "";
        ObjectInfoProvider infoProvider = Cyvovo.Core.Application.ApplicationBase.Instance.ObjectInfoProvider;
        return infoProvider.GetObjectName(this.FeatureItem);
      }
      set
      {
        if (this.FeatureItem != null)
        {
          FeatureItem.Name = value;
        }
      }
    }

    /// <summary>
    /// Children are ordered by sort key first, then by display text.
    /// </summary>
    public override ChildSortType ChildrenSortType
    {
      get
      {
        return ChildSortType.SortKeyThenText;
      }
    }

    /// <summary>
    /// Uses the feature's hash, so two nodes over the same feature give the same value.
    /// </summary>
    public override int HashCode
    {
      get { return this.FeatureItem.GetHashCode(); }
    }

    /// <summary>
    /// A node not in this list is ignored entirely, and the base removal is skipped for it.
    /// </summary>
    public override void RemoveChild(ExplorerViewNodeBase removeItem)
    {
      if (this.m_Children.Contains(removeItem))
      {
        this.m_Children.Remove(removeItem);
        base.RemoveChild(removeItem);
      }
    }

    /// <summary>
    /// A node without a feature counts as not alive.
    /// </summary>
    public override Boolean IsAlive()
    {
      if (this.FeatureItem != null)
        return this.FeatureItem.IsAlive;
      return false;
    }

    public override System.ComponentModel.BindingList<ExplorerViewNodeBase> GetChildren()
    {
      if (this.m_Children == null)
      {
        this.m_Children = new System.ComponentModel.BindingList<ExplorerViewNodeBase>();

        // With associations hidden, the empty list is cached, so later changes to that setting
        // have no effect until the children are reset.
        if (!this.Owner.ViewSettings.ShowAssociationsBetweenFeatures)
          return this.m_Children;

        // FeatureChildren is called for each attribute index from 0 to Count-1. With zero
        // attributes, the empty list is still cached.
        QuadriAttributeSet fiAttributes = this.FeatureItem.Attributes;
        // Each attribute adds the features it associates with as children.
        for (int i = 0; i < fiAttributes.Count; i++)
        {
          QuadriBaseAttribute attribute = fiAttributes.GetAttributeAt(i);
          this.FeatureChildren(attribute);
        }
      }
      return this.m_Children;
    }


    /// <summary>
    /// Gives the FeatureState enum value as text, or an empty string when there is no feature.
    /// </summary>
    public override string State
    {
      get
      {
        if (this.FeatureItem == null)
          return "";
        return this.FeatureItem.FeatureState.ToString();
      }
    }

    public override bool IsDirty
    {
      get
      {
        if (this.FeatureItem == null)
          return false;
        // Invalid features count as dirty, not just modified ones.
        return this.FeatureItem.IsDirty || this.FeatureItem.IsInvalid;
      }
    }

    /// <summary>
    /// The null-conditional gives a null Id when there is no feature.
    /// </summary>
    public override int? Id { get => this.FeatureItem?.FeatureId; }

    /// <summary>
    /// The pattern match makes this false for a null or non-feature tag, rather than throwing as
    /// the FeatureItem cast would.
    /// </summary>
    public override bool CanRename()
    {
      // Renaming requires a live, writable, version-designed feature that belongs to the active
      // model.
      return this.Tag is QuadriFeatureItem featureItem && featureItem.IsAlive &&
             !featureItem.ReadOnly && featureItem.IsFeatureVersionDesigned() &&
             featureItem.Model == ApplicationBase.DataManager.ActiveModel;
    }

    /// <summary>
    /// A non-feature tag gets an empty tooltip.
    /// </summary>
    public override String ToolTip
    {
      get
      {
        if (Tag is QuadriFeatureItem feature)
          return GetToolTip(feature);
        return String.Empty;
      }
    }

    /// <summary>
    /// A dead feature gets an empty tooltip and nothing is cached. Otherwise the text is the header
    /// (feature text, a blank line, type, ID), then the tasks, then validation messages.
    /// </summary>
    private string GetToolTip(QuadriFeatureItem feature)
    {
      if (!feature.IsAlive)
          return String.Empty;

      // A cached tooltip is used first. An empty cached message counts as a miss, so the tooltip
      // is rebuilt.
      if (Owner is VirtualExplorerTreeList tree)
      {
        string cachedMessage = tree.ToolTipCache.GetMessage(this);
        if (!String.IsNullOrEmpty(cachedMessage))
          return cachedMessage;
      }

      StringBuilder tooltipBuilder = new StringBuilder();
      tooltipBuilder.AppendLine(feature.ToString());
      tooltipBuilder.AppendLine();
      tooltipBuilder.AppendLine($"{Resources.FeatureItem_ToolTip_Type}: {feature.FeatureTypeName}");
      // AppendFormat adds no line break, so each later section starts with AppendLine to end the
      // ID line.
      tooltipBuilder.AppendFormat("{0}: {1}", Resources.FeatureItem_ToolTip_ID, feature.FeatureId);

      QuadriModel model = feature.Model;
      if (model != null)
      {
        // Tasks are looked up by feature ID in the model's task tree. A null or empty result
        // leaves the tooltip without a task section.
        List<QuadriTaskDefinition> taskDefinitions = model.TaskTree.GetTaskDefinitions(feature.FeatureId);
        if (taskDefinitions != null && taskDefinitions.Count > 0)
        {
          tooltipBuilder.AppendLine();
          // Duplicate task definitions for the feature are collapsed. Exactly one gives the
          // singular form. Otherwise each task is listed on its own indented line.
          HashSet<QuadriTaskDefinition> taskDefinitionsHashed = new HashSet<QuadriTaskDefinition>(taskDefinitions);

          // For example, [A, A] collapses to one entry and gives "Task: A". [A, B, A] gives the
          // plural header followed by two indented lines, A and B, in the set's enumeration order.
          if(taskDefinitionsHashed.Count == 1)
          {
            tooltipBuilder.Append($"{Resources.FeatureItem_ToolTip_Task_Singular}: {taskDefinitionsHashed.First()}");
          }
          else
          {
            tooltipBuilder.Append($"{Resources.FeatureItem_ToolTip_Tasks_Plural}");
            foreach (var taskDefinition in taskDefinitionsHashed)
            {
              tooltipBuilder.AppendLine();
              tooltipBuilder.Append($"    {taskDefinition}");
            }
          }
        }
      }

      if (feature.IsInvalid)
      {
        List<ValidationResult> validationResults = new List<ValidationResult>();
        // Validation runs only for invalid features, and its messages are appended only when it
        // returns a nonzero result.
        if (feature.ValidateFeature(validationResults,false,false) != 0)
        {
          foreach (var validationResult in validationResults)
          {
            // Each validation message is set off by a blank line. An optional detail line follows,
            // indented.
            if (tooltipBuilder.Length > 0)
            {
              // The header is always present by now, so each message is preceded by a line break
              // that ends the prior line, plus one blank line.
              tooltipBuilder.AppendLine();
              tooltipBuilder.AppendLine();
            }

            // The validation result is appended through its string form.
            tooltipBuilder.Append(validationResult);

            String detailedText = validationResult.DetailedText;
            if (!String.IsNullOrWhiteSpace(detailedText))
            {
              tooltipBuilder.AppendLine();
              tooltipBuilder.Append($"    {detailedText}");
            }
          }
        }
      }
      // The tooltip is cached even when no task or validation text was added.
      String tooltip = tooltipBuilder.ToString();
      // The finished tooltip is cached for this node, so later requests skip the model and
      // validation lookups.
      if (Owner is VirtualExplorerTreeList treeList)
        treeList.ToolTipCache.SetMessage(this, tooltip);
      return tooltip;
    }

    /// <summary>
    /// Registers the context-menu action ids for this node type in the order listed. "-" entries
    /// separate the groups.
    /// </summary>
    protected static void RegisterActions()
    {
      // Zoom to selection
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , "Cyvovo.Core.UI.Navigation.ZoomToSelection:ExplorerContextMenu"
                                            , true
                                            , true);
      // Show in 3D, using the action id constant from the base class.
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , ActionIdWindow3D
      );
      // Show in twoD
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , ActionIdWindow2D
      );
      // HTML Report
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , ActionIdWindowHTMLReport
      );
      // A "-" entry registers a menu separator.
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , "-"
      );
      // Rename
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.RenameTreeNode"
                                            , false
                                            , false
                                            , null);
      // Delete!
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , "Cyvovo.Core.UI.EditActions.Delete"
      );
      // Separates the edit group from the validation, task and property actions.
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , "-"
      );
      // Validate
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , "Cyvovo.Novapoint.BinderActions.ValidateFeature"
                                            , false
                                            , true
                                            , null);
      // Select corresponding tasks
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , "Cyvovo.Novapoint.BinderActions.SelectCorrespondingTasks"
                                            , false
                                            , false
                                            , null);
      // Properties
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , "Novapoint.Core.UI.PropertyPresentation.PropertyView.ShowProperties"
                                            , false
                                            , false
                                            , null);

      // Upgrade Alignment/Surface
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , "Cyvovo.Novapoint.TaskActions.UpgradeCorridorTask"
      );
      // Separates the upgrade action from the JSON view.
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , "-"
      );

      // Show as JSON
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , "Cyvovo.Novapoint.QuadriModelActions.ShowObjectAsJson"
                                            , false
                                            , false);

      // The remaining actions are registered only when developer info is shown, and only once per
      // type, because this runs from the static constructor.
      if (!Cyvovo.Novapoint.Novapoint.ShowDeveloperInfo)
        return;

      // Debug
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , "-"
      );
      // Breaking for debug purposes only!

      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugCreateAccessViolation"
                                            , false
                                            , false);
      // The developer-only actions continue with association and JSON editing entries.
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugCreateAssociation"
                                            , false
                                            , true);
      // Remove! for debug purposes only!
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , "Cyvovo.Novapoint.QuadriModelActions.DisconnectFeaturesFromNetElement"
      );

      // Edit as JSON
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , "Cyvovo.Novapoint.QuadriModelActions.EditGDTasksAsJson", false, false);
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureItemNode)
                                            , "Cyvovo.Novapoint.QuadriModelActions.EditDataSetAsJson", false, false);
    }

    /// <summary>
    /// Gets the image key that this node will use.
    /// </summary>
    public override string ImageKey
    {
      // Checks run in order, and the first match wins. For example, an invalid feature shows the
      // error image even if it is historic. A dirty read-only feature with the setting off falls
      // through. If it then has a VersionEndDate, it shows the historic image. With no end date
      // and 3 versions, it shows the versions image. With 1 version, it shows the default.
      get
      {
        // Invalid or dirty && not read only => error image
        if (this.FeatureItem == null)
          return ImageFeatureDefault;
        if (!this.FeatureItem.IsAlive)
          return ImageFeatureDefault;
        // Error takes precedence over historic, and historic over versions. A dirty read-only
        // feature counts as an error only when MarkDirtyObjectsIfReadOnly is on.
        if (this.FeatureItem.IsInvalid || (this.FeatureItem.IsDirty && (!this.FeatureItem.ReadOnly || Cyvovo.Novapoint.Properties.Settings.Default.MarkDirtyObjectsIfReadOnly)))
          return ImageFeatureError;
        if (this.FeatureItem.VersionEndDate.HasValue)
          return ImageFeatureHistoric;
        // The versions icon appears only when the feature has more than one version.
        if (this.FeatureItem.NumberOfFeatureVersions > 1)
          return ImageFeatureVersions;
        // OK
        return ImageFeatureDefault;
      }
    }

    /// <summary>
    /// The secondary key is mapped from the feature's state by the base helper. A missing or dead
    /// feature has no secondary image.
    /// </summary>
    public override String SecondaryImageKey
    {
      get
      {
        if (this.FeatureItem != null && this.FeatureItem.IsAlive)
        {
          return GetSecondaryImageKeyForObject(FeatureItem.FeatureState);
        }
        return null;
      }
    }

    /// <summary>
    /// Compares the feature's model with the active model, the same test that CanRename applies
    /// last.
    /// </summary>
    public override bool IsPartOfActiveModel
    {
      get
      {
        return this.FeatureItem.Model == ApplicationBase.DataManager.ActiveModel;
      }
    }
  }
}
