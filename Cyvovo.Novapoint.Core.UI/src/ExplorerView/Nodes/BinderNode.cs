/*
 * Presents a binder as a node in the explorer tree. The node shows the binder's name, a fixed icon
 * and a two-line tooltip built from two resource strings. It expands automatically and keeps its
 * children in chronological order; beyond the base class it subscribes to no events of its own.
 */
using System;
using Divelements.SandGrid;
using Cyvovo.Core;
using Cyvovo.Core.Application;
using Cyvovo.Core.Selection;
using Cyvovo.Core.UI.VisualNodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes
{
    public class BinderNode : ExplorerNodeBase
    {
        /// <summary>
        /// Kept next to the base tag so that Text can read the name; when it is null the node shows
        /// an empty label instead.
        /// </summary>
        Binder m_Binder;

        public BinderNode(Binder binder, ModelExplorerControl parent)
            : base(binder, parent) 
        {
            m_Binder = binder;
        }

        public override bool AutoExpand
        {
            get { return true; }
        }

        protected override void RegisterEventHandlers(object tag)
        {
            base.RegisterEventHandlers(tag);
        }

        protected override void UnregisterEventHandlers(object tag)
        {
            base.UnregisterEventHandlers(tag);
        }

        public override string Text
        {
            get
            {
                if(m_Binder != null)
                {
                    return m_Binder.Name;
                }
                return "";
            }
            // Assignments are ignored, so editing the label in the tree does not rename the
            // binder.
            set { }
        }

        public override string ToolTip
        {
            get { return Resources.BinderNodeToolTipBinder + Environment.NewLine + Resources.BinderNodeToolTip; }
        }

        public override ChildSortType ChildrenSortType
        {
            get { return ChildSortType.Chronological; }
        }

        public override RenderHint RenderHint
        {
            get { return RenderHint.None; }
        }

        public override void RegisterImages()
        {
            // The key registered here must match the one ImageKey returns, or the node would have
            // no icon.
            RegisterImageKey("binder_16", ConfigurationResources.binder_16);
        }

        public override string ImageKey
        {
            get { return "binder_16"; }
        }  
    }
}
