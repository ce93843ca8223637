/*
 * Keeps one text message per explorer node, keyed by the node object. SetMessage with a null
 * message removes the entry, a null node is ignored, and GetMessage returns null for a null or
 * unknown node.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer
{
    public class MessageCache
    {
        public void Clear()
        {
            this.m_Messages.Clear();
        }

        public void SetMessage(ExplorerViewNodeBase node, string message)
        {
            if (node == null) return;
            if (message == null)
                m_Messages.Remove(node);
            else
                m_Messages[node] = message;
        }

        public string GetMessage(ExplorerViewNodeBase node)
        {
            if (node == null) return null;
            // Joining a single string returns it unchanged.
            if(m_Messages.TryGetValue(node, out string value)) return string.Join(Environment.NewLine, new string[] { value });
            return null;
        }

        private readonly Dictionary<ExplorerViewNodeBase, string> m_Messages = new Dictionary<ExplorerViewNodeBase, string>();
    }
}
