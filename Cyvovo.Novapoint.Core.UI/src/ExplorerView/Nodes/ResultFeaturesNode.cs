/*
 * Explorer node for the result features of a task definition. Its text is a fixed resource string,
 * and its counter is the size of the result set from the task's last run. The count is produced by
 * running that execution's result query in memory on the first read. It is then cached until
 * InvalidateInstanceCount resets it, and ExtraText shows it only when counters are enabled.
 */
using System;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Builders;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes
{
    public class ResultFeaturesNode : ExplorerNodeBase
    {
        /// <summary>
        /// Item1 is the task definition whose last execution supplies the result query. Item2 is
        /// not read by this class.
        /// </summary>
        Tuple<QuadriTaskDefinition, ExtraNodeType> m_taskdefTup;

        #region information fields
        /// <summary>
        /// -1 marks the cached count as not computed. Any other value is returned without running
        /// the query again.
        /// </summary>
        private const int UnknownInstanceCount = -1;
        private int m_CurrentInstanceCount = UnknownInstanceCount;
        #endregion

        public ResultFeaturesNode(Tuple<QuadriTaskDefinition, ExtraNodeType> taskdefTup, ModelExplorerControl parent)
            : base(taskdefTup, parent)
        {
            m_taskdefTup = taskdefTup;
        }

        public override string Text
        {
            get
            {
                return Resources.ResultFeatures;
            }
            set
            {
            }
        }
        public int InstanceCount
        {
            get
            {
                if (m_CurrentInstanceCount == UnknownInstanceCount)
                {
                    // The count stays 0 when there is no result query or when the query result is
                    // not a QuadriFeatureSet.
                    int count = 0;
                    // A task that has not run (no LastExecution) counts as zero.
                    var resultqueryobject = m_taskdefTup.Item1.LastExecution?.ResultQuery;
                    if (resultqueryobject != null)
                    {
                        // The query runs every time the cache is empty. For a feature set, the
                        // result is disposed after counting when it implements IDisposable.
                        var result = ApplicationBase.DataManager.RunQueryInMemory(resultqueryobject);
                        if (result is QuadriFeatureSet)
                        {
                            // Count the features, leaving out proxies unless developer info is shown
                            if (Cyvovo.Novapoint.Novapoint.ShowDeveloperInfo == false && result is QuadriFeatureSet)
                                count = (result as QuadriFeatureSet).GetNumberOfNonProxyFeatures();
                            else
                                count = result.Count;

                            var disposableResult = result as IDisposable;
                            if (disposableResult != null)
                            {
                                disposableResult.Dispose();
                            }
                        }
                    }
                    // A 0 is cached as well, so an empty result is not queried again until
                    // InvalidateInstanceCount.
                    m_CurrentInstanceCount = count;
                }
                return m_CurrentInstanceCount;
            }
        }

        public override ChildSortType ChildrenSortType
        {
            get
            {
                return ChildSortType.Index;
            }
        }
        /// <summary>
        /// With counters on, a count of 7 is shown as "(7)". With counters off, nothing is added
        /// after the text.
        /// </summary>
        public override String ExtraText
        {
            get
            {
                if (ShowCountersForNodes == true)
                    return String.Format("({0})", InstanceCount.ToString());
                else
                    return "";
            }
        }
        #region Images
        public override RenderHint RenderHint
        {
            get { return RenderHint.Normal; }
        }
        public override void RegisterImages()
        {
        }
        /// <summary>
        /// Only clears the cache, so the next InstanceCount read runs the result query again.
        /// </summary>
        internal void InvalidateInstanceCount()
        {
            m_CurrentInstanceCount = UnknownInstanceCount;
        }

        #endregion
        public override string ImageKey
        {
            get
            {
                return "";
            }
        }
        public override string ToolTip
        {
            get
            {
                return "";
            }
        }

    }
}
