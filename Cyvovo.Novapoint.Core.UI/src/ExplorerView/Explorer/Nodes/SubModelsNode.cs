/*
 * Groups a list of sub-models, held in Tag, under a fixed "sub-model folder" label. The node
 * builds one QuadriSubModelNode per non-null entry when its children are first requested.
 * RefreshChildren discards the child nodes and rebuilds them from the same list. AddChild adds a
 * new sub-model to both the list and the children, so later rebuilds keep it. Counter caches the
 * list's size until InvalidateInstanceCount resets it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.Events;
using Cyvovo.Core.UI.Utils;
using Cyvovo.Core.Utilities.Utility;
using Cyvovo.Novapoint.Core;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    public class SubModelsNode : ExplorerViewNodeBase
    {
        #region static

        /// <summary>
        /// Key for this node's icon in the shared Images dictionary; the static constructor adds it
        /// if absent.
        /// </summary>
        private const string ImageSubModels = "QuadriDCMProject_16";
        #endregion

        /// <summary>
        /// Sentinel for a count that must be recomputed on the next Counter read.
        /// </summary>
        const int UnknownInstanceCount = -1;

        #region ExplorerViewNodeBase override members

        #region Construction and Destruction

        public SubModelsNode(object tag, TreeListBase owner)
            : base(tag, owner)
        {
            RegisterEvents();
        }

        protected override void Dispose(bool disposing)
        {
            UnRegisterEvents();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs once for the type; it registers the window actions and renders the icon at the
        /// shared s_ImageSize, adding it only when the key is not already there.
        /// </summary>
        static SubModelsNode()
        {
            RegisterActions();

            if (!Images.Keys.Contains(ImageSubModels))
            {
                var baseSvgImageHelper = BaseSvgImageHelper.Create();
                Images.Add(ImageSubModels, baseSvgImageHelper.ConvertSvgToBitmap_FromResource(nameof(ConfigurationResources.ExplorerBinderDataSetCloud_svg), ConfigurationResources.ExplorerBinderDataSetCloud_svg, s_ImageSize.Width, s_ImageSize.Height));
                NotifyImageAdded();
            }
        }

        private static void RegisterActions()
        {
            RegisterActionId(typeof(SubModelsNode), ActionIdWindow3D, supportsMultiSelect: true);
            RegisterActionId(typeof(SubModelsNode), ActionIdWindow2D, supportsMultiSelect: true);
            RegisterActionId(typeof(SubModelsNode), ActionIdWindowHTMLReport, supportsMultiSelect: true);
        }

        private void RegisterEvents()
        {
        }

        private void UnRegisterEvents()
        {
        }

        /// <summary>
        /// Clears the cached count and notifies listeners so the next Counter read recounts.
        /// </summary>
        private void ObjectModelObjectsAddedOrRemoved(object sender, ObjectModelEventArgs e)
        {
            InvalidateInstanceCount();
            NotifyPropertyChanged();
        }

        void ObjectModelBatchUpdatePerformedHandler(object sender, ObjectModelBatchEventArgs e)
        {
            InvalidateInstanceCount();
            NotifyPropertyChanged();
        }

        #endregion

        public override string ImageKey
        {
            get { return ImageSubModels; }
        }

        #endregion

        #region ExplorerViewNodeBase virtual functions

        #region Tag specific

        /// <summary>
        /// Returns the tag list itself, not a copy, so AddChild's additions change the list the tag
        /// refers to.
        /// </summary>
        public List<QuadriSubModel> SubModels
        {
            get { return (List<QuadriSubModel>)Tag; }
        }

        public override int HashCode
        {
            get
            {
                // List<T> does not override GetHashCode, so this hash follows the list instance,
                // not its contents.
                return SubModels.GetHashCode();
            }
        }

        public override string DisplayText
        {
            get
            {
                return Resources.SubModelFolder;
            }
        }

        public override string ToolTip
        {
            get
            {
                return Resources.QueryNodeToolTip;
            }
        }

        #endregion

        #region GetChildren and refresh children

        /// <summary>
        /// Built once on first request; later changes come through AddChild, RemoveChild and
        /// RefreshChildren.
        /// </summary>
        public override System.ComponentModel.BindingList<ExplorerViewNodeBase> GetChildren()
        {
            // lazy evaluation of children
            if (m_Children == null)
            {
                m_Children = new System.ComponentModel.BindingList<ExplorerViewNodeBase>();
                GenerateChildren();
            }
            return m_Children;
        }

        /// <summary>
        /// Appends to m_Children, so callers must create or clear it first. Null entries are
        /// skipped: for [a, null, b] two nodes are built, while Counter reports 3 from the list
        /// size.
        /// </summary>
        private void GenerateChildren()
        {
            if (SubModels != null)
            {
                int count = SubModels.Count;
                for (int n = 0; n < count; n++)
                {
                    QuadriSubModel subModel = SubModels[n];
                    if (subModel != null)
                    {
                        QuadriSubModelNode subModelNode = new QuadriSubModelNode(subModel, Owner);
                        m_Children.Add(subModelNode);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Fixed sort position of this node among its siblings.
        /// </summary>
        public override int SortKey => 3;

        /// <summary>
        /// Child nodes are ordered by their display text.
        /// </summary>
        public override ChildSortType ChildrenSortType => ChildSortType.Text;

        public override bool IsPartOfActiveModel
        {
            get
            {
                // The model comes from the first sub-model; a null or empty list gives a null
                // model, which matches only when there is no active model.
                QuadriModel model = SubModels != null ? SubModels.Count > 0 ? SubModels[0].Model : null : null;
                return model == ApplicationBase.DataManager.ActiveModel;
            }
        }

        /// <summary>
        /// Expects the children to have been built, since both branches add to m_Children directly.
        /// A net element item gets a node but is not added to SubModels, so a refresh drops it and
        /// Counter does not count it.
        /// </summary>
        public override void AddChild(object newItem)
        {
            if (newItem is QuadriNetElementItem)
            {
                QuadriNetElementItemNode newChild = new QuadriNetElementItemNode(newItem as QuadriNetElementItem, Owner);
                m_Children.Add(newChild);
                InvalidateInstanceCount();
            }
            // A sub-model added to the model (VirtualExplorerTreeList.AddSubModelIfNeeded) gets its
            // node, and joins the list the children are rebuilt from.
            else if (newItem is QuadriSubModel subModel)
            {
                SubModels.Add(subModel);
                m_Children.Add(new QuadriSubModelNode(subModel, Owner));
                InvalidateInstanceCount();
            }
        }

        public override void RemoveChild(ExplorerViewNodeBase removeItem)
        {
            // Only a current child is removed; the base class is told after the local list and
            // count are updated.
            if (m_Children.Contains(removeItem))
            {
                m_Children.Remove(removeItem);
                InvalidateInstanceCount();
                base.RemoveChild(removeItem);
            }
        }

        #region Changed instance count

        public override int? Counter
        {
            get
            {
                return GetInstanceCount();
            }
        }

        /// <summary>
        /// Does nothing before the children are built. Otherwise each old child is passed to the
        /// base removal, the list is rebuilt from SubModels, and the dirty flag and count are
        /// reset.
        /// </summary>
        public override void RefreshChildren()
        {
            if (m_Children == null)
                return;

            foreach (ExplorerViewNodeBase child in m_Children)
            {
                base.RemoveChild(child);
            }

            m_Children.Clear();
            GenerateChildren();
            HasDirtyChildren = false;
            InvalidateInstanceCount();
        }

        /// <summary>
        /// The count is the size of SubModels, nulls included; with a null list the sentinel -1
        /// stays and is returned.
        /// </summary>
        private int GetInstanceCount()
        {
            if (m_CurrentInstanceCount == UnknownInstanceCount)
            {
                if (SubModels != null)
                {
                    m_CurrentInstanceCount = SubModels.Count;
                }
            }
            return m_CurrentInstanceCount;
        }

        public override void InvalidateInstanceCount()
        {
            m_CurrentInstanceCount = UnknownInstanceCount;
        }

        #endregion
        #endregion

        #region Declared

        /// <summary>
        /// Starts at the sentinel so the first Counter read computes the count.
        /// </summary>
        private int m_CurrentInstanceCount = UnknownInstanceCount;

        #endregion
    }
}
