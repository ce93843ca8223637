/*
 * A node under a task definition (its Tag) shows the features produced by the task's last
 * execution. GetChildren runs the last result query once, groups the features by feature type, and
 * adds one QuadriResultFeatureTypeNode per type. Knowledge-feature types are skipped here and in
 * AddChild. Counter re-runs the same query to count features and caches the number, with -1
 * meaning not yet computed. Expansion follows the filter's task-result settings.
 */
using NovaPoint.Core;
using Novapoint.Core.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.Model.Queries;
using Cyvovo.Core.UI.ToolWindows;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.UI;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    public class QuadriResultFeaturesNode : ExplorerViewNodeBase
    {
        private const int UnknownInstanceCount = -1;
        /// <summary>
        /// Holds the result set from the first GetChildren call; it stays null if the query is
        /// absent.
        /// </summary>
        QuadriFeatureSet m_featureSet = null;

        public QuadriResultFeaturesNode(object tag, TreeListBase owner) : base(tag, owner)
        {
        }

        static QuadriResultFeaturesNode()
        {
            // Runs once per type, registering the presentation actions shared by every instance.
            RegisterActions();
        }

        private static void RegisterActions()
        {
            // Launch presentations
            RegisterActionId(typeof(Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes.QuadriResultFeaturesNode),
                ActionIdWindow3D, supportsMultiSelect: true);

            RegisterActionId(typeof(Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes.QuadriResultFeaturesNode),
                ActionIdWindow2D, supportsMultiSelect: true);

            RegisterActionId(typeof(Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes.QuadriResultFeaturesNode),
                 ActionIdWindowHTMLReport, supportsMultiSelect: true);

        }

        private int currentInstanceCount = UnknownInstanceCount;

        public QuadriTaskDefinition TaskDefinition
        {
            get { return (QuadriTaskDefinition)Tag; }
        }

        public override string DisplayText
        {
            get { return Resources.ResultFeatures; }
        }

        public override ChildSortType ChildrenSortType
        {
            get { return ChildSortType.Text; }
        }

        public override int SortKey
        {
            get { return 1; }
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

                // LastExecution is read without a null check, so the task must have executed
                // before children are requested.
                QuadriFeatureQuery query = TaskDefinition.LastExecution.ResultQuery;

                if (query != null)
                {
                    // Direct cast: a result that is not a QuadriFeatureSet throws, while a null
                    // result leaves the node without children.
                    m_featureSet = (QuadriFeatureSet)(ApplicationBase.DataManager.RunQueryInMemory(query));
                    
                    if (m_featureSet != null)
                    {
                        Dictionary<QuadriFeatureTypeItem, QuadriFeatureSet> dictFeatureTypeFeatureSet = 
                            new Dictionary<QuadriFeatureTypeItem, QuadriFeatureSet>();
                        // Groups the features by type. Example: A and C of type T1 and B of type
                        // T2 give T1 → {A, C} and T2 → {B}, so two children.
                        for (int i = 0; i < m_featureSet.Count; i++)
                        {
                            QuadriFeatureItem f = m_featureSet.GetItem(i);
                            if (f.FeatureType.Category == QuadriFeatureTypeCategory.TwitSisKnowledgeFeatures)
                                continue;  // We don't want to show these since they lack geometry

                            if (!dictFeatureTypeFeatureSet.ContainsKey(f.FeatureType))
                            {
                                // Each group gets its own empty set from the same project, seeded
                                // with its first feature.
                                QuadriFeatureSet fset = m_featureSet.Project.GetEmptyFeatureSet();
                                fset.AddItem(f);
                                dictFeatureTypeFeatureSet.Add(f.FeatureType, fset);
                            }
                            else
                            { 
                                dictFeatureTypeFeatureSet[f.FeatureType].AddItem(f);
                            }
                        }
                        if (dictFeatureTypeFeatureSet.Count > 0)
                        {
                            // Dictionary order is not guaranteed, but ChildrenSortType.Text orders
                            // the children by label.
                            foreach (QuadriFeatureTypeItem ft in dictFeatureTypeFeatureSet.Keys)
                            {
                                Tuple<QuadriFeatureTypeItem, QuadriFeatureSet> tuple =
                                    new Tuple<QuadriFeatureTypeItem, QuadriFeatureSet>(ft, dictFeatureTypeFeatureSet[ft]);

                                QuadriResultFeatureTypeNode node = 
                                    new QuadriResultFeatureTypeNode(TaskDefinition, tuple, Owner);

                                // Contains compares nodes through the node type's Equals.
                                if (!m_Children.Contains(node))
                                    m_Children.Add(node);
                            }
                        }
                    }

                }
            }
            return m_Children;
        }

        public override void AddChild(object newItem)
        {

            // Filter special case, don't show SISKnowledgeFeatures
            QuadriFeatureTypeItem ft = newItem as QuadriFeatureTypeItem;
            if(ft != null)
            {
                // Filtered as in GetChildren, so these types never appear whichever way they
                // arrive.
                if(ft.Category == QuadriFeatureTypeCategory.TwitSisKnowledgeFeatures)
                    return;
                QuadriFeatureTypeNode newNode = new QuadriFeatureTypeNode(newItem, Owner);
                // Adds a plain feature-type node to the existing list, and then resets the count.
                m_Children.Add(newNode);
                InvalidateInstanceCount();
            }
        }

        public override int? Counter 
        { 
            get
            {
                // Computed lazily on first read and after each InvalidateInstanceCount.
                if (currentInstanceCount == UnknownInstanceCount)
                {
                    currentInstanceCount = GetInstanceCount();
                }
                return currentInstanceCount;
            }
        }

        private int GetInstanceCount()
        {

            // Re-runs the result query rather than reusing m_featureSet, so the count reflects the
            // query's current result.
            QuadriFeatureQuery query = TaskDefinition.LastExecution.ResultQuery;
            if (query != null)
            {
                IObjectSet set = ApplicationBase.DataManager.RunQueryInMemory(query);

                QuadriFeatureSet fset = set as QuadriFeatureSet;
                if (fset != null)
                {
                    /* Always calculate the instance count since it may be multiple entities pr guid when not 
                     * running developer mode and that is used to calculate the instancecount
                     */
                    if (Novapoint.ShowDeveloperInfo)
                        return fset.Count;
                    return fset.GetNumberOfNonProxyFeatures();
                }
            }
            return 0;
        }

        public override bool ShouldExpand(TreeListNodeFilter filter)
        {
            return filter.IncludeTaskResults && 
                filter.TaskResults.Contains(TaskDefinition.TaskTypeID);
        }

        public override bool ShouldCollapse(TreeListNodeFilter filter)
        {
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
