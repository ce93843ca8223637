/*
 * Splits a QuadriFeatureSet into one child per feature type present in it, each built from a tuple
 * of the feature type and a new set holding only that type's features. Types are visited in the
 * order of the model project's FeatureTypes, not the order of the set. HasChildren answers from
 * the set's size alone.
 */
namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders
{
    using System;
    using System.Collections.Generic;
    using Cyvovo.Core.UI.VisualNodes;
    using Cyvovo.Novapoint.Core;

    internal class QuadriFeatureSetFeatureTypeBuilder : NodeChildBuilderBase
    {
        /// <summary>
        /// Ids are grouped by feature-type id. For example, features 4 and 7 of type 10 and feature
        /// 9 of type 12 give two children, (type 10, {4, 7}) and (type 12, {9}). Types absent from
        /// the set are skipped, and an unknown model yields an empty list.
        /// </summary>
        public override ICollection<NodeBase> BuildAll(object parent, NodeFactory factory)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            List<NodeBase> Return = new List<NodeBase>();

            var featureSet = (QuadriFeatureSet)parent;
            var idsByType = featureSet.GetFeatureIdsByTypeList();
            var model = (QuadriModel)Cyvovo.Core.Application.ApplicationBase.DataManager.FindModel(featureSet.Model.ModelId);
            if (model != null)
            {
                foreach (var ft in model.Project.FeatureTypes.Values)
                {
                    if (idsByType.ContainsKey(ft.FeatureTypeId))
                    {
                        // A fresh empty set from the project for each type, filled by looking each
                        // id up in the source set.
                        var ftFeatureSet = featureSet.Project.GetEmptyFeatureSet();
                        List<int> ids;
                        if (idsByType.TryGetValue(ft.FeatureTypeId, out ids))
                        {
                            foreach (int featureId in ids)
                            {
                                ftFeatureSet.AddItem(featureSet.GetItemFromID(featureId));
                            }
                        }

                        var key = new Tuple<QuadriFeatureTypeItem, QuadriFeatureSet>(ft, ftFeatureSet);
                        var ChildNode = factory.Build(key);
                        if (ChildNode != null)
                        {
                            Return.Add(ChildNode);
                        }
                    }
                }
            }

            return Return;
        }

        public override Type ParentType
        {
            get
            {
                return typeof(QuadriFeatureSet);
            }
        }

        /// <summary>
        /// Says yes for any non-empty set without checking whether the factory can build a child
        /// for it.
        /// </summary>
        public override bool HasChildren(object parent, NodeFactory factory)
        {
            var featureSet = parent as QuadriFeatureSet;
            if (featureSet == null)
            {
                return false;
            }
            else if (featureSet.Count == 0)
            {
                return false;
            }
            else
            {                
                return true;
            }
        }

      
    }
}
