/*
 * Builds task definition nodes filtered by a search string and tracks which task the active tool
 * is editing, so that task's node can be flagged. A static image map is filled once and passed to
 * every node built. Each ActiveToolChanged event recomputes the edited task, and the EditingTask
 * setter clears the flag on the old task's node before setting it on the new one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Core.Model;
using Cyvovo.Core.Application;
using Cyvovo.Core.Tools;
using log4net;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Builders
{
   /// <summary>
   /// Builds <see cref="QuadriTaskDefinition"/> objects.
   /// </summary>
   public class TaskDefinitionBuilder : ExplorerNodeBuilderBase
   {
      string m_searchString = "";
      #region Fields

      private QuadriTaskDefinition m_EditingTask;
      /// <summary>
      /// Shared by all instances and filled once by the static constructor, so every
      /// TaskDefinitionNode receives the same map.
      /// </summary>
      private static readonly Dictionary<string, Image> m_KeyImageMap;

      #endregion Fields

      #region Constructors and Destructors

      static TaskDefinitionBuilder()
      {
         m_KeyImageMap = new Dictionary<string, Image>();

         RegisterImages();
      }

      public TaskDefinitionBuilder(ModelExplorerControl parent) : base(parent)
      {
         ApplicationBase.Instance.ToolManager.ActiveToolChanged += ToolManager_ActiveToolChanged;
      }

      #endregion Constructors and Destructors

      #region Methods

      private static void RegisterImages()
      {
         m_KeyImageMap.Add("Overlay_State_Upgrade_16", ConfigurationResources.Overlay_State_Upgrade_16);
      }

      void ToolManager_ActiveToolChanged(object sender, EventArgs e)
      {
         ToolManager tm = (ToolManager)sender;

         QuadriTaskDefinition newlyEditingTask = null;
         if (tm.ActiveTool != null)
         {
            // The active tool is tried first; the active comprehensive tool is used only if the
            // active tool is not an ITaskPerformer.
            ITaskPerformer task = tm.ActiveTool as ITaskPerformer ?? tm.ActiveComprehensiveTool as ITaskPerformer;
            // Only the EditTask verb counts; any other tool, or no active tool, sets the edited
            // task to null.
            if ((task != null) && (task.Verb == TaskPerformerVerb.EditTask))
            {
               newlyEditingTask = task.TaskBeingPerformed;
            }
         }
         EditingTask = newlyEditingTask;
      }

      #endregion Methods

      #region Public Methods and Operators

      public override NodeBase Build(object obj, NodeFactory factory)
      {
         if (CanBuildObject(obj))
         {
            return new TaskDefinitionNode(obj as QuadriTaskDefinition, m_KeyImageMap, ParentControl);
         }
         return null;
      }

      public override bool CanBuildObject(object obj)
      {
         // FilterHelper passes everything for an empty search; otherwise the task must be in the
         // active model and match by name, by sub types if it is a folder, or by result features.
         if (obj is QuadriTaskDefinition
             && (obj is QuadriTaskDefinition)
             && FilterHelper.MatchesSearchString(obj as QuadriTaskDefinition, m_searchString))
         {
            return true;
         }
         return false;
      }

      protected bool IsPartOfActiveModel(QuadriTaskDefinition td)
      {
         return (td.Model == ApplicationBase.DataManager.ActiveModel);
      }

      #endregion Public Methods and Operators

      #region Public Properties

      public override Type ObjectType
      {
         get
         {
            return typeof(QuadriTaskDefinition);
         }
      }

      #endregion Public Properties

      #region Properties

      private QuadriTaskDefinition EditingTask
      {
         get
         {
            return m_EditingTask;
         }

         set
         {
            // Example: switching from task A to task B clears IsEditing on A's node, then sets it
            // on B's; setting null only clears A, since SetEditingState skips a null task.
            if (value != m_EditingTask)
            {
               SetEditingState(false);

               m_EditingTask = value;

               SetEditingState(true);
            }
         }
      }

      #endregion Properties

      private void SetEditingState(bool newState)
      {
         if (m_EditingTask != null)
         {
            List<NodeBase> nodes = Factory.FindNodes(m_EditingTask);
            if (nodes != null)
            {
               ((nodes[0] as TaskDefinitionNode)).IsEditing = newState;
            }
         }
      }

      public void SearchString(string StringToSearchFor)
      {
         m_searchString = StringToSearchFor;
      }
   }
}
