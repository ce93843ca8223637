/*
 * Turns a Binder into a BinderNode for the model explorer tree. CanBuildObject gates Build, so any
 * other object yields null, and ObjectType reports Binder as the handled type.
 */
using System;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Builders
{
   public class BinderBuilder : ExplorerNodeBuilderBase
   {
      public BinderBuilder(ModelExplorerControl parent) : base(parent)
      {
      }
      #region Public Methods and Operators

      public override NodeBase Build(object obj, NodeFactory factory)
      {
         if (CanBuildObject(obj))
         {
            // The as cast cannot give null here because CanBuildObject has already confirmed the
            // type; the factory argument is not used.
            return new BinderNode(obj as Binder, ParentControl);
         }
         return null;
      }

      public override bool CanBuildObject(object obj)
      {
         return (obj is Binder) ? true : false;
      }

      #endregion Public Methods and Operators

      #region Public Properties

      public override Type ObjectType
      {
         get
         {
            return typeof(Binder);
         }
      }

      #endregion Public Properties
   }
}
