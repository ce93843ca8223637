/*
 * Supplies the child nodes of a sub-model in the explorer tree: two query nodes, one selecting all
 * features and one selecting all net elements of that sub-model. While a sub-model is shown,
 * handlers on its owning model listen for added, removed, updated and batch-updated objects and
 * call UpdateQueriesOnModel. That method finds the sub-model's nodes and either rebuilds each
 * existing query child or adds whichever one is missing. BuildAll and UpdateQueriesOnModel
 * construct the same two query shapes, so a change to one should be mirrored in the other. The
 * node factory inherited from the base class is the shared state through which nodes are found,
 * built and replaced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Core.Model;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;
using System.Reflection;
using log4net;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
  class SubModelQueryBuilder : NodeChildBuilderBase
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
      // Any parent other than a sub-model yields an empty list rather than an error; only null
      // arguments throw.
      QuadriSubModel subModel = parent as QuadriSubModel;
      if (subModel == null)
      {
        return result;
      }

      // Both queries carry the sub-model GUID and the model id, which SubModelQueryObjectBuilder
      // later uses to look the sub-model up again when it builds the query's own children.
      QuadriSubModelQuery query1 = new QuadriSubModelQuery(
            new QuadriFeatureQuery()
            { SelectAll = true }
            , subModel.GUID, subModel.Model.ModelId);

      QuadriSubModelQuery query2 = new QuadriSubModelQuery(
            new QuadriNetElementQuery()
            { SelectAll = true }
            , subModel.GUID, subModel.Model.ModelId);

      // The result lists the feature query before the net element query. A null from the factory
      // is skipped, so the result may hold zero, one or two nodes.
      foreach (IQuery query in new IQuery[] { query1, query2 })
      {
        NodeBase node = factory.Build(query);
        if (node != null)
        {
          result.Add(node);
        }
      }

      return result;
    }

    #region INodeChildBuilder

    public override Type ParentType
    {
      get { return typeof(QuadriSubModel); }
    }

    /// <summary>
    /// Always reports children without building anything, since every sub-model is given the two
    /// query nodes.
    /// </summary>
    public override bool HasChildren(object parent, NodeFactory factory)
    {
      return true;
    }

    #endregion

    public override bool CanHandleParent(object parent)
    {
      return base.CanHandleParent(parent) && (parent is QuadriSubModel);
    }

    protected override void RegisterParentEventHandlers(object parent)
    {
      base.RegisterParentEventHandlers(parent);

      // Handlers go on the owning model rather than the sub-model, so each registered sub-model
      // adds one more subscription to that model's events, and each unregister removes one.
      QuadriModel model = ((QuadriSubModel)parent).Model;
      model.ObjectsAdded += QuadriModelObjectsAddedOrRemoved;
      model.ObjectsRemoved += QuadriModelObjectsAddedOrRemoved;

      model.BatchUpdatePerformed += QuadriModelBatchUpdatePerformed;
      model.ObjectsUpdated += QuadriModelObjectsUpdated;
    }

    protected override void UnregisterParentEventHandlers(object parent)
    {
      base.UnregisterParentEventHandlers(parent);

      QuadriModel model = ((QuadriSubModel)parent).Model;
      model.ObjectsAdded -= QuadriModelObjectsAddedOrRemoved;
      model.ObjectsRemoved -= QuadriModelObjectsAddedOrRemoved;

      model.BatchUpdatePerformed -= QuadriModelBatchUpdatePerformed;
      model.ObjectsUpdated -= QuadriModelObjectsUpdated;
    }

    /// <summary>
    /// HCONNMASET-6919: the 2size subqueries always have to follow the batch updates.
    /// This fixes invalid instancecounts in subqueries.
    /// </summary>
    private void UpdateQueriesOnModel(QuadriSubModel subModel)
    {
      // measure performance in order to see if optimization is needed.

      Stopwatch sw = new Stopwatch();
      sw.Start();

      // A null result means no node for this sub-model is in the tree, and nothing is refreshed.
      List<NodeBase> nodes = Factory.FindNodes(subModel);
      
      if (nodes == null)
      {
        return;
      }
      bool hasFeaturesQuery = false;
      bool hasNetElementQuery = false;

      foreach (NodeBase node in nodes)
      {
        // The two flags are reset for each node, so each node gets the queries it lacks.
        hasFeaturesQuery = false;
        hasNetElementQuery = false;
        // Only QueryNode children whose tag is a sub-model query count; each flag records whether
        // that kind of query is already present.
        foreach (NodeBase queryNode in node.Children.FindAllNodesOfType(typeof(QueryNode)))
        {
          QuadriSubModelQuery tag = queryNode.Tag as QuadriSubModelQuery;
          
          if (tag != null)
          {            
            if (tag.WrappedQuery is QuadriFeatureQuery)
            {
              hasFeaturesQuery = true;
            }

            if (tag.WrappedQuery is QuadriNetElementQuery)
            {
              hasNetElementQuery = true;
            }
          }
        }

        if (hasFeaturesQuery)
        {
          // Each existing feature query child is rebuilt in place through the factory rather than
          // added again.
          foreach (NodeBase LeafNode in node.Children)
          {
            QuadriSubModelQuery tag = LeafNode.Tag as QuadriSubModelQuery;

            if (tag != null && tag.WrappedQuery is QuadriFeatureQuery) // tag can be null, the leaf children are not queries.
            {
              Factory.BuildAndReplaceChild(subModel, tag);
            }
          }
        }
        else 
        {
          // A missing feature query is recreated exactly as in BuildAll and added under the
          // sub-model.
          QuadriSubModelQuery query1 = new QuadriSubModelQuery(
            new QuadriFeatureQuery()
            { SelectAll = true }
            , subModel.GUID, subModel.Model.ModelId);

          Factory.BuildAndAddChild(subModel, query1);
        }
       
        if (hasNetElementQuery)
        {
          foreach (NodeBase LeafNode in node.Children)
          {
            QuadriSubModelQuery tag = LeafNode.Tag as QuadriSubModelQuery;

            if (tag != null && tag.WrappedQuery is QuadriNetElementQuery)
            {
              Factory.BuildAndReplaceChild(subModel, tag);
            }
          }
        }
        else
        {
          QuadriSubModelQuery query2 = new QuadriSubModelQuery(
            new QuadriNetElementQuery()
            { SelectAll = true }
            , subModel.GUID, subModel.Model.ModelId);

          Factory.BuildAndAddChild(subModel, query2);
        }
        
      }

      sw.Stop();

      // Only slow runs are logged: 51 ms gives a warning, 50 ms does not.
      if (sw.ElapsedMilliseconds > 50)
      {
        m_log.WarnFormat("ModelExplorer.SubModelFeatureTypesQueryBuilder.UpdateQueriesOnModel {0} ms!", sw.ElapsedMilliseconds);
      }
    }

    /// <summary>
    /// HCONNMASET-6919: the 2size subqueries always have to follow the batch updates.
    /// This fixes invalid instancecounts in subqueries.
    /// </summary>
    private void QuadriModelBatchUpdatePerformed(object sender, ObjectModelBatchEventArgs e)
    {     
      // The sender is the owning model; every one of its sub-models is refreshed.
      QuadriModel model = sender as QuadriModel;
      if (model != null)
      {
        // GetAllSubModels covers every sub-model of the project, not only those touched by the
        // batch, so one batch costs one refresh per sub-model.
        foreach (QuadriSubModel subModel in model.Project.GetAllSubModels())
        {
          UpdateQueriesOnModel(subModel);
        }
      }
    }

    private void QuadriModelObjectsAddedOrRemoved(object sender, ObjectModelEventArgs e)
    {
      // Non-permanent changes are ignored.
      if (e.PermanentChange)
      {
        // A sub-model is added once per affected feature, so three removed features from one
        // sub-model refresh it three times. Objects that are not features, or whose project is not
        // a sub-model, are skipped.
        List<QuadriSubModel> affectedParents = new List<QuadriSubModel>();
        foreach (IObjectBase affectedObject in e.ObjectCollection)
        {
          QuadriFeatureItem affectedFeature = affectedObject as QuadriFeatureItem;
          if (affectedFeature != null)
          {
            QuadriSubModel subModel = affectedFeature.Project as QuadriSubModel;
            if (subModel != null)
            {
              affectedParents.Add(subModel);
            }
          }
        }

        foreach (QuadriSubModel affectedParent in affectedParents)
        {
          UpdateQueriesOnModel(affectedParent);
        }
      }
    }

    /// <summary>
    /// Same filtering as for added or removed objects, applied to updated ones.
    /// </summary>
    private void QuadriModelObjectsUpdated(object sender, ObjectModelEventArgs e)
    {
      if (e.PermanentChange)
      {
        List<QuadriSubModel> affectedParents = new List<QuadriSubModel>();
        foreach (IObjectBase affectedObject in e.ObjectCollection)
        {
          QuadriFeatureItem affectedFeature = affectedObject as QuadriFeatureItem;
          if (affectedFeature != null)
          {
            QuadriSubModel subModel = affectedFeature.Project as QuadriSubModel;
            if (subModel != null)
            {
              affectedParents.Add(subModel);
            }
          }
        }

        foreach (QuadriSubModel affectedParent in affectedParents)
        {
          UpdateQueriesOnModel(affectedParent);
        }
      }
    }

    #region Private Members

    private static readonly ILog m_log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    #endregion
  }
}
