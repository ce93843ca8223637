/*
 * Groups a list of sub-models under a single folder node that cannot be renamed, copied or cut.
 * The list itself is the node's tag, and the optional counter shows how many sub-models the list
 * holds. The folder does not expand automatically, and its SortKey of 1 places it ahead of
 * siblings with higher keys when the parent sorts by key.
 */
namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes
{
    using System;
    using System.Collections.Generic;
    using Cyvovo.Core.UI.VisualNodes;

    public class SubModelFolderNode : ExplorerNodeBase
    {
        public SubModelFolderNode(List<QuadriSubModel> submodels, ModelExplorerControl parent)
            : base(submodels, parent)
        {
            // The null check runs after the base constructor has already been called with the
            // list; a null list then fails here with an ArgumentNullException.
            if (submodels == null)
            {
                throw new ArgumentNullException("submodels");
            }
        }

        internal List<QuadriSubModel> SubModels
        {
            // The cast assumes the tag is still the list that was passed to the constructor.
            get { return (List<QuadriSubModel>)Tag; }
        }

        public override bool AutoExpand
        {
            get { return false; }
        }

        public override bool CanRename()
        {
            return false;
        }

        public override bool CanCopy()
        {
            return false;
        }

        public override bool CanCut()
        {
            return false;
        }

        protected override void RegisterEventHandlers(object tag)
        {
            base.RegisterEventHandlers(tag);
        }

        protected override void UnregisterEventHandlers(object tag)
        {
            base.UnregisterEventHandlers(tag);
        }

        public override void RegisterImages()
        {
            RegisterImageKey("QuadriDCMProject_16", ConfigurationResources.QuadriDCMProject_16);
        }

        public override string ExtraText
        {
            get
            {
                if (ShowCountersForNodes)
                {
                    // Three sub-models in the list show as "(3)".
                    return String.Format("({0})", InstanceCount);
                }

                return "";
            }
        }

        public override string ToolTip
        {
            get { return Resources.QuadriModelNodeToolTipQuadriModel + Environment.NewLine; }
        }

        public override RenderHint RenderHint
        {
            get { return RenderHint.None; }
        }

        public override string ImageKey
        {
            get { return "QuadriDCMProject_16"; }
        }

        public override string Text
        {
            get { return Resources.SubModelFolder;}
            // Assignments are ignored, so the folder label always comes from the resource string.
            set {  }
        }

        public override ChildSortType ChildrenSortType
        {
            get { return ChildSortType.Chronological; }
        }

        public override int SortKey
        {
            get
            {
                return 1;
            }
        }
        
        public int InstanceCount
        {
            get { return SubModels.Count; }
        }
    }
}
