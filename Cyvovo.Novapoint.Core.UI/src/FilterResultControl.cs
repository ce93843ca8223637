using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Cyvovo.Novapoint.Core;
using Cyvovo.Core.UI.VisualNodes;
using Divelements.SandGrid;
using Novapoint.Core.CommonTools;
using Novapoint.Core.Resources;
using Novapoint.Core.QuadriModel;
using Novapoint.Core.UI;

namespace Cyvovo.Novapoint.Core.UI
{
    /// <summary>
    /// The filter result control.
    /// </summary>
    public class FilterResultControl : ModelExplorerControl
    {
        #region Variables

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #endregion
        #region Constructors

        /// <summary>
        /// Initialization of the component using default values.
        /// </summary>
        public FilterResultControl()
        {
            InitializeComponent();
            DoubleClick += FilteredTreeControlOnDoubleClick;
            ShowSearchIconWatermark = false;
        }
        #endregion

        #region Functions

        /// <summary>
        /// Function that retrieves a stack containing the selection made in the ModelExplorer. The stack consists on
        /// the selected node together with all its parents, where the root is at the top of the stack and the selected
        /// node at the bottom.
        /// </summary>
        public Stack GetSelectionFromFilter()
        {
            // Returns null when nothing is selected, not an empty stack. The selected node is
            // pushed first and each parent after it, so Pop yields the root first and the selected
            // node last.
            NodeBase node = SelectedNode;
            if (node != null)
            {
                Stack stack = new Stack();
                stack.Push( node ); // Push the selected node
                while (node.Parent != null)
                {
                    node = node.Parent;
                    stack.Push(node); // Push all parent nodes
                }
                return stack;
            }
            return null;
        }
        #endregion

        #region DoubleClickPressedEvent
        public delegate void DoubleClickPressed();

        public event DoubleClickPressed doubleClickPressed;
        #endregion

        #region BuildVisualModelWithFilter
        /// <summary>
        /// Builds the visual model around the binder with the filter set on the control, and neccessary
        /// expand all nodes
        /// </summary>
        /// <param name="binder"></param>
        /// <param name="searchString"></param>
        public void BuildVisualModelWithFilter(Binder binder, string searchString)
        {
            // Both steps run before the search text is checked, so a null or empty search string
            // leaves the control empty rather than showing the previous result.
            ClearTree(); // This will clear all nodes including the root.
            DisplayVisualModel(null); // This will clear the control.
            if (!string.IsNullOrEmpty(searchString))
            {
                // The filter must be set before BuildVisualModel so that the new tree holds only
                // matching nodes.
                SetFilterString( searchString );

                NodeBase newRoot = BuildVisualModel(binder);

                DisplayVisualModel(newRoot);
                // Expanding runs after DisplayVisualModel, once the new root is shown, so every
                // matching node is visible without the user opening branches.
                ExpandAll();
            }
        }
        #endregion

        #region BuildVisualModelWithFilterCurrentSelection
        /// <summary>
        /// Builds the visual model around the binder with the filter set on the control, and neccessary
        /// expand all nodes.
        /// </summary>
        /// <param name="binder"></param>
        public void BuildVisualModelWithFilterCurrentSelection(Binder binder)
        {
            ClearTree(); // This will clear all nodes including the root.
            DisplayVisualModel(null); // This will clear the control.

            // Unlike BuildVisualModelWithFilter, no filter string is set here, so the tree is
            // built with whatever filter the control already holds.
            NodeBase newRoot = BuildVisualModel(binder);

            DisplayVisualModel(newRoot);
            ExpandAll();
        }
        #endregion

        #region ShowCountersForNodes
        /// <summary>
        /// Gets or sets whether or not nodes in the tree show number in bracket
        /// that indicates the number of child-nodes, for example (12) in 'DC1.lok (12)'.
        /// </summary>
        public override bool ShowCountersForNodes
        {
            get { return false; }
        }
        #endregion

        #region FilteredTreeControlOnDoubleClick
        private void FilteredTreeControlOnDoubleClick(object sender, EventArgs eventArgs)
        {
            // The handler is checked for null because the event may have no subscribers; a
            // double-click then does nothing.
            if (doubleClickPressed != null)
            {
                doubleClickPressed();
            }
        }
        #endregion

        #region Disposing
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is only created by designer code, so it may be null here.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            
        }
        #endregion
    }
}
