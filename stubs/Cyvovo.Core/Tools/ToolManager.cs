// Stand-in for the maker's tool manager: the tool the user works with now, if any.
using System;

namespace Cyvovo.Core.Tools
{
    public class ToolManager
    {
        private object m_ActiveTool;

        public event EventHandler ActiveToolChanged;

        public object ActiveTool
        {
            get => m_ActiveTool;
            set
            {
                m_ActiveTool = value;
                ActiveToolChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>A tool that spans several steps, during which other edits wait.</summary>
        public object ActiveComprehensiveTool { get; set; }
    }
}
