/*
 * Groups a list of sub models under one SubModelFolderNode, building it only for a non-empty list.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Builders
{
   /// <summary>
   /// Builds a folder node for a non-empty list of <see cref="QuadriSubModel"/> objects.
   /// </summary>
   public class SubModelFolderBuilder : ExplorerNodeBuilderBase
   {
      public SubModelFolderBuilder(ModelExplorerControl parent) : base(parent)
      {
      }

      #region Public Methods and Operators

      public override NodeBase Build(object obj, NodeFactory factory)
      {
         if (CanBuildObject(obj))
         {
            return new SubModelFolderNode(obj as List<Novapoint.Core.QuadriSubModel>, ParentControl);
         }
         return null;
      }

      public override bool CanBuildObject(object obj)
      {
         // The as cast makes both a different type and a null argument give false, and a list with
         // 0 entries is refused too, so an empty folder never appears; only a List of
         // QuadriSubModel matches, not other collection types.
         List<Novapoint.Core.QuadriSubModel> list = obj as List<Novapoint.Core.QuadriSubModel>;
         return (list != null && list.Count > 0);
      }

      #endregion Public Methods and Operators

      #region Public Properties

      public override Type ObjectType
      {
         get
         {
            return typeof(List<Novapoint.Core.QuadriSubModel>);
         }
      }

      #endregion Public Properties
   }
}
