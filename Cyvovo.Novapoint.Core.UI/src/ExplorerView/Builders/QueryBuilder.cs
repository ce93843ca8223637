/*
 * Turns non-temporary queries into QueryNode instances and drops any query whose node reports no
 * instances.
 */
using System;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders;
using Cyvovo.Core.Model;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Builders
{
   /// <summary>
   /// Builds <see cref="IQuery"/> objects.
   /// </summary>
   public class QueryBuilder : ExplorerNodeBuilderBase
   {
      public QueryBuilder(ModelExplorerControl parent) : base(parent)
      {
      }

      #region Public Methods and Operators

      public override NodeBase Build(object obj, NodeFactory factory)
      {
         if (CanBuildObject(obj))
         {
            QueryNode node = new QueryNode(obj as IQuery, ParentControl);
            // A query with zero instances gets no node: the node that was already constructed is
            // disposed before it is discarded, and Build returns null, the same result as for a
            // rejected object.
            if (node.InstanceCount == 0) 
            {
              node.Dispose();
              node = null;  
            }
            return node;
         }
         return null;
      }

      public override bool CanBuildObject(object obj)
      {
        // Temporary model queries are not displayed
        if (obj is TemporaryModelQuery)
        {
          return false;
        }
        // TemporaryModelQuery is tested first, so it stays hidden even when it also implements
        // IQuery.
        return obj is IQuery;
      }

      #endregion Public Methods and Operators

      #region Public Properties

      public override Type ObjectType
      {
         get
         {
            return typeof(IQuery);
         }
      }

      #endregion Public Properties
   }
}
