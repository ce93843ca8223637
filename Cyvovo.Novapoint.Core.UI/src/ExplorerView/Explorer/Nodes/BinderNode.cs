/*
 * Shows a binder as an explorer tree node whose children are its models. The static constructor
 * registers the binder icon once, guarded by its image key, and then the node's context menu
 * actions. GetChildren builds the children on first call: QuadriModel and UnloadedModelProxy get
 * their own node types, and any other model is offered to every registered plugin, each non-null
 * node a plugin returns becoming a child. After that the list follows the binder through the
 * ModelAdded and ModelRemoved handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Cyvovo.Core;
using Cyvovo.Core.Analytics;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.Utils;
using DevExpress.Utils;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    public class BinderNode : ExplorerViewNodeBase
    {
        public const string ImageBinder = "binder_16";

        static BinderNode()
        {
            RegisterImages();

            // Added only if the key is not already present; NotifyImageAdded runs only when the
            // image is added here.
            if (!ExplorerViewNodeBase.Images.Keys.Contains(ImageBinder))
            {
                BaseSvgImageHelper helper = BaseSvgImageHelper.Create();
                Images.Add(ImageBinder, helper.ConvertSvgToBitmap_FromResource("ExplorerBinder_svg", ConfigurationResources.ExplorerBinder_svg, s_ImageSize.Width, s_ImageSize.Height));
                NotifyImageAdded();
            }

            RegisterActions();
        }

        /// <summary>
        /// Subscribes to the binder's events as soon as the node is built; models added or removed
        /// before the children list is built are left to GetChildren.
        /// </summary>
        public BinderNode(object tag, TreeListBase owner) : base(tag, owner)
        {
            RegisterEvents();
        }

        private void RegisterEvents()
        {
            this.Binder.ModelAdded += new EventHandler<ModelSetEventArgs>(ModelAdded);
            this.Binder.ModelRemoved += new EventHandler<ModelSetEventArgs>(ModelRemoved);
        }

        /// <summary>
        /// Creates new delegates for the same methods on this instance; event removal matches by
        /// target and method, so this undoes RegisterEvents.
        /// </summary>
        private void UnRegisterEvents()
        {
            this.Binder.ModelAdded -= new EventHandler<ModelSetEventArgs>(ModelAdded);
            this.Binder.ModelRemoved -= new EventHandler<ModelSetEventArgs>(ModelRemoved);
        }

        /// <summary>
        /// Only events from this node's own binder are handled, and only once the children list is
        /// built. The first child whose Tag equals the removed model is dropped from both the list
        /// and the base tree.
        /// </summary>
        private void ModelRemoved(Object sender, ModelSetEventArgs e)
        {
            if (m_Children == null)
                return;

            IModel model = e.Model;
            Binder binder = sender as Binder;
            ExplorerViewNodeBase deleteNode = null;

            if (binder != null && model != null && binder.Equals(this.Binder))
            {
                foreach (ExplorerViewNodeBase child in m_Children)
                {
                    // Compared with Equals, so a model equal to the removed one is found, not only
                    // the same instance.
                    if (child.Tag.Equals(model))
                    {
                        deleteNode = child;
                        break;
                    }
                }

                if (deleteNode != null)
                {
                    m_Children.Remove(deleteNode);
                    // Removed from both the cached list and the base tree so the two stay in step.
                    base.RemoveChild(deleteNode);
                }
            }
        }

        /// <summary>
        /// Adds a child for a model added to this node's binder. Until GetChildren has run
        /// m_Children stays null, and GetChildren then builds a child for every model.
        /// </summary>
        private void ModelAdded(Object sender, ModelSetEventArgs e)
        {
            if (m_Children == null)
                return;

            IModel model = e.Model;
            Binder binder = sender as Binder;
            if (binder != null && model != null && binder.Equals(this.Binder))
            {
                if (model is QuadriModel QModel)
                {
                    QuadriModelNode Node = new QuadriModelNode(QModel, Owner);
                    m_Children.Add(Node);
                }
                else if (model is UnloadedModelProxy)
                {
                    UnloadedModelProxyNode Node = new UnloadedModelProxyNode((UnloadedModelProxy)model, Owner);
                    m_Children.Add(Node);
                }
                else
                {
                    // Several plugins may each return a node for the same model, giving one child
                    // per plugin; a model no plugin handles gets no child.
                    Dictionary<string, IModelNodePlugin> plugins = VirtualExplorerTreeList.GetModelNodePlugins();
                    foreach (KeyValuePair<string, IModelNodePlugin> plugin in plugins)
                    {
                        ExplorerViewNodeBase node = plugin.Value.GetNodeForModel(model, Owner);
                        if (node != null)
                        {
                            m_Children.Add(node);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tag must be a Binder; the cast throws otherwise.
        /// </summary>
        public Binder Binder => (Binder)Tag;

        public override string DisplayText => Binder.Name;
        /// <summary>
        /// Uses the binder's hash code, so two nodes on the same binder share it.
        /// </summary>
        public override int HashCode => Binder.GetHashCode();

        public override ChildSortType ChildrenSortType => ChildSortType.SortKey;

        /// <summary>
        /// Binder nodes always report that they expand automatically.
        /// </summary>
        public override bool AutoExpand
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Built on first call from the binder's current models and cached; later calls return the
        /// same list, which the event handlers then change in place.
        /// </summary>
        public override BindingList<ExplorerViewNodeBase> GetChildren()
        {
            if (m_Children == null)
            {
                m_Children = new BindingList<ExplorerViewNodeBase>();

                foreach (IModel model in Binder.Models)
                {
                    if (model is QuadriModel QModel)
                    {
                        QuadriModelNode Node = new QuadriModelNode(QModel, Owner);
                        m_Children.Add(Node);
                    }
                    else if (model is UnloadedModelProxy)
                    {
                        UnloadedModelProxyNode Node = new UnloadedModelProxyNode((UnloadedModelProxy)model, Owner);
                        m_Children.Add(Node);
                    }
                    else
                    {
                        Dictionary<string, IModelNodePlugin> plugins = VirtualExplorerTreeList.GetModelNodePlugins();
                        foreach (KeyValuePair<string, IModelNodePlugin> plugin in plugins)
                        {
                            ExplorerViewNodeBase node = plugin.Value.GetNodeForModel(model, Owner);
                            if (node != null)
                            {
                                m_Children.Add(node);
                            }
                        }
                    }
                }
            }

            return m_Children;
        }

        public override string ToolTip
        {
            get
            {
                StringBuilder result = new StringBuilder();
                // A binder with an empty name skips the name line; the two resource lines always
                // follow, separated by a blank line.
                if (Binder.Name != String.Empty)
                {
                    result.AppendLine(Binder.Name);
                }
                result.AppendLine(Resources.BinderNodeToolTipBinder);
                result.AppendLine();
                result.AppendLine(Resources.BinderNodeToolTip);

                return result.ToString();
            }
        }

        /// <summary>
        /// Runs once from the static constructor; the last five entries are registered only if
        /// Novapoint.ShowDeveloperInfo is true at that moment, so changing it later has no effect.
        /// </summary>
        private static void RegisterActions()
        {
            RegisterActionId(typeof(BinderNode), "Cyvovo.Novapoint.BinderActions.NewModel", false, false);
            RegisterActionId(typeof(BinderNode), "-", false, false);
            RegisterActionId(typeof(BinderNode), "Cyvovo.Novapoint.BinderActions.OpenBinderQuadriModelOrFile", false, false);
            RegisterActionId(typeof(BinderNode), "Cyvovo.Novapoint.Core.Server.UI.ServerActions.OpenServerWorkset", false, false);
            RegisterActionId(typeof(BinderNode), "Cyvovo.Novapoint.Core.Server.UI.ServerActions.AddQuadriDCMProjectContextMenu", false, false);
            RegisterActionId(typeof(BinderNode), "Cyvovo.Novapoint.QuadriConfigurationUtilitiesAction", false, false);

            if (!Novapoint.ShowDeveloperInfo) return;

            RegisterActionId(typeof(BinderNode), "-", false, false);
            RegisterActionId(typeof(BinderNode), "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugOpenSettingsFile", false, false);
            RegisterActionId(typeof(BinderNode), "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugOpenFolderWindowsExplorer", false, false);
            RegisterActionId(typeof(BinderNode), "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.DebugExpandAll", false, false);
            RegisterActionId(typeof(BinderNode), "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.TotalWatch", false, false);
        }

        public override string ImageKey { get { return ImageBinder; } }
    }
}
