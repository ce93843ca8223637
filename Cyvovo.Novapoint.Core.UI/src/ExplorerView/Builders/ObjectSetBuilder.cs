/*
 * Turns object sets into ObjectSetNode instances, except temporary ones, which CanBuildObject
 * rejects so that Build returns null for them.
 */
using System;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders;
using Cyvovo.Core.Model;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Builders
{
   /// <summary>
   /// Builds <see cref="IObjectSet"/> objects.
   /// </summary>
   public class ObjectSetBuilder : ExplorerNodeBuilderBase
   {
      public ObjectSetBuilder(ModelExplorerControl parent) : base(parent)
      {
      }
      #region Public Methods and Operators

      /// <summary>
      /// Returns null for anything CanBuildObject rejects; the factory argument is not consulted.
      /// </summary>
      public override NodeBase Build(object obj, NodeFactory factory)
      {
         if (CanBuildObject(obj))
         {
            return new ObjectSetNode(obj as IObjectSet, ParentControl);
         }
         return null;
      }

      public override bool CanBuildObject(object obj)
      {
         // Checked before the IObjectSet test so a TemporaryBaseObjectSet is rejected even if it
         // also implements IObjectSet; swapping the two checks would let temporary sets into the
         // tree.
         if (obj is TemporaryBaseObjectSet)
         {
            return false;
         }
         if (obj is IObjectSet)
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
            return typeof(IObjectSet);
         }
      }

      #endregion Public Properties
   }
}
