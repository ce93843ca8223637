/*
 * Gives a task definition one result-features child, built by the factory from a tuple of the
 * definition and ResultFeaturesNodeType, when the explorer view shows result features and the
 * definition has a last execution. While any definition is registered, one shared ObjectsRemoved
 * handler on the data manager watches for removed features. For each tree node of a removed
 * feature, the handler climbs to the nearest ResultFeaturesNode. When that node sits under a
 * TaskDefinitionNode, it rebuilds the definition's result-features child.
 */
using System;
using System.Collections.Generic;

using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Builders;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
  public class TaskDefinitionsResultFeaturesBuilder : NodeChildBuilderBase
  {
    public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
    {
      List<NodeBase> result = new List<NodeBase>();

      QuadriTaskDefinition taskDefinition = parent as QuadriTaskDefinition;
      if (taskDefinition == null || taskDefinition.LastExecution == null || !ModelExplorerView.ShowResultFeaturesFromTasks)
      {
        return result;
      }

      Tuple<QuadriTaskDefinition, ExtraNodeType> wrappedResult =
        new Tuple<QuadriTaskDefinition, ExtraNodeType>(
            taskDefinition,
            ExtraNodeType.ResultFeaturesNodeType);

      NodeBase node = factory.Build(wrappedResult);
      if (node != null)
      {
        result.Add(node);
      }

      return result;
    }

    /// <summary>
    /// Counts registered parents so the data manager subscription is made once, on the first
    /// register, and dropped on the last unregister. Registering two definitions gives 2 with one
    /// subscription; unregistering one leaves 1 and keeps the subscription.
    /// </summary>
    private int m_RegisterCount = 0;
    protected override void RegisterParentEventHandlers(object parent)
    {
      base.RegisterParentEventHandlers(parent);

      if (m_RegisterCount == 0)
      {
        IDataManager dataManager = ApplicationBase.DataManager;
        dataManager.ObjectsRemoved += DataManager_ObjectsRemoved;
      }

      m_RegisterCount++;
    }

    protected override void UnregisterParentEventHandlers(object parent)
    {
      base.UnregisterParentEventHandlers(parent);

      m_RegisterCount--;

      if (m_RegisterCount == 0)
      {
        IDataManager dataManager = ApplicationBase.DataManager;
        dataManager.ObjectsRemoved -= DataManager_ObjectsRemoved;
      }
    }

    #region INodeChildBuilder implementation

    public override Type ParentType
    {
      get { return typeof(QuadriTaskDefinition); }
    }

    public override bool HasChildren(object parent, NodeFactory factory)
    {
      QuadriTaskDefinition taskDefinition = parent as QuadriTaskDefinition;

      if (taskDefinition == null || !ModelExplorerView.ShowResultFeaturesFromTasks)
      {
        return false;
      }

      return taskDefinition.Executions.Count > 0 && taskDefinition.HasSpecificResult;
    }

    #endregion

    private void DataManager_ObjectsRemoved(object sender, ObjectModelEventArgs e)
    {      

      foreach (IObjectBase affectedObject in e.ObjectCollection)
      {
        QuadriFeatureItem affectedFeature = affectedObject as QuadriFeatureItem;
        if (affectedFeature != null)
        {
          /* The handling queries can be null if the query is not being kept track of at the moment */
          List<NodeBase> handlingNodes = Factory.FindNodes(affectedFeature);

          if (handlingNodes != null)
          {
            // A node without a parent is skipped; the other entries are still handled.
            for (int i = 0; i < handlingNodes.Count; i++)
            {
              NodeBase parentNode = handlingNodes[i].Parent;
              if (parentNode == null)
              {
                continue;//weird bug HCONNMASET-3772
              }
              /*DDBGS - 17003 : After First round of Modifications Search Result Node is not getting refreshed*/

              NodeBase resultFeaturesNode = parentNode;
              // Climbs from the feature node's parent until a ResultFeaturesNode is found or the
              // root is passed, leaving null when the feature is not under result features.
              while (!(resultFeaturesNode is ResultFeaturesNode))
              {
                resultFeaturesNode = resultFeaturesNode.Parent;
                if (resultFeaturesNode == null)
                {
                  break;
                }
              }
              if (resultFeaturesNode != null)
              {
                // Only result nodes sitting directly under a task definition node are rebuilt,
                // using the definition taken from that node's tag.
                if (resultFeaturesNode is ResultFeaturesNode && resultFeaturesNode.Parent is TaskDefinitionNode)
                {
                  QuadriTaskDefinition taskDefinition = (resultFeaturesNode.Parent as TaskDefinitionNode).Tag as QuadriTaskDefinition;
                  Tuple<QuadriTaskDefinition, ExtraNodeType> wrappedResult =
                   new Tuple<QuadriTaskDefinition, ExtraNodeType>(
                       taskDefinition,
                       ExtraNodeType.ResultFeaturesNodeType);
                  // A feature with several nodes under the same result node causes one rebuild per
                  // node.
                  Factory.BuildAndReplaceChildType(taskDefinition, wrappedResult);
                }
              }

            }
          }
        }
      }

      
    }

    private void DataManager_ObjectsAdded(object sender, ObjectModelEventArgs e)
    {
      
    }
  }
}
