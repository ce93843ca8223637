/*
 * Lists one child node per execution of a task definition, in the order of its Executions
 * collection, and keeps that list current. When a definition is registered, the builder subscribes
 * to its ExecutionAdded and ExecutionRemoved events. The handlers add or tear down the matching
 * execution node under the definition through the factory, and unregistering detaches them again.
 */
using System;
using System.Collections.Generic;

using Cyvovo.Core.UI.VisualNodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
  public class TaskDefinitionsTaskExecutionBuilder : NodeChildBuilderBase
  {
    public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
    {
      List<NodeBase> result = new List<NodeBase>();

      QuadriTaskDefinition taskDefinition = parent as QuadriTaskDefinition;
      if (taskDefinition == null)
      {
        return result;
      }

      foreach (QuadriTaskExecution execution in taskDefinition.Executions)
      {
        NodeBase node = factory.Build(execution);
        if (node != null)
        {
          result.Add(node);
        }
      }

      return result;
    }

    #region INodeChildBuilder implementation

    public override Type ParentType
    {
      get { return typeof(QuadriTaskDefinition); }
    }

    public override bool HasChildren(object parent, NodeFactory factory)
    {
      QuadriTaskDefinition taskDefinition = parent as QuadriTaskDefinition;

      if (taskDefinition == null)
      {
        return false;
      }

      return taskDefinition.Executions.Count > 0;
    }

    #endregion
    /// <summary>
    /// Each delegate is created on first registration and reused for every definition, so the same
    /// instances are attached and later detached.
    /// </summary>
    private EventHandler<QuadriTaskExecutionEventArgs> m_TaskExecutionAddedHandler;
    private EventHandler<QuadriTaskExecutionEventArgs> m_TaskExecutionRemovedHandler;
    protected override void RegisterParentEventHandlers(object parent)
    {
      base.RegisterParentEventHandlers(parent);

      QuadriTaskDefinition taskDefinition = parent as QuadriTaskDefinition;
      // Parents that are not task definitions get only the base registration.
      if (taskDefinition == null)
      {
        return;
      }

      if (m_TaskExecutionAddedHandler == null)
      {
        m_TaskExecutionAddedHandler = new EventHandler<QuadriTaskExecutionEventArgs>(OnExecutionAdded);
      }
      if (m_TaskExecutionRemovedHandler == null)
      {
        m_TaskExecutionRemovedHandler = new EventHandler<QuadriTaskExecutionEventArgs>(OnExecutionRemoved);
      }
      taskDefinition.ExecutionAdded += m_TaskExecutionAddedHandler;
      taskDefinition.ExecutionRemoved += m_TaskExecutionRemovedHandler;
    }

    protected override void UnregisterParentEventHandlers(object parent)
    {
      base.UnregisterParentEventHandlers(parent);

      QuadriTaskDefinition taskDefinition = parent as QuadriTaskDefinition;
      if (taskDefinition == null)
      {
        return;
      }

      if (m_TaskExecutionAddedHandler != null)
      {
        taskDefinition.ExecutionAdded -= m_TaskExecutionAddedHandler;
      }

      if (m_TaskExecutionRemovedHandler != null)
      {
        taskDefinition.ExecutionRemoved -= m_TaskExecutionRemovedHandler;
      }
    }

    private void OnExecutionAdded(object sender, QuadriTaskExecutionEventArgs e)
    {
      // The event's sender is used as the parent key, so the new node goes under the definition
      // that raised the event.
      QuadriTaskDefinition taskDefinition = sender as QuadriTaskDefinition;
      QuadriTaskExecution taskExecution = e.AffectedTaskExecution;

      Factory.BuildAndAddChild(taskDefinition, taskExecution);
    }

    private void OnExecutionRemoved(object sender, QuadriTaskExecutionEventArgs e)
    {
      QuadriTaskDefinition taskDefinition = sender as QuadriTaskDefinition;
      QuadriTaskExecution taskExecution = e.AffectedTaskExecution;

      // Removes the node built for this execution from under its definition, mirroring
      // OnExecutionAdded.
      Factory.TearDownAndRemoveChild(taskDefinition, taskExecution);
    }
  }
}
