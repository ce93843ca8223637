/*
 * Builds explorer tree nodes for object items, optionally filtered by a search text. Build creates
 * an ObjectItemNode only when CanBuildObject accepts the object, and returns null otherwise. An
 * object is accepted if it is a QuadriBaseObjectItem and passes the current filter, which
 * SearchString sets. A static icon map keyed by name is filled on first construction and passed to
 * every node built.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Cyvovo.Core;
using Cyvovo.Core.Application;
using Cyvovo.Core.UI;
using Cyvovo.Core.UI.VisualNodes;

using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.ChildBuilders;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Builders
{
	public class ObjectItemBuilder : ExplorerNodeBuilderBase
	{
		/// <summary>
		/// Shared by all builder instances and filled at most once by RegisterImages; each
		/// ObjectItemNode receives this same map.
		/// </summary>
		private static readonly Dictionary<string, Image> m_KeyImageMap = new Dictionary<string, Image>();
		/// <summary>
		/// An empty value disables filtering, so every object item passes MatchesSearchString.
		/// </summary>
		private string m_searchString = "";

		public ObjectItemBuilder(ModelExplorerControl parent)
			: base(parent)
		{
			RegisterImages();
		}

		public override NodeBase Build(object obj, NodeFactory factory)
		{
			if (CanBuildObject(obj))
				return new ObjectItemNode(obj as QuadriBaseObjectItem, m_KeyImageMap, ParentControl);
			else
				return null;
		}

        protected bool IsPartOfActiveModel(object obj)
        {          
            // Requires a QuadriBaseObjectItem, because a null from the "as" cast would fail on
            // Model; CanBuildObject's type check ensures this before filtering runs.
            return ((QuadriBase)(obj as QuadriBaseObjectItem)).Model == ApplicationBase.DataManager.ActiveModel;
        }

		private bool MatchesSearchString(object o)
		{
			bool res = true;

			// A null or empty search leaves res true, so everything matches.
			if (!String.IsNullOrEmpty(m_searchString))
			{
                // While a search is active, items from other models are hidden even if their text
                // would match.
                if (!IsPartOfActiveModel(o))
                {
                    res = false;
                }
                else
                {

                    // Ordinal, case-insensitive substring test; for example, "road" matches an
                    // item whose text is "Main Road 1".
                    res = o.ToString().IndexOf(m_searchString, System.StringComparison.OrdinalIgnoreCase) != -1;

                    // A feature item whose own text misses the search still matches if any of its
                    // feature children match, so such a parent stays visible.
                    if (!res && o is QuadriFeatureItem)
                    {
                       List<QuadriFeatureItem> children= ObjectItemObjectItemBuilder.GetFeatureChildren((QuadriFeatureItem)o);
                       if (children != null && children.Count>0)
                       {
                            bool atLeastOneChild = false;
                            foreach(QuadriFeatureItem child in children)
                            {
                                if (child.ToString().IndexOf(m_searchString, System.StringComparison.OrdinalIgnoreCase) != -1)
                                {
                                    atLeastOneChild = true;
                                }                              
                            }
                            // A null or empty child list skips this block and leaves res false.
                            res = atLeastOneChild;
                      }
                    }
                }
			}

			return res;
		}

		public void SearchString(string StringToSearchFor)
		{
			// Only stores the value; it applies to later CanBuildObject calls.
			m_searchString = StringToSearchFor;
		}
		public override bool CanBuildObject(object obj)
		{
			// The && short-circuit runs the type check first, which MatchesSearchString relies on.
			return obj is QuadriBaseObjectItem && MatchesSearchString(obj);
		}

		public override Type ObjectType
		{
			get { return typeof(QuadriBaseObjectItem); }
		}

		private void RegisterImages()
		{
			// Dictionary.Add throws on a duplicate key, so without this guard a second builder
			// would fail when it tries to register the same keys again.
			if (m_KeyImageMap.Count == 0)
			{

                m_KeyImageMap.Add("Feature_Default", ConfigurationResources.feature_instance_16);
                m_KeyImageMap.Add("Feature_Default_Server", ConfigurationResources.StatusReserved);
                m_KeyImageMap.Add("Feature_Modified", ConfigurationResources.StatusModified);
                m_KeyImageMap.Add("Feature_New", ConfigurationResources.StatusAdded);
                m_KeyImageMap.Add("Feature_ReadOnly", ConfigurationResources.StatusReadOnly);
                m_KeyImageMap.Add("Feature_Error", ConfigurationResources.feature_error_16);
                m_KeyImageMap.Add("Networks_Node", global::Cyvovo.Novapoint.Core.ConfigurationResources.Networks_Node_16);
				m_KeyImageMap.Add("Networks_Link", global::Cyvovo.Novapoint.Core.ConfigurationResources.Networks_Link_16);
				m_KeyImageMap.Add("DetailedLink", global::Cyvovo.Novapoint.Core.ConfigurationResources.Networks_DetailedLink_16);
				m_KeyImageMap.Add("Networks_LinkPart", global::Cyvovo.Novapoint.Core.ConfigurationResources.Networks_LinkPart_16);

				// overlay state icons
				m_KeyImageMap.Add("Overlay_Outside", global::Cyvovo.Novapoint.Core.ConfigurationResources.Overlay_State_Outside);
				m_KeyImageMap.Add("Overlay_State_Historic", global::Cyvovo.Novapoint.Core.ConfigurationResources.Overlay_State_Historic);
				m_KeyImageMap.Add("Overlay_State_HistoricChildren", global::Cyvovo.Novapoint.Core.ConfigurationResources.Overlay_State_HistoricChildren);
			}
		}
	}
}
