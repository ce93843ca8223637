/*
 * Builds TaskExecutionNode instances for executions whose text contains the search string,
 * ignoring case.
 */
using System;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Core.Model;
using Cyvovo.Core.Application;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Builders
{
   /// <summary>
   /// Builds <see cref="QuadriTaskExecution"/> objects.
   /// </summary>
   public class TaskExecutionBuilder : ExplorerNodeBuilderBase
   {
      public TaskExecutionBuilder(ModelExplorerControl parent) : base(parent)
      {
      }

      #region Public Methods and Operators

      public override NodeBase Build(object obj, NodeFactory factory)
      {
         if (CanBuildObject(obj))
         {
            return new TaskExecutionNode(obj as QuadriTaskExecution, ParentControl);
         }
         return null;
      }

      public override bool CanBuildObject(object obj)
      {
         if (obj is QuadriTaskExecution
             && (MatchesSearchString(obj as QuadriTaskExecution)))
         {
            return true;
         }
         return false;
      }

      #endregion Public Methods and Operators

      #region Public Properties

      public override Type ObjectType
      {
         get
         {
            return typeof(QuadriTaskExecution);
         }
      }

      #endregion Public Properties

      #region Fields

      /// <summary>
      /// Empty by default, so all executions pass until SearchString is called.
      /// </summary>
      string m_searchString = "";

      #endregion Fields

      #region Public Methods and Operators

      /// <summary>
      /// Stored as given; case is handled at match time by lowering both sides.
      /// </summary>
      public void SearchString(string StringToSearchFor)
      {
         m_searchString = StringToSearchFor;
      }

      #endregion Public Methods and Operators

      #region Methods

      bool MatchesSearchString(QuadriTaskExecution execution)
      {
         // An empty search matches every execution, since any string contains the empty string.
         // For example, search "Run" against "run 2" is true once both are lowered. Unlike task
         // definitions, no active-model check applies.
         return execution.ToString().ToLower().Contains(m_searchString.ToLower()); 
      }

      #endregion Methods
   }
}
