using System;
using System.Collections.Generic;
using DevExpress.XtraTreeList.Nodes;
using Cyvovo.Core.UI;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    /// <summary>
    /// Snapshot of a tree's display texts and expanded flags, restored later by matching nodes on
    /// their first-column text. At most one root entry is held.
    /// </summary>
    public class TreeStateForTreeListNode
    {
        private List<TreeStateNode> m_Nodes = new List<TreeStateNode>();
        private static readonly log4net.ILog m_Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public void Clear()
        {
            m_Nodes.Clear();
        }

        public void SaveState(TreeListNode rootNode)
        {
            // A null root keeps any previously saved state.
            if (null == rootNode)
                return;

            m_Nodes.Clear();

            // Save the state of the tree fully (not only expended nodes)
            TreeStateNode stateNode = new TreeStateNode();
            SaveState(rootNode, stateNode);
            m_Nodes.Add(stateNode);
        }

        private void SaveState(TreeListNode node, TreeStateNode stateNode)
        {
            if (null == node || null == stateNode)
                return;

            SaveStateProperties(node, stateNode);
            foreach (TreeListNode child in node.Nodes)
            {
                TreeStateNode childStateNode = new TreeStateNode();
                SaveState(child, childStateNode);
                stateNode.Children.Add(childStateNode);
            }
        }

        private void SaveStateProperties(TreeListNode node, TreeStateNode stateNode)
        {
            // The first-column text is the only identity used on restore, so a renamed node loses
            // its saved state.
            stateNode.Text = node.GetDisplayText(0);
            stateNode.Expanded = node.Expanded;
        }

        public void LoadState(TreeListNode rootNode)
        {
            // Nothing saved means the tree is left untouched.
            if (null == rootNode || 0 == m_Nodes.Count)
                return;

            // Find the corresponding state node
            TreeStateNode stateNode = m_Nodes[0];
            // If the root text no longer matches, nothing is restored.
            if (EqualStateNode(rootNode, stateNode))
            {
                // Children are restored only under an expanded node; a collapsed node's subtree is
                // left as it is.
                if (stateNode.Expanded)
                {
                    rootNode.Expand(false);  // don't animate for having things to be faster
                    LoadState(rootNode, stateNode);
                }
                else
                    rootNode.Collapse(false);
            }
        }

        private void LoadState(TreeListNode node, TreeStateNode stateNode)
        {
            if (null == node || null == stateNode)
                return;

            // We can't assume that the same items will be in the same order in the stateNode and node.
            // So we iterate over node.Nodes and check the order and existance of that node in stateNode.
            // In certain cases we might miss the expanded state for some items, but we assume that's acceptable.
            int iChild = 0;
            // Matching moves forward only. Each search starts just after the last match, so
            // duplicate texts pair up in order. A node that moved before an earlier match is
            // missed: saved A,B,C against current C,A finds C at 2, then searches for A from 3 and
            // collapses it.
            int iStartFind = 0;
            foreach (TreeListNode child in node.Nodes)
            {
                int iFoundIndex = stateNode.Children.FindIndex(child.GetDisplayText(0), iStartFind);
                TreeStateNode childStateNode = null;
                if (iFoundIndex >= 0 && iFoundIndex < stateNode.Children.Count)
                    childStateNode = stateNode.Children[iFoundIndex];

                if (EqualStateNode(child, childStateNode))
                {
                    // Found the corresponding node, so load the state
                    if (childStateNode.Expanded)
                    {
                        child.Expand(false); // don't animate for having things to be faster
                        LoadState(child, childStateNode);
                    }
                    else
                        child.Collapse(false);
                }
                else
                {
                    // Didn't find the corresponding node
                    child.Collapse(false);  // don't animate for having things to be faster
                }
                iChild++;

                // A miss does not advance the search start.
                if (0 > iFoundIndex)
                    continue;

                iStartFind = iFoundIndex;
                iStartFind++;
            }
        }

        private bool EqualStateNode(TreeListNode node, TreeStateNode stateNode)
        {
            if (null == node && null == stateNode)
                return true;
            else if (null == node || null == stateNode)
                return false;
            else
                return 0 == String.Compare(node.GetDisplayText(0), stateNode.Text);
        }

        public List<TreeStateNode> CurrentTreeState => m_Nodes;
    }

}
