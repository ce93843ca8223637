/*
 * Shows one feature type item as an explorer node whose children are QuadriFeatureItemNode objects
 * for the features the owner tree chooses to present. The children and a parallel list of their
 * hash codes are built together in RefreshChildren. AddChild uses that hash code list to skip
 * features already shown, and RemoveChild keeps the list in step. The instance count is cached,
 * with -1 meaning unknown; it is recomputed on the next Counter read after any add, remove,
 * refresh or change to the dirty flag. The icon switches to an error image while the project
 * reports dirty features for this type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Core.Application;
using Cyvovo.Core.UI.Utils;
using Cyvovo.Novapoint.Core;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
  public class QuadriFeatureTypeNode : ExplorerViewNodeBase
  {
    public const string ImageFeatureType = "FeatureType";
    public const string ImageFeatureTypeError = "FeatureTypeError";
    /// <summary>
    /// Sentinel for the cached count; real counts are never negative, so -1 cannot clash with one.
    /// </summary>
    private const int UnknownInstanceCount = -1;

    /// <summary>
    /// Holds the hash code of each child's feature item, in child order, and is created the first
    /// time RefreshChildren runs.
    /// </summary>
    protected List<int> m_ChildrenHashCodes;

    private int m_InstanceCount = UnknownInstanceCount;

    public QuadriFeatureTypeNode(Object tag, TreeListBase owner)
      : base(tag, owner)
    {
    }

    #region CompletionStateInitialization

    static QuadriFeatureTypeNode()
    {
      // The shared base images are registered before this type adds its own two keys.
      ExplorerViewNodeBase.RegisterImages();
      if (!ExplorerViewNodeBase.Images.Keys.Contains(ImageFeatureType))
      {
        BaseSvgImageHelper svgImageHelper = BaseSvgImageHelper.Create();
        ExplorerViewNodeBase.Images.Add(ImageFeatureType
                                        , svgImageHelper.ConvertSvgToBitmap_FromResource("ExplorerFeatureType_svg"
                                                                                         , ConfigurationResources.ExplorerFeatureType_svg
                                                                                         , ExplorerViewNodeBase.s_ImageSize.Width
                                                                                         , ExplorerViewNodeBase.s_ImageSize.Height));
      }
      if (!ExplorerViewNodeBase.Images.Keys.Contains(ImageFeatureTypeError))
      {
        BaseSvgImageHelper svgImageHelper = BaseSvgImageHelper.Create();
        ExplorerViewNodeBase.Images.Add(ImageFeatureTypeError
                                        , svgImageHelper.ConvertSvgToBitmap_FromResource("ExplorerFeatureTypeError_svg"
                                                                                         , ConfigurationResources.ExplorerFeatureTypeError_svg
                                                                                         , ExplorerViewNodeBase.s_ImageSize.Width
                                                                                         , ExplorerViewNodeBase.s_ImageSize.Height));
      }
      // Called on each run of this static constructor, even when both keys were already present.
      ExplorerViewNodeBase.NotifyImageAdded();

      RegisterActions();
    }

    #endregion CompletionStateInitialization

    public QuadriFeatureTypeItem FeatureType
    {
      get { return (QuadriFeatureTypeItem) this.Tag; }
    }

    public override String DisplayText
    {
      get { return this.FeatureType.Name; }
    }

    public override ChildSortType ChildrenSortType
    {
      get { return ChildSortType.Text; }
    }

    public override Boolean IsAlive()
    {
      return this.FeatureType.IsAlive;
    }

    public override int HashCode
    {
      // Taken from the feature type item, so nodes for the same item report the same value.
      get { return this.FeatureType.GetHashCode(); }
    }

    /// <summary>
    /// The null-conditional gives a null Id when Tag is null.
    /// </summary>
    public override int? Id { get => this.FeatureType?.FeatureTypeId; }

    /// <summary>
    /// Gets the number of feature instances of this feature type.
    /// </summary>
    public override int? Counter
    {
      get
      {
        // Example: after AddChild sets the cache to -1, the next read calls GetInstanceCount and
        // stores the result, and later reads reuse it.
        if (this.m_InstanceCount == UnknownInstanceCount)
          this.m_InstanceCount = this.GetInstanceCount();
        return this.m_InstanceCount;
      }
    }

    public override bool HasDirtyChildren
    {
      set
      {
        // Any change to the dirty flag also drops the cached count, so Counter recomputes it.
        base.HasDirtyChildren = value;
        this.InvalidateInstanceCount();
      }
      get
      {
        return base.HasDirtyChildren;
      }
    }

    private int GetInstanceCount()
    {
      // With developer info shown, the full InstanceCount is reported; otherwise
      // InstanceCountNonProxy is used.
      return (int) (Cyvovo.Novapoint.Novapoint.ShowDeveloperInfo ? this.FeatureType.InstanceCount : this.FeatureType.InstanceCountNonProxy);
    }

    public override void InvalidateInstanceCount()
    {
      this.m_InstanceCount = UnknownInstanceCount;
    }

    public override Boolean HasChildren()
    {
      // Assume that the clone of a QuadriFeatureTypeItem will have the same number
      // of children as the original item.

      QuadriFeatureSet fSet = this.Owner.GetFeaturesToPresent(this.FeatureType);
      // A null or empty feature set means the node has no children to show.
      return (fSet != null && fSet.Count > 0);
    }

    public override Boolean ShouldExpand(TreeListNodeFilter filter)
    {
      // Expands only when the filter includes features and lists this feature type's id.
      return (filter.IncludeFeatures && filter.FeatureTypes.Contains(this.FeatureType.FeatureTypeId));
    }

    public override Boolean ShouldCollapse(TreeListNodeFilter filter)
    {
      // Collapses whenever the filter excludes features, whatever feature types it lists.
      return !filter.IncludeFeatures;
    }

    public override void RefreshChildren()
    {
      if (this.m_Children == null)
        return;

      // The base RemoveChild is called rather than this class's override, so the hash code list is
      // not touched here; it is reset just below.
      foreach (ExplorerViewNodeBase childnode in this.m_Children)
      {
        base.RemoveChild(childnode);
      }
      while (this.m_Children.Count > 0)
      {
        this.m_Children.RemoveAt(0);
      }

      // This is where the hash code list is first created, and AddChild and RemoveChild rely on
      // it.
      if (m_ChildrenHashCodes != null)
        m_ChildrenHashCodes.Clear();
      else
        m_ChildrenHashCodes = new List<int>();

      this.InitializeChildren();

      this.HasDirtyChildren = false;
      this.InvalidateInstanceCount();
    }

    private void InitializeChildren()
    {
      QuadriFeatureSet fSet = this.Owner.GetFeaturesToPresent(this.FeatureType);
      if (fSet == null || fSet.Count == 0)
        return;

      // Example: with 500 features, 499 are added silently and only the final add below raises a
      // change event; with a single feature the loop does not run at all.
      m_Children.RaiseListChangedEvents = false; // Disable listchanged event to prevent massive redraws
      for (var i = 0; i < fSet.Count - 1; i++)
      {
        var fNI = fSet.GetItem(i);
        m_Children.Add(new QuadriFeatureItemNode(fNI, this.Owner));
        m_ChildrenHashCodes.Add(fNI.GetHashCode());
      }
      m_Children.RaiseListChangedEvents = true; // Re-enable listchanged

      // The last item is added after events are turned back on, so bound views get one change
      // notification for the whole batch.
      QuadriFeatureItem fNILast = fSet.GetItem(fSet.Count - 1);
      m_Children.Add(new QuadriFeatureItemNode(fNILast, this.Owner));
      m_ChildrenHashCodes.Add(fNILast.GetHashCode());
    }

    public override void AddChild(Object newItem)
    {
      if (newItem is QuadriFeatureItem)
      {
        // Duplicates are detected by hash code alone, so any item whose hash code is already
        // recorded is skipped.
        if (m_ChildrenHashCodes.Contains(newItem.GetHashCode()))
          return;

        var aChildNode = new QuadriFeatureItemNode(newItem, this.Owner);
        this.m_Children.Add(aChildNode);
        m_ChildrenHashCodes.Add(newItem.GetHashCode());
        // The feature count may have changed, so Counter recomputes it on its next read.
        this.InvalidateInstanceCount();
      }
    }

    public override void RemoveChild(ExplorerViewNodeBase removeItem)
    {
      // A node that is not among the children leaves the lists unchanged, but the cached count is
      // still invalidated.
      if (this.m_Children.Contains(removeItem))
      {
        this.m_Children.Remove(removeItem);
        var fni = removeItem.Tag as QuadriFeatureItem;
        // The tag is expected to be a QuadriFeatureItem; List.Remove drops only the first matching
        // hash code.
        m_ChildrenHashCodes.Remove(fni.GetHashCode());
        base.RemoveChild(removeItem);
      }
      this.InvalidateInstanceCount();
    }

    public override string ToolTip
    {
      get { return string.Empty; }
    }

    private static void RegisterActions()
    {
      // Opens the 3D window action for nodes of this type.
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureTypeNode)
                                            , ActionIdWindow3D);
      // Show in twoD
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureTypeNode)
                                            , ActionIdWindow2D);
      // HTML Report
      ExplorerViewNodeBase.RegisterActionId(typeof(QuadriFeatureTypeNode)
                                            , ActionIdWindowHTMLReport);
    }

    public override bool IsPartOfActiveModel
    {
      get
      {
        // True only when the item's model equals the data manager's current active model.
        return this.FeatureType.Model == ApplicationBase.DataManager.ActiveModel;
      }
    }

    public override string ImageKey
    {
      get
      {
        bool showReadOnly = !Cyvovo.Novapoint.Properties.Settings.Default.MarkDirtyObjectsIfReadOnly;
        // A feature type gets the error icon when the project reports it has dirty features.
        // Read-only dirty features are counted only when MarkDirtyObjectsIfReadOnly is on.
        bool hasError = this.FeatureType.Model.Project.GetFeatureTypesWithDirtyFeatures(showReadOnly).Contains(this.FeatureType.FeatureTypeId);

        // The project is queried on every read, so the icon follows its current dirty state
        // without any caching.
        return hasError ? ImageFeatureTypeError : ImageFeatureType;
      }
    }
  }
}
