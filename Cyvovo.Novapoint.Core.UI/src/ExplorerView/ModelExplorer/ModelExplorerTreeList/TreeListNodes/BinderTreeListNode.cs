/*
 * Subclasses the DevExpress tree-list node, overriding HasChildren to pass reads and writes
 * straight to the base.
 */
using DevExpress.XtraTreeList.Nodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.ModelExplorer.ModelExplorerTreeList.TreeListNodes
{
    internal class BinderTreeListNode : TreeListNode
    {
        public override bool HasChildren { get { return base.HasChildren; } set { base.HasChildren = value; } }

    }
}
