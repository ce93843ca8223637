/*
 * Supplies the sub folder children of a task folder node and keeps them current. BuildAll and
 * HasChildren consider only sub task types that are QuadriTaskFolder and leave task definitions to
 * the sibling task definition child builder. While handlers are registered, folder additions and
 * removals are passed to Factory, which adds or tears down the matching child.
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
   public class TaskFoldersTaskFolderBuilder : NodeChildBuilderBase
   {
      #region Private Static Fields

      private static readonly ILog m_Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

      #endregion Private Static Fields

      #region Public Methods and Operators

      public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
      {
         List<NodeBase> buildNodes = new List<NodeBase>();

         // A parent that is not a folder gives an empty list, never null.
         ITaskFolder taskFolder = parent as ITaskFolder;
         if (taskFolder == null)
         {
            return buildNodes;
         }

         foreach (QuadriTaskFolder subTask in taskFolder.SubTaskTypes.OfType<QuadriTaskFolder>())
         {
            // Null results from the factory are dropped, so nested folders the factory declines do
            // not appear.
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

         // Answers from the model alone without building anything, so it may be true while
         // BuildAll yields nothing.
         return taskFolder.SubTaskTypes.OfType<QuadriTaskFolder>().Any();
      }

      #endregion Public Methods and Operators

      #region Methods

      protected override void RegisterParentEventHandlers(object parent)
      {
         // Base handlers are registered first; the two folder event handlers added here are
         // removed again by UnregisterParentEventHandlers, which must stay in step with this
         // method.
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
         if (taskFolder != null && taskType is QuadriTaskFolder)
         {
            Factory.BuildAndAddChild(taskFolder, taskType);
         }
      }

      private void TaskTypeRemoved(object sender, QuadriTaskTypeEventArgs e)
      {
         ITaskFolder taskFolder = sender as ITaskFolder;
         ITaskType taskType = e.AffectedTaskType;
         // Removal applies the same type filter as addition, so task definitions removed from the
         // folder are left to the other child builder.
         if (taskFolder != null && taskType is QuadriTaskFolder)
         {
            Factory.TearDownAndRemoveChild(taskFolder, taskType);
         }
      }

      #endregion Methods
   }
}
