/*
 * Supplies the task definition children of a task folder node and keeps them current. BuildAll and
 * HasChildren look only at sub task types that are QuadriTaskDefinition, and folders among them
 * are left to the sibling folder child builder. While handlers are registered, additions to and
 * removals from the folder are forwarded to Factory, filtered to the same type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
   public class TaskFoldersTaskDefinitionBuilder : NodeChildBuilderBase
   {
      #region Private Static Fields

      private static readonly ILog m_Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

      #endregion Private Static Fields

      #region Public Methods and Operators

      public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
      {
         List<NodeBase> buildNodes = new List<NodeBase>();

         // A parent that is not an ITaskFolder yields an empty list, not null.
         ITaskFolder taskFolder = parent as ITaskFolder;
         if (taskFolder == null)
         {
            return buildNodes;
         }

         foreach (QuadriTaskDefinition subTask in taskFolder.SubTaskTypes.OfType<QuadriTaskDefinition>())
         {
            // Null results from the factory are skipped, so the list can be shorter than the
            // number of task definitions.
            NodeBase node = factory.Build(subTask);
            if (node != null)
            {
               buildNodes.Add(node);
            }
         }

         return buildNodes;
      }

      #endregion Public Methods and Operators

      #region Public Properties

      public override Type ParentType
      {
         get { return typeof(ITaskFolder); }
      }

      #endregion Public Properties

      #region Public Methods and Operators

      public override bool HasChildren(object parent, NodeFactory factory)
      {
         ITaskFolder taskFolder = parent as ITaskFolder;
         if (taskFolder == null)
         {
            return false;
         }

         // Only checks that a task definition exists, without building nodes, so it can be true
         // while BuildAll returns an empty list after nulls are dropped.
         return taskFolder.SubTaskTypes.OfType<QuadriTaskDefinition>().Any();
      }

      #endregion Public Methods and Operators

      #region Methods

      protected override void RegisterParentEventHandlers(object parent)
      {
         // The base registration runs first and the folder events are added on top;
         // UnregisterParentEventHandlers removes exactly the same two handlers, so none stays
         // attached.
         base.RegisterParentEventHandlers(parent);

         ITaskFolder taskFolder = parent as ITaskFolder;
         if (taskFolder != null)
         {
            taskFolder.SubTaskTypeAdded += TaskTypeAdded;
            taskFolder.SubTaskTypeRemoved += TaskTypeRemoved;
         }
      }

      protected override void UnregisterParentEventHandlers(object parent)
      {
         base.UnregisterParentEventHandlers(parent);

         ITaskFolder taskFolder = parent as ITaskFolder;
         if (taskFolder != null)
         {
            taskFolder.SubTaskTypeAdded -= TaskTypeAdded;
            taskFolder.SubTaskTypeRemoved -= TaskTypeRemoved;
         }
      }

      private void TaskTypeAdded(object sender, QuadriTaskTypeEventArgs e)
      {
         ITaskFolder taskFolder = sender as ITaskFolder;
         ITaskType taskType = e.AffectedTaskType;
         // Both checks are needed: the sender must be a folder to act as parent, and other task
         // types, such as folders, are ignored here.
         if (taskFolder != null && taskType is QuadriTaskDefinition)
         {
            Factory.BuildAndAddChild(taskFolder, taskType);
         }
      }

      private void TaskTypeRemoved(object sender, QuadriTaskTypeEventArgs e)
      {
         ITaskFolder taskFolder = sender as ITaskFolder;
         ITaskType taskType = e.AffectedTaskType;
         if (taskFolder != null && taskType is QuadriTaskDefinition)
         {
            Factory.TearDownAndRemoveChild(taskFolder, taskType);
         }
      }

      #endregion Methods
   }
}
