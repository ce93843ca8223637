/*
 * A node under a task definition (its Tag) lists the net elements produced by the task's last
 * execution. GetChildren runs NetElementResultQuery once and adds a QuadriNetElementItemNode for
 * each non-null item. Counter re-runs the same query and caches its Count, with -1 meaning not yet
 * computed. AddChild appends further net elements and resets that cache.
 */
using NovaPoint.Core;
using Novapoint.Core.Resources;
using System;
using System.ComponentModel;
using System.Linq;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.Model.Queries;
using Cyvovo.Core.UI.ToolWindows;
using Cyvovo.Novapoint.Core;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    public class QuadriResultNetElementsNode : ExplorerViewNodeBase
    {
        private const int UnknownInstanceCount = -1;
        /// <summary>
        /// Holds the result set from the first GetChildren call; it stays null if no query exists.
        /// </summary>
        QuadriNetElementSet m_netElementSet = null;

        public QuadriResultNetElementsNode(object tag, TreeListBase owner) : base(tag, owner)
        {
        }

        static QuadriResultNetElementsNode()
        {
            // No actions are registered for this node type.
            RegisterActions();
        }

        private static void RegisterActions()
        {
        }

        private int currentInstanceCount = UnknownInstanceCount;

        public QuadriTaskDefinition TaskDefinition
        {
            get { return (QuadriTaskDefinition)Tag; }
        }

        public override string DisplayText
        {
            get { return Resources.ResultNetElements; }
        }

        public override ChildSortType ChildrenSortType
        {
            get { return ChildSortType.Text; }
        }

        public override bool IsPartOfActiveModel
        {
            get { return TaskDefinition.Model == ApplicationBase.DataManager.ActiveModel; }
        }

        public override BindingList<ExplorerViewNodeBase> GetChildren()
        {
            if (m_Children == null)
            {
                m_Children = new BindingList<ExplorerViewNodeBase>();

                // LastExecution is dereferenced directly, so the task must have run first.
                QuadriNetElementQuery query = TaskDefinition.LastExecution.NetElementResultQuery;

                if (query != null)
                {
                    // Direct cast: another set type throws, while a null result leaves the list
                    // empty.
                    m_netElementSet = (QuadriNetElementSet)(ApplicationBase.DataManager.RunQueryInMemory(query));
                    
                    if (m_netElementSet != null)
                    {
                        // Count is read once before the loop; null entries are skipped rather than
                        // becoming nodes.
                        for (int i = 0, count = m_netElementSet.Count; i < count; i++)
                        {
                            QuadriNetElementItem netElement = m_netElementSet.GetItem(i);
                            if (netElement != null)
                            {
                                QuadriNetElementItemNode newNode = new QuadriNetElementItemNode(netElement, Owner);
                                m_Children.Add(newNode);
                            }
                        }
                    }

                    
                }
            }
            return m_Children;
        }

        public override void AddChild(object newItem)
        {
            // Only net element items are added; anything else is ignored.
            if (newItem is QuadriNetElementItem)
            {
                QuadriNetElementItemNode newNode = new QuadriNetElementItemNode(newItem, Owner);
                m_Children.Add(newNode);
                InvalidateInstanceCount();
            }
        }

        public override int? Counter
        {
            get
            {
                // Lazily computed and kept until InvalidateInstanceCount resets it.
                if (currentInstanceCount == UnknownInstanceCount)
                {
                    currentInstanceCount = GetInstanceCount();
                }
                return currentInstanceCount;
            }
        }

        public override int SortKey
        {
            get
            {
                // Places this node after the result features node, which uses 1.
                return 3;
            }
        }

        private int GetInstanceCount()
        {
            QuadriNetElementQuery resultQuery = TaskDefinition.LastExecution.NetElementResultQuery;
            if (resultQuery != null)
            {
                // Returns the raw Count with no developer-mode distinction; a missing query or
                // another set type gives 0.
                IObjectSet set = ApplicationBase.DataManager.RunQueryInMemory(resultQuery);

                if (set is QuadriNetElementSet)
                {
                    return set.Count;
                }
            }
            return 0;
        }


        public override bool ShouldExpand(TreeListNodeFilter filter)
        {
            // Expands only when task results are included and this task's type is among the
            // filter's TaskTypes.
            return filter.IncludeTaskResults && filter.TaskTypes.Contains(TaskDefinition.TaskTypeID);
        }

        public override bool ShouldCollapse(TreeListNodeFilter filter)
        {
            // Collapses whenever the filter excludes task results.
            return !filter.IncludeTaskResults;
        }

        public override void InvalidateInstanceCount()
        {
            currentInstanceCount = UnknownInstanceCount;
        }

        public override string ToolTip
        {
            get { return ""; }
        }
    }
}
