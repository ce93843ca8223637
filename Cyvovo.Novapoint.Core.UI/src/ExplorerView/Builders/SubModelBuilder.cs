/*
 * Wraps a single QuadriSubModel in a SubModelNode for the explorer tree and rejects every other
 * object.
 */
using System;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Builders
{
   /// <summary>
   /// Builds <see cref="QuadriSubModel"/> objects.
   /// </summary>
   public class SubModelBuilder : ExplorerNodeBuilderBase
   {
      public SubModelBuilder(ModelExplorerControl parent) : base(parent)
      {
      }

      #region Public Methods and Operators

      public override NodeBase Build(object obj, NodeFactory factory)
      {
         // Build relies on CanBuildObject, so the as cast below never gives null; other objects
         // get null and no node.
         if (CanBuildObject(obj))
         {
            return new SubModelNode(obj as Novapoint.Core.QuadriSubModel, ParentControl);
         }
         return null;
      }

      public override bool CanBuildObject(object obj)
      {
         // No search filter applies, so every sub model passed in gets a node.
         return (obj is Novapoint.Core.QuadriSubModel);
      }

      #endregion Public Methods and Operators

      #region Public Properties

      public override Type ObjectType
      {
         get
         {
            return typeof(Novapoint.Core.QuadriSubModel);
         }
      }

      #endregion Public Properties
   }
}
