/*
 * Builds the children of a sub-model query node. For a feature query it makes one feature-type
 * node per feature type of the sub-model that has features; for a net element query it makes one
 * node per item of the sub-model's complete net element set. The query carries only a model id and
 * a sub-model GUID, so each build resolves the model through the application's data manager and
 * then the sub-model. Data manager events keep these nodes in step: removals recount feature-type
 * nodes, drop those that fall to zero and remove net element nodes, while additions invalidate
 * counts, add feature-type nodes not yet shown and add net element nodes. FindSubModelQuery links
 * an event's objects back to the query they belong under.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;
using log4net;


namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
  class SubModelQueryObjectBuilder : QueriesItemBuilderBase
  {
    public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
    {
      if (parent == null)
      {
        throw new ArgumentNullException("parent");
      }

      if (factory == null)
      {
        throw new ArgumentNullException("factory");
      }

      List<NodeBase> result = new List<NodeBase>();
      QuadriSubModelQuery query = parent as QuadriSubModelQuery;
      if (query == null)
      {
        return result;
      }

      // Both calls run, but each returns early unless the wrapped query is of its kind, so only
      // one of them adds nodes.
      BuildFeatures(query, factory, result);
      BuildNetElements(query, factory, result);
      return result;
    }

    private void BuildFeatures(QuadriSubModelQuery subModelQuery, NodeFactory factory, List<NodeBase> children)
    {
      if (!(subModelQuery.WrappedQuery is QuadriFeatureQuery))
      {
        return;
      }

      QuadriModel model = (QuadriModel)ApplicationBase.DataManager.FindModel(subModelQuery.ModelId);
      QuadriSubModel currentSubModel = model.Project.GetSubModel(subModelQuery.SubModelGuid);
      // just feature types which have instances so are not empty...
      foreach (QuadriFeatureTypeItem featureType in currentSubModel.FeatureTypes.Values)
      {
        if (currentSubModel.GetFeaturesByType(featureType.FeatureTypeId, true).Count != 0)
        {
          QuadriFeatureTypeNode node = factory.Build(featureType) as QuadriFeatureTypeNode;
          if (node != null)
          {
            children.Add(node);
            // SubModel is stored on the node so the removal handler can find this node's sub-model
            // feature query through FindSubModelQuery.
            node.SubModel = currentSubModel;
          }
        }
      }
    }

    private void BuildNetElements(QuadriSubModelQuery subModelQuery, NodeFactory factory, List<NodeBase> children)
    {
      if (!(subModelQuery.WrappedQuery is QuadriNetElementQuery))
      {
        return;
      }
      // this set is virtual, but complete!

      QuadriModel model = (QuadriModel)ApplicationBase.DataManager.FindModel(subModelQuery.ModelId);
      QuadriSubModel currentSubModel = model.Project.GetSubModel(subModelQuery.SubModelGuid);
      QuadriNetElementSet netElementSet = currentSubModel.GetCompleteNetElementSet();

      // Items are read by index from 0 to Count - 1; a null node from the factory is skipped.
      for (int i = 0; i < netElementSet.Count; i++)
      {
        QuadriNetElementItem item = netElementSet.GetItem(i);

        NodeBase newChild = factory.Build(item);
        if (newChild != null)
        {
          children.Add(newChild);
        }
      }
    }



    #region INodeChildBuilder

    public override Type ParentType
    {
      get { return typeof(QuadriSubModelQuery); }
    }

    #endregion

    public override bool CanHandleParent(object parent)
    {
      return base.CanHandleParent(parent) && (parent is QuadriSubModelQuery);
    }


    #region parameter FeatureItemTypes
    #region private handlers
    /// <summary>
    /// Overridden with an empty body, so batch updates trigger no work in this builder.
    /// </summary>
    protected override void DataManager_BatchUpdatesPerformed(object sender, ModelListEventArgs e)
    {
    }

    protected override void DataManager_ObjectsRemoved(object sender, ObjectModelEventArgs e)
    {
      // The returned models decide which feature-type nodes are recounted below.
      ICollection<QuadriModel> affectedModelCollection = QuadriFeatureQueryFeatureTypeBuilder.GetModelsOfFeatures(e.ObjectCollection);

      // ToArray iterates a copy, so removing nodes inside the loop does not disturb enumeration of
      // the factory's node list.
      foreach (NodeBase n in Factory.AllNodes.ToArray())
      {
        QuadriFeatureTypeNode node = n as QuadriFeatureTypeNode;
        if (node != null)
        {
          // Only feature-type nodes placed directly under a query node are handled.
          if (node.Parent is QueryNode)
          {
            if (affectedModelCollection.Contains(node.FeatureType.Model))
            {
              // A node is removed only when recounting returns true and the new count is zero, for
              // example after the last feature of its type is removed.
              if (node.RecalculateInstanceCount())
              {
                if (node.InstanceCount == 0)
                {
                  IQuery handlingQuery = FindSubModelQuery(node.SubModel, typeof(QuadriFeatureQuery));

                  if (handlingQuery != null)
                  {
                    Factory.TearDownAndRemoveChild(handlingQuery, node.Tag);
                  }
                }
              }
            }
          }
        }
      }

      // Net element nodes are removed one object at a time from under their sub-model's net
      // element query.
      foreach (IObjectBase affectedObject in e.ObjectCollection)
      {
        QuadriNetElementItem affectedNetElement = affectedObject as QuadriNetElementItem;
        if (affectedNetElement != null)
        {
          /*  The handling query can be null if the query is not being kept track of at the moment (not in the nodetree).  */
          IQuery handlingQuery = FindSubModelQuery(affectedNetElement.Project as QuadriSubModel, typeof(QuadriNetElementQuery));

          if (handlingQuery != null)
          {
            Factory.TearDownAndRemoveChild(handlingQuery, affectedNetElement);
          }
        }
      }
    }

    protected override void DataManager_ObjectsAdded(object sender, ObjectModelEventArgs e)
    {
      // For each feature type among the added objects, existing nodes get their counts
      // invalidated; a type with no node yet gets a new feature-type node under its sub-model's
      // feature query, provided that query is tracked.
      Dictionary<QuadriFeatureTypeItem, List<QuadriFeatureItem>> results = QuadriFeatureQueryFeatureTypeBuilder.GetFeatureTypesOfFeatures(e.ObjectCollection);

      foreach (QuadriFeatureTypeItem featureType in results.Keys)
      {
        LogManager.GetLogger(GetType());

        List<NodeBase> nodesOfType = Factory.FindNodes(featureType);

        if (nodesOfType != null)
        {
          foreach (NodeBase node in nodesOfType)
          {
            (node as QuadriFeatureTypeNode).InvalidateInstanceCount();
          }
        }
        else
        {
          IQuery handlingQuery = FindSubModelQuery(featureType.Project as QuadriSubModel, typeof(QuadriFeatureQuery));

          if (handlingQuery != null)
          {
            Factory.BuildAndAddChild(handlingQuery, featureType);
          }
        }
      }

      // Added net elements are appended under their sub-model's net element query; nothing happens
      // when that query is not tracked.
      foreach (IObjectBase affectedObject in e.ObjectCollection)
      {
        QuadriNetElementItem affectedNetElement = affectedObject as QuadriNetElementItem;
        if (affectedNetElement != null)
        {
          /*  The handling query can be null if the query is not being kept track of at the moment*/
          IQuery handlingQuery = FindSubModelQuery(affectedNetElement.Project as QuadriSubModel, typeof(QuadriNetElementQuery));

          if (handlingQuery != null)
          {
            Factory.BuildAndAddChild(handlingQuery, affectedNetElement);
          }
        }
      }
    }

    #endregion

    /// <summary>
    /// Returns the first query of the given sub-model whose wrapped query is exactly the given
    /// type; subclasses do not match. Null when no such query is tracked, or for no sub-model.
    /// </summary>
    private IQuery FindSubModelQuery(QuadriSubModel subModel, Type type)
    {
      if (subModel == null)
      {
        return null;
      }

      // Candidates come from FindQueriesForModel on the sub-model's model, and a match must also
      // carry the same sub-model GUID.
      foreach (IQuery affectedQuery in FindQueriesForModel(subModel.Model))
      {
        QuadriSubModelQuery affectedSubModelQuery = affectedQuery as QuadriSubModelQuery;
        if (affectedSubModelQuery != null && affectedSubModelQuery.SubModelGuid == subModel.GUID && affectedSubModelQuery.WrappedQuery.GetType() == type)
        {
          return affectedQuery;
        }
      }

      return null;
    }
    #endregion

  }
}
