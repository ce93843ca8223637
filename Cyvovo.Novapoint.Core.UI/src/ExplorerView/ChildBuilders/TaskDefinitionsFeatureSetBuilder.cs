/*
 * Gives a task definition one child node holding the features of its last execution's result
 * query, run in memory through the data manager. No child is built when the definition has no last
 * execution, when result features are switched off in the explorer view, when the result query is
 * null, or when the run does not return a QuadriFeatureSet.
 */
using System;
using System.Collections.Generic;

using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
  public class TaskDefinitionsFeatureSetBuilder : NodeChildBuilderBase
  {
    public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
    {
      List<NodeBase> result = new List<NodeBase>();

      QuadriTaskDefinition taskDefinition = parent as QuadriTaskDefinition;
      if (taskDefinition == null || taskDefinition.LastExecution == null || !ModelExplorerView.ShowResultFeaturesFromTasks)
      {
        return result;
      }
      QuadriFeatureQuery queryFromLastExecution = taskDefinition.LastExecution.ResultQuery;

      if (queryFromLastExecution != null)
      {
        IObjectSet set = ApplicationBase.DataManager.RunQueryInMemory(queryFromLastExecution);

        if (set is QuadriFeatureSet)
        {
          NodeBase node = factory.Build(set as QuadriFeatureSet);
          if (node != null)
          {
            result.Add(node);
          }

        }
      }

      return result;
    }

    #region INodeChildBuilder implementation

    public override Type ParentType
    {
      get { return typeof(QuadriTaskDefinition); }
    }

    /// <summary>
    /// Answers without running the query, so it can return true while BuildAll returns nothing, for
    /// example when the result query is null.
    /// </summary>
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
  }
}
