// Stand-in for the maker's tree-state node: a tree row's text and expand state, with its children.
using System;
using System.Collections.Generic;

namespace Cyvovo.Core.UI
{
    public class TreeStateNode
    {
        public string Text { get; set; }

        public bool Expanded { get; set; }

        public TreeStateNodeCollection Children { get; } = new TreeStateNodeCollection();
    }

    public class TreeStateNodeCollection : List<TreeStateNode>
    {
        /// <summary>The index of the first node with the text from start on, or -1.</summary>
        public int FindIndex(string text, int start)
        {
            return FindIndex(start, node => string.Equals(node.Text, text, StringComparison.InvariantCulture));
        }
    }
}
