/*
 * Presents a composite task definition as an explorer tree node whose children are nodes for its
 * sub task types, built lazily on the first GetChildren call. A null m_Children means the children
 * were never built, and the event handlers, AddChild, ShouldRefreshChildren and RefreshChildren
 * all do nothing in that case. Once built, the children are kept in step two ways:
 * SubTaskTypeAdded and SubTaskTypeRemoved events from the definition add or remove single nodes,
 * and ShouldRefreshChildren compares the children's tags with SubTaskTypes so that RefreshChildren
 * can rebuild the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Core.UI.Utils;
using Cyvovo.Novapoint.Core;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
  public class QuadriCompositeTaskDefinitionNode : QuadriTaskDefinitionNode
  {
    public const string ImageSummaryTask = "SummaryTask";

    /// <summary>
    /// Tag must be a QuadriCompositeTaskDefinition, because RegisterEvents reads it through a cast
    /// that throws on any other non-null type.
    /// </summary>
    public QuadriCompositeTaskDefinitionNode(Object tag, TreeListBase owner)
      : base(tag, owner)
    {
      // Subscribing in the constructor means sub task changes made after the node exists reach it.
      this.RegisterEvents();
    }

    protected override void Dispose(bool disposing)
    {
      // Unsubscribing drops the delegates the definition holds to this node, so a disposed node no
      // longer reacts to sub task changes.
      this.UnRegisterEvents();
      base.Dispose(disposing);
    }

    public QuadriCompositeTaskDefinition CompositeTaskDefinition
    {
      get { return (QuadriCompositeTaskDefinition) this.Tag; }
    }

    #region CompletionStateInitialization

    /// <summary>
    /// Runs once for this type, before its first use, so the image and the actions are registered
    /// once and shared by all instances.
    /// </summary>
    static QuadriCompositeTaskDefinitionNode()
    {
      RegisterTaskDefinitionImages();

      // The key check keeps a second registration from adding the same key again; NotifyImageAdded
      // is called only when this constructor actually added the image.
      if (!ExplorerViewNodeBase.Images.Keys.Contains(ImageSummaryTask))
      {
        BaseSvgImageHelper svgImageHelper = BaseSvgImageHelper.Create();
        ExplorerViewNodeBase.Images.Add(ImageSummaryTask
                                        , svgImageHelper.ConvertSvgToBitmap_FromResource("ExplorerTaskProcess_svg"
                                                                                         , ConfigurationResources.ExplorerTaskProcess_svg
                                                                                         , ExplorerViewNodeBase.s_ImageSize.Width
                                                                                         , ExplorerViewNodeBase.s_ImageSize.Height));
        ExplorerViewNodeBase.NotifyImageAdded();
      }

      var type = typeof(QuadriCompositeTaskDefinitionNode);
      // Passes this node type so that the actions registered by the base class also apply to
      // composite nodes.
      QuadriTaskDefinitionNode.RegisterActions(type);
    }

    #endregion CompletionStateInitialization

    #region EventHandling

    protected void RegisterEvents()
    {
      // Task tree events
      this.CompositeTaskDefinition.SubTaskTypeAdded += this.CompositeTaskDefinition_SubTaskTypeAdded;
      this.CompositeTaskDefinition.SubTaskTypeRemoved += this.CompositeTaskDefinition_SubTaskTypeRemoved;
    }

    protected void UnRegisterEvents()
    {
      // Task tree events
      this.CompositeTaskDefinition.SubTaskTypeAdded -= this.CompositeTaskDefinition_SubTaskTypeAdded;
      this.CompositeTaskDefinition.SubTaskTypeRemoved -= this.CompositeTaskDefinition_SubTaskTypeRemoved;
    }

    void CompositeTaskDefinition_SubTaskTypeRemoved(Object sender, QuadriTaskTypeEventArgs e)
    {
      // Unbuilt children need no update, because GetChildren later builds them from the current
      // SubTaskTypes.
      if (this.m_Children == null)
        return;
      ITaskFolder taskFolder = sender as ITaskFolder;
      ITaskType taskType = e.AffectedTaskType;
      // Events raised by a sender that is not an ITaskFolder, or that carry no task type, are
      // ignored.
      if (taskFolder != null && taskType != null)
      {
        ExplorerViewNodeBase nodeToRemove = null;
        // Only the first child whose Tag equals the removed type is taken out; if none matches,
        // nothing changes.
        foreach (ExplorerViewNodeBase childNode in this.m_Children)
        {
          if (childNode.Tag.Equals(taskType))
          {
            nodeToRemove = childNode;
            break;
          }
        }

        if (nodeToRemove != null)
        {
          this.m_Children.Remove(nodeToRemove);
          this.InvalidateInstanceCount();
          this.NotifyPropertyChanged();
          base.RemoveChild(nodeToRemove);
        }
      }
    }

    /// <summary>
    /// The node expands when the filter's TaskTypes list holds this node's TaskTypeID.
    /// </summary>
    public override bool ShouldExpand(TreeListNodeFilter filter)
    {
      return filter.TaskTypes.Contains(base.TaskType.TaskTypeID);
    }

    void CompositeTaskDefinition_SubTaskTypeAdded(Object sender, QuadriTaskTypeEventArgs e)
    {
      ITaskFolder taskFolder = sender as ITaskFolder;
      ITaskType taskType = e.AffectedTaskType;
      // AddChild returns early when the children are unbuilt, but the count is still invalidated
      // and a property change still raised.
      if (taskFolder != null && taskType != null)
      {
        this.AddChild(taskType);
        this.InvalidateInstanceCount();
        this.NotifyPropertyChanged();
      }
    }

    #endregion EventHandling

    /// <summary>
    /// Gets the image key that this node will use.
    /// </summary>
    public override string ImageKey
    {
      get
      {
        // The virtual root folder shows the summary task icon, and every other node keeps the base
        // image.
        if (this.IsVirtualRootFolder)
          return ImageSummaryTask;
        return base.ImageKey;
      }
    }

    /// <summary>
    /// Children that were never built are left to GetChildren, which builds them from the current
    /// sub task types. The node type is chosen from most specific to least: composite before plain
    /// definition, and plain definition before task type.
    /// </summary>
    public override void AddChild(object child)
    {
      // With no children built, the new child is dropped here and picked up later by
      // InitializeChildren.
      if (this.m_Children == null)
      {
        return;
      }
      // The first matching type check wins, so folders are tested before any kind of definition.
      if (child is QuadriTaskFolder)
      {
        QuadriTaskFolderNode aChildNode = new QuadriTaskFolderNode(child
                                                                   , this.Owner);
        if (!this.m_Children.Contains(aChildNode))
          this.m_Children.Add(aChildNode);
      }
      else if (child is QuadriCompositeTaskDefinition)
      {
        QuadriCompositeTaskDefinitionNode aChildNode = new QuadriCompositeTaskDefinitionNode(child
                                                                                             , this.Owner);
        if (!this.m_Children.Contains(aChildNode))
          this.m_Children.Add(aChildNode);
      }
      else if (child is QuadriTaskDefinition)
      {
        QuadriTaskDefinitionNode aChildNode = new QuadriTaskDefinitionNode(child
                                                                           , this.Owner);
        if (!this.m_Children.Contains(aChildNode))
          this.m_Children.Add(aChildNode);
      }
      else if (child is QuadriTaskType)
      {
        QuadriTaskTypeNode aChildNode = new QuadriTaskTypeNode(child
                                                               , this.Owner);
        if (!this.m_Children.Contains(aChildNode))
          this.m_Children.Add(aChildNode);
      }
    }

    public override string DisplayText
    {
      get
      {
        // A local root definition, with no parent folder and not from the server, shows the fixed
        // resource name instead of its own Name.
        if ( this.CompositeTaskDefinition.ParentFolder == null && !IsFromServer)
          return Resources.Node_TasksName;

        return this.CompositeTaskDefinition.Name;
      }
      set
      {
        // Renames of that local root are ignored, so its label stays the resource name.
        if (this.CompositeTaskDefinition.ParentFolder != null || IsFromServer)
          this.CompositeTaskDefinition.Name = value;
      }
    }

    public override bool AutoExpand
    {
      // Only a definition with no parent folder expands on its own.
      get { return this.CompositeTaskDefinition.ParentFolder == null; }
    }

    public override bool ShouldRefreshChildren()
    {
      if (this.m_Children == null)
        return false;
      // A child marked dirty forces a refresh without the tag comparison below.
      if (this.HasDirtyChildren)
        return true;

      HashSet<ITaskType> subTaskTypes = new HashSet<ITaskType>();

      foreach (ExplorerViewNodeBase childNode in this.m_Children)
      {
        if (childNode is QuadriResultFeaturesNode) // Quickfix to handle pre-0.5.0-beta custom node results
          return true;
        if (childNode is QuadriResultNetElementsNode) // Quickfix to handle pre-0.5.0-beta custom node results
          return true;
        // Children whose tag is not an ITaskType are left out of the comparison.
        if (childNode.Tag is ITaskType childTaskType)
          subTaskTypes.Add(childTaskType);
      }

      // Example: two children tagged A and B against three sub task types gives 2 against 3, so a
      // refresh is needed.
      if (this.CompositeTaskDefinition.SubTaskTypeCount != subTaskTypes.Count)
        return true;

      // Example: children {A, B} against SubTaskTypes [A, C] have equal counts, but C is not in
      // the set, so this returns true; each match is removed so that leftovers can be found.
      foreach (ITaskType subTaskType in this.CompositeTaskDefinition.SubTaskTypes)
      {
        if (!subTaskTypes.Contains(subTaskType))
          return true;
        subTaskTypes.Remove(subTaskType);
      }

      // Any entry left over is a child tag that SubTaskTypes no longer lists.
      return subTaskTypes.Count != 0;
    }

    public override void RefreshChildren()
    {
      if (this.m_Children == null)
        return;

      // Each child is detached through the base class before the list is emptied.
      foreach (ExplorerViewNodeBase childnode in this.m_Children)
      {
        base.RemoveChild(childnode);
      }
      // Clearing first matters, because InitializeChildren adds nodes without checking for ones
      // already present.
      this.m_Children.Clear();
      this.InitializeChildren();

      // Rebuilding from SubTaskTypes makes the children current, so the dirty flag is reset and
      // the cached count dropped.
      this.HasDirtyChildren = false;
      this.InvalidateInstanceCount();
    }

    protected override void InitializeChildren()
    {
      if (this.CompositeTaskDefinition != null &&
          this.CompositeTaskDefinition.SubTaskTypes != null)
      {
        // Unlike AddChild, there is no duplicate check here; a sub task type listed twice gets two
        // nodes.
        foreach (ITaskType childTasktype in this.CompositeTaskDefinition.SubTaskTypes)
        {
          if (childTasktype is QuadriTaskFolder)
          {
            QuadriTaskFolderNode aChildNode = new QuadriTaskFolderNode(childTasktype
                                                                       , this.Owner);
            this.m_Children.Add(aChildNode);
          }
          else if (childTasktype is QuadriCompositeTaskDefinition)
          {
            QuadriCompositeTaskDefinitionNode aChildNode = new QuadriCompositeTaskDefinitionNode(childTasktype
                                                                                                 , this.Owner);
            this.m_Children.Add(aChildNode);
          }
          else if (childTasktype is QuadriTaskDefinition)
          {
            QuadriTaskDefinitionNode aChildNode = new QuadriTaskDefinitionNode(childTasktype
                                                                               , this.Owner);
            this.m_Children.Add(aChildNode);
          }
          else if (childTasktype is QuadriTaskType)
          {
            QuadriTaskTypeNode aChildNode = new QuadriTaskTypeNode(childTasktype
                                                                   , this.Owner);
            this.m_Children.Add(aChildNode);
          }
        }
      }
      // The base class runs last, so anything it adds comes after the sub task type nodes.
      base.InitializeChildren();
    }

    public override System.ComponentModel.BindingList<ExplorerViewNodeBase> GetChildren()
    {
      // The first call creates the list and fills it; later calls return the same list, which the
      // event handlers keep updated.
      if (this.m_Children == null)
      {
        this.m_Children = new System.ComponentModel.BindingList<ExplorerViewNodeBase>();
        this.InitializeChildren();
      }
      return this.m_Children;
    }
  }
}
