/*
 * A tree node whose Tag is a query lists one child node per feature type that has features to
 * present. The children cover either one submodel, when the query is a QuadriSubModelQuery, or the
 * whole project, when it is a QuadriFeatureQuery. The children are built once, on the first
 * GetChildren call, and are also indexed by hash code so GetChild can find them. Counter runs the
 * query in memory and caches the result. The model's add, remove and batch-update events reset
 * that cache and notify. The constructor subscribes to those events and Dispose unsubscribes; both
 * look the model up by the query's ModelId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyvovo.Core.Model;
using Cyvovo.Core.Model.Queries;
using Cyvovo.Novapoint;
using Cyvovo.Novapoint.Core;
using Novapoint.Core.Resources;
using Cyvovo.Core.Application;
using Cyvovo.Core.UI.Navigation;
using NovaPoint.Core;
using Cyvovo.Core.UI.Base;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    public class FeaturesNode : ExplorerViewNodeBase
    {
        #region Private Class Constants
        /// <summary>
        /// Key under which the bitmap is stored in the shared Images table, and the key ImageKey
        /// returns.
        /// </summary>
        private const string ImageFeatures = "Features";
        #endregion

        #region Private vars
        /// <summary>
        /// Index of the children by each child node's HashCode; built together with m_Children.
        /// </summary>
        private Dictionary<int, QuadriFeatureTypeNode> m_ChildrenHashCodes;
        /// <summary>
        /// Sentinel for a count not yet computed; a real count is never negative, so -1 cannot
        /// clash with a result.
        /// </summary>
        private const int UnknownInstanceCount = -1;
        private int currentInstanceCount = UnknownInstanceCount;
        #endregion


        public FeaturesNode(object tag, TreeListBase owner) : base(tag,owner)
        {

            // Subscribes only if the model can be found as a QuadriModel when the node is created;
            // otherwise this node gets no change events.
            RegisterEvents();
        }

        static FeaturesNode()
        {

            // Runs once per type, so actions and the image are registered for all FeaturesNode
            // instances together.
            RegisterActions();

            RegisterImages();

            // Guarded so a second load does not add the key twice, which Add would reject.
            if (!Images.Keys.Contains(ImageFeatures))
            {
                var baseSvgImageHelper = Cyvovo.Core.UI.Utils.BaseSvgImageHelper.Create();
                // Renders the embedded SVG resource to a bitmap at the shared s_ImageSize.
                Images.Add(ImageFeatures, baseSvgImageHelper.ConvertSvgToBitmap_FromResource("ExplorerFeatureType_svg", ConfigurationResources.ExplorerFeatureType_svg, s_ImageSize.Width, s_ImageSize.Height));
                NotifyImageAdded();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Looks the model up again by ModelId, so handlers come off only when that lookup
            // still returns the same QuadriModel.
            UnRegisterEvents();
            base.Dispose(disposing);
        }

        public override string ImageKey
        {
            get
            {
                return ImageFeatures;
            }
        }

      

        /// <summary>
        /// Each of the three presentation actions is allowed on a multi-selection of these nodes.
        /// </summary>
        private static void RegisterActions()
        {
            // Launch presentations
            RegisterActionId(typeof(Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes.FeaturesNode),
                ActionIdWindow3D, supportsMultiSelect: true);

            RegisterActionId(typeof(Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes.FeaturesNode),
                ActionIdWindow2D, supportsMultiSelect: true);

            RegisterActionId(typeof(Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes.FeaturesNode), 
                 ActionIdWindowHTMLReport, supportsMultiSelect: true);

        }

        public override bool IsPartOfActiveModel
        {
            get
            {
                // Reference comparison: the node counts as active only if the model found for its
                // query is the active model object.
                IModel model = ApplicationBase.DataManager.FindModel(Features.ModelId);
                return model == ApplicationBase.DataManager.ActiveModel;
            }
        }

        public override int SortKey
        {
            // Sort position among siblings; the result features and result net elements nodes use
            // 1 and 3.
            get { return 2; }
        }

        public override ChildSortType ChildrenSortType
        {
            get { return ChildSortType.SortKeyThenText; }
        }

        private void RegisterEvents()
        {
            QuadriModel model = ApplicationBase.DataManager.FindModel(Features.ModelId) as QuadriModel;
            if (model != null)
            {
                model.BatchUpdatePerformed += ObjectModelBatchUpdatePerformedHandler;
                model.ObjectsAdded += ObjectModelObjectsAddedOrRemoved;
                model.ObjectsRemoved += ObjectModelObjectsAddedOrRemoved;
            }
        }

        private void UnRegisterEvents()
        {
            QuadriModel model = ApplicationBase.DataManager.FindModel(Features.ModelId) as QuadriModel;
            if (model != null)
            {
                model.BatchUpdatePerformed -= ObjectModelBatchUpdatePerformedHandler;
                model.ObjectsAdded -= ObjectModelObjectsAddedOrRemoved;
                model.ObjectsRemoved -= ObjectModelObjectsAddedOrRemoved;
            }
        }

        private void ObjectModelObjectsAddedOrRemoved(object sender, ObjectModelEventArgs e)
        {
            // Resetting first means the Counter read triggered by the notification re-runs the
            // query instead of returning the stale value.
            InvalidateInstanceCount();
            NotifyPropertyChanged();
        }

        private void ObjectModelBatchUpdatePerformedHandler(object sender, ObjectModelBatchEventArgs e)
        {
            InvalidateInstanceCount();
            NotifyPropertyChanged();
        }
        

        public IQuery Features
        {
            // Direct cast: a Tag that is not an IQuery throws here, and every member built on
            // Features depends on it.
            get { return (IQuery)Tag; }
        }

        public override int HashCode
        {
            get
            {
                return Features.GetHashCode();
            }
        }

        public override string DisplayText
        {
            get
            {
                return Resources.Node_Features;
            }
        }

        public override bool ChildrenLoaded()
        {
            // True once GetChildren has run, even if it produced no children.
            return m_Children != null;
        }


        public override string ToolTip
        {
            get
            {
                return Resources.QueryNodeToolTip;
            }
        }

        public override bool ShouldExpand(TreeListNodeFilter filter)
        {
            // Expands only when the filter includes features and names at least one feature type.
            return filter.IncludeFeatures && filter.FeatureTypes.Count > 0;
        }

        public override BindingList<ExplorerViewNodeBase> GetChildren()
        {
            // The cached list is returned on later calls; after the first build, only AddChild
            // changes it.
            if (m_Children != null)
                return m_Children;

            m_Children = new BindingList<ExplorerViewNodeBase>();
            // Created together with the list so GetChild and GenerateChildrenByFeatureType always
            // have an index once children exist.
            m_ChildrenHashCodes = new Dictionary<int, QuadriFeatureTypeNode>();

            // Direct cast: a model that is not a QuadriModel throws here. A model that cannot be
            // found leaves the node without children.
            QuadriModel model = (QuadriModel)ApplicationBase.DataManager.FindModel(Features.ModelId);

            // 'as' cast: any other query type yields null and falls through to the whole-project
            // branch.
            QuadriSubModelQuery query = Features as QuadriSubModelQuery;

            if (query != null && model != null) // Show only submodel
            {
                List<QuadriSubModel> submodelLst = model.Project.GetAllSubModels();
                // Linear search for the submodel whose GUID matches the query; the first match
                // wins, and no match leaves the node without children.
                foreach (QuadriSubModel submodel in submodelLst)
                {
                    if (submodel.GUID == query.SubModelGuid)
                    {
                        GenerateChildrenByFeatureType(submodel);
                        break;
                    }
                }
            }
            else if (Features is QuadriFeatureQuery && model != null) // Show all, we don't have a query for all submodels
            {
                GenerateChildrenByFeatureType(model.Project);
            }
            
            return m_Children;
        }

        private void GenerateChildrenByFeatureType(QuadriProjectBase project)
        {
            // For each feature type of the project, asks Owner which features to present, and adds
            // a node only when at least one is returned. Example: three types for which Owner
            // returns 5 features, none and null give one child.
            if (project == null) return;

            foreach (QuadriFeatureTypeItem ft in project.FeatureTypes.Values)
            {
                QuadriFeatureSet fs = Owner.GetFeaturesToPresent(ft);
                if (fs != null && fs.Count > 0)
                {
                    QuadriFeatureTypeNode node = new QuadriFeatureTypeNode(ft, Owner);

                    m_Children.Add(node);
                    // Dictionary.Add throws if two children share a HashCode.
                    m_ChildrenHashCodes.Add(node.HashCode, node);
                }
            }
        }

        public QuadriFeatureTypeNode GetChild(QuadriFeatureTypeItem ft)
        {
            QuadriFeatureTypeNode node;
            // Finds a child only when the node's HashCode equals the item's GetHashCode. It
            // returns null when nothing matches, and it needs GetChildren to have run, since the
            // index is null before that.
            m_ChildrenHashCodes.TryGetValue(ft.GetHashCode(), out node);
            return node;
        }

        public override void AddChild(object newItem)
        {
            // Children never built are left to GetChildren, which builds them all.
            if(m_Children == null)
            {
                return;
            }
            if (m_ChildrenHashCodes == null)
            {
                // Recreated defensively so the Add below cannot hit a null index.
                m_ChildrenHashCodes = new Dictionary<int, QuadriFeatureTypeNode>();
            }
            
            // Items that are not feature types are ignored.
            QuadriFeatureTypeItem item = newItem as QuadriFeatureTypeItem;
            if (item != null)
            {
                QuadriFeatureTypeNode newNode = new QuadriFeatureTypeNode(newItem, Owner);
                m_Children.Add(newNode);
                
                m_ChildrenHashCodes.Add(newNode.HashCode, newNode);
                
                // The count comes from the query, not the children, so it is reset rather than
                // incremented.
                InvalidateInstanceCount();
            }
        }

        public override int? Counter
        {
            get
            {
                return GetInstanceCount();
            }
        }

        /// <summary>
        /// Cached: returns the stored value until InvalidateInstanceCount sets it back to -1.
        /// </summary>
        private int GetInstanceCount()
        {
            // Only do a DB query if the instance count is not yet calculated
            // InvalidateInstanceCount() will reset the variable and causing new calculation
            if (currentInstanceCount != UnknownInstanceCount)
                return currentInstanceCount;

            // Trigger querycount
            IObjectSet set = ApplicationBase.DataManager.RunQueryInMemory(Features);
            // A null result is cached as 0, so the query is not re-run until the next
            // invalidation.
            if (set != null)
            {
                /* Always calculate the instance count since it may be multiple entities pr guid when not 
                 * running developer mode and that is used to calculate the instancecount
                 */
                if (!Novapoint.ShowDeveloperInfo && set is QuadriFeatureSet)
                {
                    // Outside developer mode a feature set reports its non-proxy features; in
                    // developer mode, or for any other set type, the raw Count is used.
                    currentInstanceCount = ((QuadriFeatureSet)set).GetNumberOfNonProxyFeatures();
                }
                else
                {
                    currentInstanceCount = set.Count;
                }

                IDisposable disposable = set as IDisposable;
                // The set is released after counting; only the number is kept.
                if (disposable != null) disposable.Dispose();
            }
            else
            {
                currentInstanceCount = 0;
            }
            return currentInstanceCount;
        }

        public void InvalidateInstanceCountAllChildren()
        {
            // Resets only the children's caches, not this node's own, and needs the children to
            // have been built.
            foreach (ExplorerViewNodeBase child in m_Children)
                child.InvalidateInstanceCount();
        }

        public override void InvalidateInstanceCount()
        {
            currentInstanceCount = UnknownInstanceCount;
        }
    }
}
