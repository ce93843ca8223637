/*
 * A tree node wraps a QuadriRefLinkPartSet held in its Tag. It shows a fixed resource label, uses
 * the set's Count as its counter, and lists one child node per part.
 */
using System;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Novapoint.Core.UI.ExplorerView.Explorer.Nodes;
using Cyvovo.Novapoint.Core;
using System.ComponentModel;
using Novapoint.Core.Resources;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    internal class QuadriRefLinkPartSetNode : ExplorerViewNodeBase
    {
        public QuadriRefLinkPartSetNode(object tag, TreeListBase owner) : base(tag, owner)
        {
        }

        static QuadriRefLinkPartSetNode()
        {
            RegisterImages();
            RegisterActions();
        }

        public QuadriRefLinkPartSet QuadriRefLinkPartSet
        {
            get { return (QuadriRefLinkPartSet)Tag; }
        }

        public override string DisplayText
        {
            get
            {
                // Null guard so an empty Tag shows a blank label instead of throwing.
                if(QuadriRefLinkPartSet == null) return "";
                return Resources.LinkParts;
            }
        }

        public override int HashCode
        {
            get
            {
                // Node identity follows the wrapped set's hash.
                return QuadriRefLinkPartSet.GetHashCode();  
            } 
        }

        public override string State
        {
            get 
            {
                if(QuadriRefLinkPartSet == null) return "";
                return "State";
            }
        }
        
        public override int? Counter
        {
            get
            {
                // Read straight from the set on each access, with no cached count, unlike the
                // feature nodes.
                return QuadriRefLinkPartSet.Count;
            }
        }

        /// <summary>
        /// The set is made only for a link with parts, and belongs to the active model when its
        /// link does.
        /// </summary>
        public override bool IsPartOfActiveModel => QuadriRefLinkPartSet.GetItem(0).RefLink.Model == ApplicationBase.DataManager.ActiveModel;

        public override bool CanRename()
        {
            // The label is fixed resource text, so renaming is refused.
            return false;
        }

        public override BindingList<ExplorerViewNodeBase> GetChildren()
        {
            if (m_Children == null)
            {
                m_Children = new BindingList<ExplorerViewNodeBase>();
                // Children follow the set's index order from 0 to Count-1, and are built once;
                // later changes to the set are not reflected.
                for (int i = 0; i < QuadriRefLinkPartSet.Count; i++)
                {
                    QuadriRefLinkPart part = QuadriRefLinkPartSet.GetItem(i);
                    QuadriRefLinkPartNode node = new QuadriRefLinkPartNode(part, Owner);
                    m_Children.Add(node);
                }
            }
            return m_Children;
        }

        private static void RegisterActions()
        {
        }

        public override string ImageKey
        {
            get
            {
                // No image is shown for this node, and no secondary image either.
                return "";
            }
        }

        public override string SecondaryImageKey
        {
            get
            {
                return null;
            }
        }
    }
}
