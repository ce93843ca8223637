/*
 * Turns an UnloadedModelProxy into an UnloadedModelProxyNode for the explorer tree; any other
 * object gets null from Build.
 */
using System;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders;
using Cyvovo.Core.Model;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Builders
{
   /// <summary>
   /// Builds <see cref="UnloadedModelProxy"/> objects.
   /// </summary>
   public class UnloadedModelProxyBuilder : ExplorerNodeBuilderBase
   {
      public UnloadedModelProxyBuilder(ModelExplorerControl parent) : base(parent)
      {
      }
      #region Public Methods and Operators

      public override NodeBase Build(object obj, NodeFactory factory)
      {
         if (CanBuildObject(obj))
         {
            // The as cast cannot give null after CanBuildObject; the factory argument is not used.
            return new UnloadedModelProxyNode(obj as UnloadedModelProxy, ParentControl);
         }
         return null;
      }

      public override bool CanBuildObject(object obj)
      {
        // No filtering applies, so each proxy passed in is accepted regardless of any search.
        if (obj is UnloadedModelProxy)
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
            return typeof(UnloadedModelProxy);
         }
      }

      #endregion Public Properties
   }
}
