/*
 * Registers the context-menu actions for a feature node that sits under another feature node, and
 * keeps a link back to that parent node. The static constructor runs the registration once for the
 * type, before the first instance is made, so each instance only stores its tag, owner and parent.
 */
using Cyvovo.Core.Model;
using Cyvovo.Core.Model.Queries;
using Cyvovo.Novapoint.Core;
using NovaPoint.Core;
using Cyvovo.Core.Application;
using Cyvovo.Core.UI.Navigation;
using Cyvovo.Core.UI.Base;



namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    /// <summary>
    /// Feature node shown under another feature node; ParentFeatureNode keeps the node it hangs
    /// under.
    /// </summary>
    public class QuadriAssociatedFeatureItemNode : QuadriFeatureItemNode
    {
        #region Public Vars

        /// <summary>
        /// Set straight from the constructor argument with no check, so a null parent is stored as
        /// it is.
        /// </summary>
        public QuadriFeatureItemNode ParentFeatureNode;

        #endregion

        #region Construct
        public QuadriAssociatedFeatureItemNode(object tag, QuadriFeatureItemNode parent, TreeListBase owner) : base(tag,owner)
        {
            // The base constructor has already run with tag and owner, so any base logic during
            // construction still sees this field as null.
            ParentFeatureNode = parent;
        }

        static QuadriAssociatedFeatureItemNode()
        {
            // Inside this class the name resolves to the hiding method declared below, not the
            // base RegisterActions.
            RegisterActions();
        }

        #endregion

        #region Protected Static Methods

        /// <summary>
        /// Hides the base RegisterActions, so the static constructor registers this list for this
        /// type; the order of calls is the menu order and "-" adds a separator.
        /// </summary>
        protected static new void RegisterActions()
        {
            // Zoom to...
            RegisterActionId(typeof(Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes.QuadriAssociatedFeatureItemNode),
                "Cyvovo.Core.UI.Navigation.ZoomToSelection:ExplorerContextMenu", true, supportsMultiSelect: true);

            // The three presentation windows follow the zoom action, and each allows multi-select.
            RegisterActionId(typeof(Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes.QuadriAssociatedFeatureItemNode),
                ActionIdWindow3D, supportsMultiSelect: true);

            RegisterActionId(typeof(Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes.QuadriAssociatedFeatureItemNode),
                ActionIdWindow2D, supportsMultiSelect: true);

            RegisterActionId(typeof(Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes.QuadriAssociatedFeatureItemNode),
                 ActionIdWindowHTMLReport, supportsMultiSelect: true);

            // This first separator splits the view actions from rename.
            RegisterActionId(typeof(Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes.QuadriAssociatedFeatureItemNode),
                "-", supportsMultiSelect: true);

            // Rename and the next two actions are registered without
            // supportsMultiSelect, unlike the others.
            RegisterActionId(typeof(Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes.QuadriAssociatedFeatureItemNode),
                "Cyvovo.Novapoint.Core.UI.ExplorerView.VirtualExplorerTreeList.RenameTreeNode");

            // The second separator falls between rename and the validate and task actions.
            RegisterActionId(typeof(Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes.QuadriAssociatedFeatureItemNode), "-", supportsMultiSelect: true);

            RegisterActionId(typeof(QuadriAssociatedFeatureItemNode),
               "Cyvovo.Novapoint.BinderActions.ValidateFeature", supportsMultiSelect: true);

            // This call and ShowProperties pass no supportsMultiSelect argument, so they use
            // whatever default RegisterActionId has.
            RegisterActionId(typeof(QuadriAssociatedFeatureItemNode),
                "Cyvovo.Novapoint.BinderActions.SelectCorrespondingTasks");
            //// Show properties
            RegisterActionId(typeof(QuadriAssociatedFeatureItemNode),
               "Novapoint.Core.UI.PropertyPresentation.PropertyView.ShowProperties");
            // The last separator leaves the JSON view on its own at the end of the menu.
            RegisterActionId(typeof(QuadriAssociatedFeatureItemNode), "-", supportsMultiSelect: true);

            // This call also passes no supportsMultiSelect argument.
            RegisterActionId(typeof(QuadriAssociatedFeatureItemNode),
               "Cyvovo.Novapoint.QuadriModelActions.ShowObjectAsJson");



        }
        #endregion
    }
}
