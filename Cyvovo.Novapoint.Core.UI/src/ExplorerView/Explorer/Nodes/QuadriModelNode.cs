/*
 * Represents one QuadriModel, held in the node's Tag, as a node in the explorer tree. It supplies
 * the node's text, icon, tooltip, sort position and child nodes. The node subscribes to the
 * binder's active-model event and to the model's modified and task-reload events, and it calls
 * NotifyPropertyChanged whenever any of them fires. Child nodes are built lazily on the first
 * GetChildren call: a task-root node, optional features and net-element nodes depending on view
 * settings, and a sub-models node. The static constructor runs once for the type and fills the
 * shared image table and the context-menu action list. The constructor subscribes to events and
 * Dispose unsubscribes; both look up Novapoint.CurrentBinder at the moment they run.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;

using DevExpress.XtraEditors;

using Cyvovo.Core;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.UserControls.DialogTools;
using Cyvovo.Core.UI.Utils;
using Cyvovo.Novapoint.Core;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    public class QuadriModelNode : ExplorerViewNodeBase
    {
        /// <summary>
        /// Set only by GenerateChildren when ShowFeatures is on, so it stays null until children
        /// have been generated with features shown.
        /// </summary>
        private FeaturesNode m_FeaturesNode;

        /// <summary>
        /// Keys into the shared Images table. The static constructor adds each key only if no other
        /// node type has registered it already.
        /// </summary>
        public const string ImageQuadriModel = "quadri_model_16";
        public const string ImageQuadriModelShared = "quadri_model_shared_16";
        public const string ImageQuadriModelReference = "model_referencetype_link_16";
        public const string ImageQuadriModelSharedInactive = "quadri_model_shared_inactive_16";

        /// <summary>
        /// Cached flag, updated only at construction and by ActiveModelChanged. IsPartOfActiveModel
        /// and ImageKey compare against the data manager's active model live instead.
        /// </summary>
        private bool m_IsActive;


        public QuadriModelNode(object tag, TreeListBase owner)
            : base(tag, owner)
        {
            // Seeds the flag, because ActiveModelChanged only fires on later changes and would
            // otherwise leave a node created for the already-active model marked inactive.
            m_IsActive = ApplicationBase.DataManager.ActiveModel == Model;
            RegisterEventHandlers();
        }

        public bool IsActive
        {
            get { return m_IsActive; }
        }

        protected override void Dispose(bool disposing)
        {
            UnRegisterEventHandlers();
            base.Dispose(disposing);
        }

        private void RegisterEventHandlers()
        {
            Cyvovo.Novapoint.Core.Binder binder = Novapoint.CurrentBinder;

            // Without a current binder no active-model subscription is made, and m_IsActive then
            // keeps its constructor value.
            if (binder != null)
            {
                binder.ActiveModelChanged += ActiveModelChanged;
            }
            Model.ModifiedChanged += ModelModifiedChanged;
            // Subscribing to the Model's own events ties this node to that model for its lifetime,
            // so Dispose must run to remove the handlers.
            Model.TaskModelReloaded += new EventHandler(Model_TaskModelReloaded);
        }

        private void UnRegisterEventHandlers()
        {
            Cyvovo.Novapoint.Core.Binder binder = Novapoint.CurrentBinder;

            if (binder != null)
            {
                binder.ActiveModelChanged -= ActiveModelChanged;
            }
            Model.ModifiedChanged -= ModelModifiedChanged;
            // Removing a freshly created delegate still works, because delegates compare equal
            // when they share the same target and method.
            Model.TaskModelReloaded -= new EventHandler(Model_TaskModelReloaded);
        }

        /// <summary>
        /// Replaces the task-root child after the model reloads its tasks; children never built are
        /// left to GetChildren. The task-root child is kept first, as GenerateChildren puts it, so
        /// the loop body, which runs at most once because of the break, finds it. Feature,
        /// net-element and sub-model children stay as they are.
        /// </summary>
        private void Model_TaskModelReloaded(object sender, EventArgs e)
        {
            if (Model.TaskRoot != null)
            {
                if (m_Children == null)
                    return;

                foreach (ExplorerViewNodeBase child in m_Children)
                {
                    if (child is QuadriCompositeTaskDefinitionNode)
                    {
                        // Removing from the list being enumerated only works here because the
                        // break below ends the loop before the enumerator advances again.
                        m_Children.Remove(child);
                        RemoveChild(child);
                    }

                    if (Model.TaskRoot != null)
                    {
                        QuadriCompositeTaskDefinition root = (QuadriCompositeTaskDefinition)Model.TaskRoot;
                        QuadriCompositeTaskDefinitionNode childNode = new QuadriCompositeTaskDefinitionNode(root, Owner);
                        m_Children.Insert(0, childNode);
                    }
                    NotifyPropertyChanged();
                    break;
                }
            }
        }

        /// <summary>
        /// Raised when the model's modified state changes, so the tree can redraw this node.
        /// </summary>
        private void ModelModifiedChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Every model node receives this event, so the newly active node sets its flag to true and
        /// the previously active one sets it to false, and each redraws.
        /// </summary>
        private void ActiveModelChanged(object sender, ModelSetEventArgs e)
        {
            m_IsActive = e.Model == Model;
            NotifyPropertyChanged();
        }

        #region Images

        /// <summary>
        /// Runs once, before the type is first used. The Contains checks keep a key that is already
        /// registered from being added a second time to the Images table shared with other node
        /// types.
        /// </summary>
        static QuadriModelNode()
        {
            RegisterImages();
            if (!Images.Keys.Contains(ImageQuadriModel))
            {
                BaseSvgImageHelper svgHelper = BaseSvgImageHelper.Create();
                // The SVG resource is rasterised to a bitmap of s_ImageSize so it matches the
                // other tree icons. The reference icon below is already a bitmap and is added as
                // is.
                Images.Add(ImageQuadriModel, svgHelper.ConvertSvgToBitmap_FromResource("QuickBarSingleUserModel_svg", ConfigurationResources.QuickBarSingleUserModel_svg, s_ImageSize.Width, s_ImageSize.Height));
            }
            if (!Images.Keys.Contains(ImageQuadriModelShared))
            {
                BaseSvgImageHelper svgHelper = BaseSvgImageHelper.Create();
                Images.Add(ImageQuadriModelShared, svgHelper.ConvertSvgToBitmap_FromResource("ExplorerBinderDataSetCloud_svg", ConfigurationResources.ExplorerBinderDataSetCloud_svg, s_ImageSize.Width, s_ImageSize.Height));
            }
            if (!Images.Keys.Contains(ImageQuadriModelReference))
                Images.Add(ImageQuadriModelReference, ConfigurationResources.model_referencetype_link_16);
            if (!Images.Keys.Contains(ImageQuadriModelSharedInactive))
            {
                BaseSvgImageHelper svgHelper = BaseSvgImageHelper.Create();
                Images.Add(ImageQuadriModelSharedInactive, svgHelper.ConvertSvgToBitmap_FromResource("ExplorerBinderDataSetCloud_inactive_svg", ConfigurationResources.ExplorerBinderDataSetCloud_inactive_svg, s_ImageSize.Width, s_ImageSize.Height));
            }
            // Called once, after all four keys are present, so listeners refresh their image lists
            // a single time.
            NotifyImageAdded();

            // Registered from the static constructor, so the developer-only actions depend on
            // Novapoint.ShowDeveloperInfo at the moment the type is first used, not later.
            RegisterActions();
        }

        #endregion

        #region ExplorerViewNode members

        public QuadriModel Model
        {
            // A Tag that is not a QuadriModel makes every member that reads Model throw
            // InvalidCastException.
            get { return (QuadriModel)Tag; }
        }

        public override string DisplayText
        {
            get { return Model.Name; }
        }

        public override int HashCode
        {
            // Equal models give equal hash codes, so two nodes for the same model can be matched
            // by this value.
            get { return Model.GetHashCode(); }
        }

        public override bool AutoExpand
        {
            get { return true; }
        }

        public override bool IsPartOfActiveModel
        {
            // Unlike IsActive, this reads the active model every time it is called, so it is
            // current even when no binder event was received.
            get { return Model == ApplicationBase.DataManager.ActiveModel; }
        }

        public override ChildSortType ChildrenSortType
        {
            // Children are ordered by their own SortKey values rather than by display text.
            get { return ChildSortType.SortKey; }
        }

        public override int SortKey
        {
            get
            {
                Cyvovo.Novapoint.Core.Binder binder = Novapoint.CurrentBinder;
                // Requires a current binder. The result is the model's position in the binder's
                // model list, so nodes appear in binder order; a model missing from the list gets
                // IndexOf's -1.
                return binder.Models.IndexOf(Model);
            }
        }

        public override BindingList<ExplorerViewNodeBase> GetChildren()
        {
            // m_Children stays null until the first call, which lets RefreshChildren and
            // Model_TaskModelReloaded skip nodes whose children were never expanded.
            if (m_Children == null)
            {
                m_Children = new BindingList<ExplorerViewNodeBase>();
                GenerateChildren();
            }

            return m_Children;
        }

        /// <summary>
        /// A no-op when children were never built. Otherwise each child is detached through
        /// RemoveChild, the list is emptied and rebuilt, and the dirty flag and cached instance
        /// count are reset.
        /// </summary>
        public override void RefreshChildren()
        {
            if (m_Children == null)
                return;

            foreach (ExplorerViewNodeBase child in m_Children)
            {
                RemoveChild(child);
            }
            m_Children.Clear();
            GenerateChildren();
            HasDirtyChildren = false;
            InvalidateInstanceCount();
        }

        public override bool ShouldExpand(TreeListNodeFilter filter)
        {
            // For example, the active model with one task type in the filter and no feature types
            // returns true, while an inactive model always returns false.
            return Model == ApplicationBase.DataManager.ActiveModel
                && (filter.TaskTypes.Count > 0 || filter.FeatureTypes.Count > 0);
        }

        /// <summary>
        /// Appends children in a fixed order: task root, features, net elements, then sub-models.
        /// Each node after the task root appears only when its setting or data allows it.
        /// </summary>
        private void GenerateChildren()
        {
            if (Model.TaskRoot != null)
            {
                // Uses an as-cast, so a task root of another type gives the node a null definition
                // rather than throwing here.
                QuadriCompositeTaskDefinition taskRoot = Model.TaskRoot as QuadriCompositeTaskDefinition;
                QuadriCompositeTaskDefinitionNode taskRootNode = new QuadriCompositeTaskDefinitionNode(taskRoot, Owner);
                m_Children.Add(taskRootNode);
            }

            if (Owner.ViewSettings.ShowFeatures)
            {
                // The query is scoped to this model's ModelId, and SelectAll makes the features
                // node list every feature in it.
                QuadriFeatureQuery query = new QuadriFeatureQuery(Model.ModelId);
                query.SelectAll = true;
                m_FeaturesNode = new FeaturesNode(query, Owner);
                m_Children.Add(m_FeaturesNode);
            }

            if (Owner.ViewSettings.ShowNetElements)
            {
                QuadriNetElementQuery query = new QuadriNetElementQuery(Model.ModelId);
                query.SelectAll = true;
                NetElementsNode netElementsNode = new NetElementsNode(query, Owner);
                m_Children.Add(netElementsNode);
            }

            // Sub-models come from the model's Project. A null or empty result adds no node.
            var subModels = Model.Project.GetAllSubModels();
            if (subModels != null && subModels.Count > 0)
            {
                SubModelsNode subModelsNode = new SubModelsNode(subModels, Owner);
                m_Children.Add(subModelsNode);
            }
        }

        public FeaturesNode FeaturesNode
        {
            get { return m_FeaturesNode; }
        }

        /// <summary>
        /// Built fresh on each read from the name, a type line, the category text and an optional
        /// recovered note. In developer mode, when the model has a server source, server connection
        /// details are appended as well.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // An empty name adds no line, so the tooltip then starts with the type text.
                if (Model.Name != String.Empty)
                    sb.AppendLine(Model.Name);

                sb.AppendLine(Resources.QuadriModelNodeToolTipQuadriModel);
                sb.AppendLine();
                // QuadriModel reads the same Tag as Model, so these checks refer to the node's own
                // model.
                if (QuadriModel.Category == QuadriModelCategory.Server)
                    sb.Append(string.Format(Resources.QuadriModelNodeToolTipServer, QuadriModel.GetTypeRegistryId()));
                else
                    sb.Append(string.Format(Resources.QuadriModelNodeToolTip, QuadriModel.GetTypeRegistryId()));
                if (QuadriModel.IsRecovered)
                    sb.Append(Resources.QuadriModelNodeToolTip_Recovered);

                if (Novapoint.ShowDeveloperInfo)
                {
                    if (QuadriModel.ServerSource != null)
                    {
                        ServerItemProperties serverProperties = QuadriModel.ServerSource.Properties;
                        string schema = serverProperties.UseSSL ? "https" : "http";
                        bool defaultPort = serverProperties.UseSSL
                            ? serverProperties.Port == "443"
                            : serverProperties.Port == "80";
                        string baseAddress = defaultPort
                            ? schema + "://" + serverProperties.ServerName + "/" + serverProperties.ApplicationName + "/"
                            : schema + "://" + serverProperties.ServerName + ":" + serverProperties.Port + "/" + serverProperties.ApplicationName + "/";

                        bool isCloud = !string.IsNullOrEmpty(serverProperties.TcpsProjectId);
                        bool isHybrid = !string.IsNullOrEmpty(serverProperties.TcpsOrganizationId);

                        // A project ID outranks an organization ID. With both set, the type reads
                        // Quadri Cloud, yet both ID lines below are still printed, because
                        // isHybrid is also true.
                        string serverTypeDescription = isCloud ? "Quadri Cloud" : isHybrid ? "Hybrid" : "On-prem";

                        sb.AppendLine();
                        sb.AppendLine();
                        sb.AppendLine("Server type: " + serverTypeDescription);

                        if (isHybrid)
                            sb.AppendLine("TCPS Organization ID: " + serverProperties.TcpsOrganizationId);

                        if (isCloud)
                            sb.AppendLine("TCPS Project ID: " + serverProperties.TcpsProjectId);
                        // Region is printed only when it has a value.
                        if (serverProperties.Region.HasValue)
                            sb.AppendLine("Region: " + serverProperties.Region);

                        sb.AppendLine("Base Address: " + baseAddress);
                        sb.AppendLine("Schema: " + serverProperties.ModelSchemaName);
                        sb.AppendLine("Root Task Type Project ID: " + serverProperties.ProjectId);
                        sb.AppendLine("Workset ID: " + serverProperties.WorksetId);
                        sb.AppendLine("Workset Owner: " + serverProperties.UserName);
                    }
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Same cast as Model, but internal. It is used by ToolTip.
        /// </summary>
        internal QuadriModel QuadriModel
        {
            get { return (QuadriModel)Tag; }
        }

        #endregion

        #region Actions

        /// <summary>
        /// Registers the context-menu action IDs for this node type in menu order. "-" adds a
        /// separator. The false argument with supportsMultiSelect true marks the entries that
        /// remain available when several nodes are selected.
        /// </summary>
        private static void RegisterActions()
        {
            Type obj = typeof(QuadriModelNode);
            RegisterActionId(obj, "Cyvovo.Novapoint.QuadriModelActions.SetActiveModel", true);

            RegisterActionId(obj, "-");
            RegisterActionId(obj, ActionIdWindow3D, false, supportsMultiSelect: true);
            RegisterActionId(obj, ActionIdWindow2D, false, supportsMultiSelect: true);
            RegisterActionId(obj, "Cyvovo.Novapoint.Core.Tools.SelectionByQueryTool");
            RegisterActionId(obj, "Cyvovo.Novapoint.QuadriModelActions.SearchForId");
            RegisterActionId(obj, "Cyvovo.Novapoint.ShowTasksOfTypeGroupAction");
            RegisterActionId(obj, "Cyvovo.Novapoint.QuadriModelActions.ShowObjectSizes");
            RegisterActionId(obj, "-", false, supportsMultiSelect: true);

            RegisterActionId(obj, "Cyvovo.Novapoint.BinderActions.UpgradeModel");
            RegisterActionId(obj, "Cyvovo.Novapoint.BinderActions.RemoveModel", false, supportsMultiSelect: true);
            RegisterActionId(obj, "Cyvovo.Novapoint.BinderActions.UnloadModel", false, supportsMultiSelect: true);
            RegisterActionId(obj, "Cyvovo.Novapoint.BinderActions.UpgradeFeatureCatalogOfModel");

            RegisterActionId(obj, "-");
            RegisterActionId(obj, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.QuadriDCMReceiveAction");
            RegisterActionId(obj, "Cyvovo.Novapoint.Core.Server.UI.Tools.ShareToServerComprehensiveTool");
            RegisterActionId(obj, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.RefreshLockedBy");
            RegisterActionId(obj, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.DeleteWorkset");

            RegisterActionId(obj, "-");
            RegisterActionId(obj, "Cyvovo.Novapoint.ShowAreaOfInterestAction");
            RegisterActionId(obj, "Cyvovo.Novapoint.Tools.AreaOfInterestTool");
            RegisterActionId(obj, "Cyvovo.Novapoint.Tools.AreaOfInterestTool:Edit");

            RegisterActionId(obj, "-", false, supportsMultiSelect: true);
            RegisterActionId(obj, "Cyvovo.Novapoint.BinderActions.ValidateFeature", false, supportsMultiSelect: true);
            RegisterActionId(obj, "Cyvovo.Novapoint.BinderActions.ValidateTasks", false, supportsMultiSelect: true);

            RegisterActionId(obj, "-");
            RegisterActionId(obj, "Cyvovo.Novapoint.QuadriModelActions.DeleteAllNonResultObjects");
            RegisterActionId(obj, "Cyvovo.Novapoint.QuadriModelActions.CleanupAttachments");
            RegisterActionId(obj, "Cyvovo.Novapoint.QuadriModelActions.MakeTasksDependencyGraph");
            RegisterActionId(obj, "Cyvovo.Novapoint.QuadriModelActions.MakeNetElementsDependencyGraph");
            RegisterActionId(obj, "Cyvovo.Novapoint.QuadriModelActions.MakeFeaturesAssociationsGraph");

            // The developer-only block is decided once, at type initialisation, so changing
            // ShowDeveloperInfo afterwards does not add or remove these entries.
            if (Novapoint.ShowDeveloperInfo)
            {
                RegisterActionId(obj, "-");
                RegisterActionId(obj, "Cyvovo.Novapoint.QuadriModelActions.MakeGroupTaskOfNonResultObjects");
                RegisterActionId(obj, "Cyvovo.Novapoint.QuadriModelActions.DebugUpgradeTaskModelToSqlite");
                RegisterActionId(obj, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.DebugDisconnectWorkset");
                RegisterActionId(obj, "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugBatchUpdate");
                RegisterActionId(obj, "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugReloadModel");
                RegisterActionId(obj, "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugRollbackAndReload");
                RegisterActionId(obj, "Cyvovo.Novapoint.Core.Server.UI.ServerActions.DebugCheckForLocalChangesToReadOnlyObjects");
                RegisterActionId(obj, "Cyvovo.Novapoint.BinderActions.DebugValidateAllObjects");
                RegisterActionId(obj, "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugValidateResultQueries");
                RegisterActionId(obj, "Cyvovo.Novapoint.BinderActions.DebugTriggerAccessManager");
                RegisterActionId(obj, "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.ChangeAllTaskAndFeatureNames");
                RegisterActionId(obj, "Cyvovo.Novapoint.Core.PresentationTools.PlanPresentationTool:DebugBuildDrawingTest");
                RegisterActionId(obj, "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugCreateDummySubModel");
                RegisterActionId(obj, "Cyvovo.Novapoint.QuadriModelActions.DebugWriteTasksToFile");
                RegisterActionId(obj, "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugQuadriDatabaseViewer");
                RegisterActionId(obj, "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugFeatureCatalogueEditor");
                RegisterActionId(obj, "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugQDump");
                RegisterActionId(obj, "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugOpenInQMM");
                RegisterActionId(obj, "Cyvovo.Novapoint.QuadriModelActions.EditGDTasksAsJson");
                RegisterActionId(obj, "Cyvovo.Novapoint.QuadriModelActions.EditDataSetAsJson");
                RegisterActionId(obj, "Cyvovo.Novapoint.QuadriModelActions.DiffModelsAsJson", false, supportsMultiSelect: true);
                RegisterActionId(obj, "Cyvovo.Novapoint.QuadriModelActions.DiffModelsAsJsonNoStates", false, supportsMultiSelect: true);
                RegisterActionId(obj, "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugOpenFolderWindowsExplorer");
            }
        }

        #endregion

        #region TreeListNode itemplate

        public override string ImageKey
        {
            get
            {
                // The default used for any category not listed in the switch.
                string imageName = ImageQuadriModel;
                switch (Model.Category)
                {
                    case QuadriModelCategory.Normal:        imageName = ImageQuadriModel; break;
                    case QuadriModelCategory.Server:
                        Cyvovo.Core.Model.IModel activeModel = ApplicationBase.DataManager.ActiveModel;
                        // Server models compare against the live active model, so the shared icon
                        // shows only for the active one and every other server model gets the
                        // inactive icon.
                        imageName = Model == activeModel ? ImageQuadriModelShared : ImageQuadriModelSharedInactive;
                        break;
                    case QuadriModelCategory.Reference:     imageName = ImageQuadriModelReference; break;
                }

                return imageName;
            }
        }
        #endregion
    }

}
