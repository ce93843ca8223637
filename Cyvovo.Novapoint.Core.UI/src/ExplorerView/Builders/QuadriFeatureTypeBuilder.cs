/*
 * Two builders create explorer nodes for feature types while applying the explorer's search
 * filter. One takes a Tuple of a feature type and its feature set; the other takes a bare feature
 * type and looks up the features to present itself. In both, SearchString stores a lowercased
 * filter, CanBuildObject checks the object type and then the filter, and Build creates the node
 * only when CanBuildObject agrees. An empty filter passes everything; otherwise the feature type
 * must belong to the active model and, unless the explorer searches tasks only, its text or a
 * feature's text must match ignoring case.
 */
using System;
using log4net;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.Selection;
using Cyvovo.Core.UI;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Builders
{
   /// <summary>
   /// Builds nodes for a feature type together with its feature set.
   /// </summary>
   class QuadriFeatureTypeWithSetBuilder : ExplorerNodeBuilderBase
   {
        private static readonly ILog m_Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        string m_searchString = "";

        public QuadriFeatureTypeWithSetBuilder(ModelExplorerControl parent) : base(parent)
        {
        }

        /// <summary>
        /// StringToSearchFor must not be null, as ToLower is called on it; an empty string turns
        /// the filter off.
        /// </summary>
        public void SearchString(string StringToSearchFor)
        {
            m_searchString = StringToSearchFor.ToLower();
        }
        public override NodeBase Build(object obj, NodeFactory factory)
        {
            // The factory null check comes before the type check, so a null factory throws even
            // for objects this builder would not build.
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }

            if (CanBuildObject(obj))
            {
                return new QuadriFeatureTypeNodeWithSet((Tuple<QuadriFeatureTypeItem, QuadriFeatureSet>)obj, ParentControl);
            }
            return null;
        }

        /// <summary>
        /// Static so the tuple type can be read without an instance; ObjectType returns the same
        /// value.
        /// </summary>
        public static Type SupportedObjectType
        {
            get
            {
                return typeof(Tuple<QuadriFeatureTypeItem, QuadriFeatureSet>);
            }
        }

        public override Type ObjectType
        {
            get
            {
                return SupportedObjectType;
            }
        }

        public override bool CanBuildObject(object obj)
        {
            // Both parts of the tuple go to the filter: the feature type decides model membership,
            // and both supply text to match.
            if (obj is Tuple<QuadriFeatureTypeItem, QuadriFeatureSet>)
            {
                if (MatchesSearchString((obj as Tuple<QuadriFeatureTypeItem, QuadriFeatureSet>).Item1,
                                   (obj as Tuple<QuadriFeatureTypeItem, QuadriFeatureSet>).Item2))
                {
                    return true;
                }
            }

            return false;
        }

        protected bool IsPartOfActiveModel(QuadriFeatureTypeItem ft)
        {
            return (ft.Model == ApplicationBase.DataManager.ActiveModel);
        }

        private bool MatchesSearchString(QuadriFeatureTypeItem ft, QuadriFeatureSet featureSet)
        {
            // Example: with search "road", a feature type in the active model whose text is "Road
            // markings" matches at index 0, so the node is built; the same type in another model
            // is rejected before any text is compared.
            if (string.IsNullOrEmpty(m_searchString) == false)
            {
                if (!IsPartOfActiveModel(ft))
                    return false;

                // When the explorer filters only on tasks, any non-empty search hides the feature
                // type, because control falls through to return false.
                if (!ModelExplorerView.FilterOnlyOnTasks)
                {
                    //Is the nodetext of the featuretype or the featureset equal match string, if so return true
                    if (ft.ToString().IndexOf(m_searchString, StringComparison.OrdinalIgnoreCase) != -1)
                        return true;

                    //Check also the featureSet
                    for (int i = 0; i < featureSet.Count; i++)
                    {
                        if (featureSet.GetItem(i).ToString().IndexOf(m_searchString, StringComparison.OrdinalIgnoreCase) != -1)
                            return true;
                    }
                }
                return false;
            }
            //No match string so return true
            return true;
        }
    }

   class QuadriFeatureTypeBuilder : ExplorerNodeBuilderBase
   {
      private static readonly ILog m_Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

      string m_searchString = "";

      public QuadriFeatureTypeBuilder(ModelExplorerControl parent) : base(parent)
      {
      }
      public override NodeBase Build(object obj, NodeFactory factory)
      {
         if (factory == null)
         {
            throw new ArgumentNullException("factory");
         }

         if (CanBuildObject(obj))
         {
            return new QuadriFeatureTypeNode((QuadriFeatureTypeItem)obj, ParentControl);
         }
         return null;
      }

      public override Type ObjectType
      {
         get
         {
            return typeof(QuadriFeatureTypeItem);
         }
      }

      public void SearchString(string StringToSearchFor)
      {
         m_searchString = StringToSearchFor.ToLower();
      }

      /// <summary>
      /// Unlike the tuple builder, this one gets the feature set from
      /// FeatureTypesFeatureBuilder.GetFeaturesToPresent, and a type with a null or empty set gets
      /// no node even when no search is active.
      /// </summary>
      public override bool CanBuildObject(object obj)
      {
         if (obj is QuadriFeatureTypeItem)
         {
            QuadriFeatureTypeItem ft = obj as QuadriFeatureTypeItem;
            QuadriFeatureSet featureSet = FeatureTypesFeatureBuilder.GetFeaturesToPresent(ft);

            // The null and count checks short-circuit ahead of MatchesSearchString, so the
            // filter's loop never runs on a null set.
            if ((featureSet != null) && (featureSet.Count > 0) && MatchesSearchString(ft, featureSet))
            {
               return true;
            }
         }
         return false;
      }

      protected bool IsPartOfActiveModel(QuadriFeatureTypeItem ft)
      {
         return (ft.Model == ApplicationBase.DataManager.ActiveModel);
      }

      private bool MatchesSearchString(QuadriFeatureTypeItem ft, QuadriFeatureSet featureSet)
      {
        // Same rule as the tuple builder: an empty search passes, other models fail, and with
        // task-only filtering every non-empty search fails.
        if (string.IsNullOrEmpty(m_searchString) == false)
        {
            if (!IsPartOfActiveModel(ft))
                return false;

            if (!ModelExplorerView.FilterOnlyOnTasks)
            {
                //Is the nodetext of the featuretype or the featureset equal match string, if so return true
                if(ft.ToString().IndexOf(m_searchString, StringComparison.OrdinalIgnoreCase) != -1)
                    return true;

                //Check also the featureSet
                for (int i = 0; i < featureSet.Count; i++)
                {
                    if (featureSet.GetItem(i).ToString().IndexOf(m_searchString, StringComparison.OrdinalIgnoreCase) != -1)
                       return true;
                }
            }
            return false;
        }
        //No match string so return true
        return true;
    }
   }
}
