/*
 * Shows an object set as an explorer node whose label names the kind of set, chosen from the set's
 * runtime type. When counters are switched on, the extra text shows how many objects the set
 * holds. The count is read from the set on every call and is not cached.
 */
using System;
using System.Windows.Forms;
using Divelements.SandGrid;
using log4net;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.VisualNodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes
{
    public class ObjectSetNode : ExplorerNodeBase
    { 
        IObjectSet m_ObjectSet;

        public ObjectSetNode(IObjectSet objectSet, ModelExplorerControl parent)
            : base(objectSet, parent)
        {
            m_ObjectSet = objectSet;
        }

        public override string Text
        {
            get
            {
                if(m_ObjectSet != null)
                {
                    // A set of any other type falls through to an empty label. If a set matched
                    // both checks, the feature label would win because it is assigned last.
                    string returnString = "";
                    if (m_ObjectSet is QuadriRefLinkPartSet)
                    {
                        returnString = Resources.LinkParts;
                    }
                    if(m_ObjectSet is QuadriFeatureSet)
                    {
                        returnString = Resources.ResultFeatures;
                    }
                    return returnString;
                }
                return "";
            }
            set { }
        }

        public int InstanceCount { get { return m_ObjectSet.Count; } }

        public override ChildSortType ChildrenSortType { get { return ChildSortType.Chronological; } }

        public override string ExtraText
        {
            get
            {
                if(ShowCountersForNodes)
                {
                    // With counters on, a set holding 5 objects shows "(5)" next to its label.
                    return String.Format("({0})", InstanceCount);
                }

                return "";
            }
        }

        public override Cyvovo.Core.UI.VisualNodes.RenderHint RenderHint
        {
            get
            {
                return Cyvovo.Core.UI.VisualNodes.RenderHint.None;
            }
        }

        /// <summary>
        /// No image is registered, which matches the empty key ImageKey returns.
        /// </summary>
        public override void RegisterImages()
        {
        }

        public override string ImageKey
        {
            get { return ""; }
        }

        public override string ToolTip
        {
            get { return ""; }
        }  
    }
}
