/*
 * Builds a TreeListNodeFilter for a word search in the explorer tree by working out which nodes
 * must be expanded so that matches show. MakeFilter first copies the ids of nodes already open in
 * the tree, then walks the task hierarchy, recording parent links and, from each task definition's
 * last execution, which feature types and features each task produced. Those pair lists are sorted
 * so that ProcessFeatures and MakeFeatureTypeEntry can find ranges in them by binary search.
 * Features whose names hold every word then expand their feature type and, through the recorded
 * pairs, the task results and task folders above them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Novapoint.Core.Resources;
using Cyvovo.Core;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Core.UI.Utils;
using Cyvovo.Novapoint;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes;
using Cyvovo.Novapoint.Core.UI.FormsUtils;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.Utils;
using Cyvovo.Core.Appearance;
using Cyvovo.Core.SQLiteIndexedSets;
using Cyvovo.Core.Exceptions;
using System.CodeDom.Compiler;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer
{
    public class FilterHelper
    {
        /// <summary>
        /// Scratch state shared by every step of one MakeFilter call; the two pair lists are lookup
        /// tables, and the four Expanded sets become the returned filter.
        /// </summary>
        private class InternalData
        {
            /// <summary>
            /// (feature id, task type id) pairs; once sorted, all pairs for one feature sit next to
            /// each other.
            /// </summary>
            public List<(int, int)> FeatureAndTaskType = new List<(int, int)>();
            /// <summary>
            /// (feature type id, task type id) pairs, sorted the same way.
            /// </summary>
            public List<(int, int)> FeatureTypeAndTaskType = new List<(int, int)>();
            /// <summary>
            /// Child task type id to parent task type id, filled while walking the task tree and
            /// climbed by ExpandTaskTypes.
            /// </summary>
            public Dictionary<int, int> TaskTypeParentMap = new Dictionary<int, int>();
            public HashSet<int> ExpandedFeatureTypes = new HashSet<int>();
            public HashSet<(int, int)> ExpandedTaskAndFeatureTypes = new HashSet<(int, int)>();
            public HashSet<int> ExpandedTaskResults = new HashSet<int>();
            public HashSet<int> ExpandedTaskTypes = new HashSet<int>();
        }

        /// <summary>
        /// A null model or a null or empty word list yields TreeListNodeFilter.Empty(). The sorts
        /// must run after ProcessTask fills the lists and before ProcessFeatures searches them.
        /// Features are scanned when either flag is set, so task results can be found even with
        /// features hidden.
        /// </summary>
        public static TreeListNodeFilter MakeFilter(TreeListNodes nodes, QuadriModel model, IList<string> words, bool includeFeatures, bool includeTaskResults)
        {
            var data = new InternalData();
            
            if (!(model == null || words == null) && words.Count != 0)
            {
                ProcessExpandedNodes(nodes, data);
                // Only the sets this fills matter here; whether the root itself matched is not
                // used.
                ProcessTask(model.TaskRoot, words, data, includeTaskResults);
                data.FeatureTypeAndTaskType.Sort();
                data.FeatureAndTaskType.Sort();

                if (includeFeatures || includeTaskResults)
                {
                    var set = model.Project?.GetCompleteFeatureSet();
                    if (set != null)
                    {
                        ProcessFeatures(set, words, data);
                    }
                }

                return new TreeListNodeFilter
                {
                    FeatureTypes = data.ExpandedFeatureTypes,
                    TaskAndFeatureTypes = data.ExpandedTaskAndFeatureTypes,
                    TaskResults = data.ExpandedTaskResults,
                    TaskTypes = data.ExpandedTaskTypes,
                    IncludeFeatures = includeFeatures,
                    IncludeTaskResults = includeTaskResults,
                    Words = words,
                };
            }
            else
            {
                return TreeListNodeFilter.Empty();
            }
        }

        /// <summary>
        /// Seeds the expanded sets with nodes the user has open, so the filtered tree keeps them
        /// open; feature type and result feature type nodes both map to a feature type id.
        /// </summary>
        private static void ProcessExpandedNodes(TreeListNodes nodes, InternalData data)
        {
            var list = GetExpandedNodes(nodes);
            foreach(var item in list)
            {
                if(item is QuadriFeatureTypeNode featureType)
                {
                    data.ExpandedFeatureTypes.Add(featureType.FeatureType.FeatureTypeId);
                }
                else if(item is QuadriResultFeatureTypeNode resultFeatureType)
                {
                    data.ExpandedFeatureTypes.Add(resultFeatureType.FeatureType.FeatureTypeId);
                }
                else if (item is QuadriTaskTypeNode taskType)
                {
                    data.ExpandedTaskTypes.Add(taskType.TaskType.TaskTypeID);
                }
            }
        }

        private static List<ExplorerViewNodeBase> GetExpandedNodes(TreeListNodes nodes)
        {
            var result = new List<ExplorerViewNodeBase>();
            AddExpandedNodes(nodes, result);
            return result;
        }

        /// <summary>
        /// Depth-first; descends only into expanded nodes that have children, so nothing under a
        /// collapsed node is collected. The cast throws if a row is not an ExplorerViewNodeBase.
        /// </summary>
        private static void AddExpandedNodes(TreeListNodes nodes, List<ExplorerViewNodeBase> result)
        {
            foreach (TreeListNode node in nodes)
            {
                if (node.Expanded && node.Nodes.Count != 0)
                {
                    result.Add((ExplorerViewNodeBase)node.TreeList.GetRow(node.Id));
                    AddExpandedNodes(node.Nodes, result);
                }
            }
        }

        /// <summary>
        /// Returns true when the task's name holds every word or any task below it does. A folder
        /// with such a descendant is added to ExpandedTaskTypes, but a matching task does not add
        /// itself.
        /// </summary>
        private static bool ProcessTask(ITaskType task, IList<string> words, InternalData data, bool includeTaskResult)
        {
            var taskTypeId = task.TaskTypeID;

            if (includeTaskResult)
            {
                if (task is QuadriTaskDefinition taskDef)
                {
                    // This source and the four selections below each add pairs tagged with this
                    // task's id.
                    var indexMap = taskDef.LastExecution?.ResultQuery?.GetTypeInstancesMapFromTypeQuery();
                    AddFeatureIds(indexMap, taskTypeId, ref data);

                    // Selections stored on the last execution are run as queries on the model; a
                    // result that is not a QuadriFeatureSet adds nothing.
                    var spatialObj = taskDef.LastExecution?.Properties.GetSelection(ExplorerViewNodeBase.IfcContainedInSpatial);
                    if (spatialObj != null)
                    {
                        if (task.Model.RunQuery(spatialObj) is QuadriFeatureSet match)
                        {
                            var map = match.GetFeatureIdsByTypeList();
                            AddFeatureIds(map, taskTypeId, ref data);
                        }
                    }

                    var referenceObj = taskDef.LastExecution?.Properties.GetSelection(ExplorerViewNodeBase.IfcReferencedInSpatial);
                    if (referenceObj != null)
                    {
                        if (task.Model.RunQuery(referenceObj) is QuadriFeatureSet match)
                        {
                            var map = match.GetFeatureIdsByTypeList();
                            AddFeatureIds(map, taskTypeId, ref data);
                        }
                    }

                    var voidsObj = taskDef.LastExecution?.Properties.GetSelection(ExplorerViewNodeBase.IfcVoidsElement);
                    if (voidsObj != null)
                    {
                        if (task.Model.RunQuery(voidsObj) is QuadriFeatureSet match)
                        {
                            var map = match.GetFeatureIdsByTypeList();
                            AddFeatureIds(map, taskTypeId, ref data);
                        }
                    }

                    var groupObj = taskDef.LastExecution?.Properties.GetSelection(ExplorerViewNodeBase.IfcAssignsToGroup);
                    if (groupObj != null)
                    {
                        if (task.Model.RunQuery(groupObj) is QuadriFeatureSet match)
                        {
                            var map = match.GetFeatureIdsByTypeList();
                            AddFeatureIds(map, taskTypeId, ref data);
                        }
                    }
                }
            }

            var subs = false;
            if (task is ITaskFolder container)
            {
                foreach (var subTask in container.SubTaskTypes)
                {
                    // Dictionary.Add throws if the same task type id turns up twice in the tree.
                    data.TaskTypeParentMap.Add(subTask.TaskTypeID, taskTypeId);
                    // The recursive call comes first so every subtask is walked; with subs first,
                    // || would skip the remaining subtasks after the first match.
                    subs = ProcessTask(subTask, words, data, includeTaskResult) || subs;
                }
            }

            if (subs) data.ExpandedTaskTypes.Add(task.TaskTypeID);
            return subs || ContainsAllWords(task.Name, words);
        }

        /// <summary>
        /// A null map adds nothing. Each key is a feature type id and each value its feature ids.
        /// </summary>
        private static void AddFeatureIds(Dictionary<int, List<int>> featureIds, int taskTypeId, ref InternalData data)
        {
            if (featureIds == null) return;

            foreach (var entry in featureIds)
            {
                data.FeatureTypeAndTaskType.Add((entry.Key, taskTypeId));
                foreach(var item in entry.Value)
                {
                    data.FeatureAndTaskType.Add((item, taskTypeId));
                }
            }
        }

        /// <summary>
        /// Per-feature-type state for one ProcessFeatures pass: Matches if the type's name holds
        /// every word, Expanded once its id is in ExpandedFeatureTypes, TaskTypeIds the tasks whose
        /// results held this type and are still left to expand for it.
        /// </summary>
        private class FeatureTypeEntry
        {
            public bool Matches = false;
            public bool Expanded = false;
            public HashSet<int> TaskTypeIds = new HashSet<int>();
        }

        /// <summary>
        /// A feature type is looked at only when one of its features matches, so a type whose name
        /// matches but has no matching feature is not expanded here.
        /// </summary>
        private static void ProcessFeatures(QuadriFeatureSet features, IList<string> words, InternalData data)
        {
            var featureTypes = new Dictionary<int, FeatureTypeEntry>();
            var infoProvider = ApplicationBase.Instance.ObjectInfoProvider;

            for (int i = 0, count = features.Count; i < count; i++)
            {
                QuadriFeatureItem item = features.GetItem(i);

                if (!ContainsAllWords(infoProvider.GetObjectName(item), words)) continue;

                var featureTypeId = item.FeatureTypeId;
                if (!featureTypes.TryGetValue(featureTypeId, out var entry))
                {
                    entry = MakeFeatureTypeEntry(item.FeatureType, words, data);
                    featureTypes.Add(featureTypeId, entry);
                }

                if (!entry.Expanded)
                {
                    entry.Expanded = true;
                    data.ExpandedFeatureTypes.Add(featureTypeId);
                }

                // When the type's name matched, MakeFeatureTypeEntry already expanded all its
                // tasks; an empty TaskTypeIds means nothing is left to do.
                if (!entry.Matches && entry.TaskTypeIds.Count != 0)
                {
                    var featureId = item.FeatureId;
                    // int.MinValue sorts before any task id, so the search lands on the first pair
                    // for this feature. E.g. in [(4,2),(5,1),(5,9)] a search for (5,MinValue)
                    // returns 1.
                    var index = LowerBound(data.FeatureAndTaskType, (featureId, int.MinValue));
                    for (; index < data.FeatureAndTaskType.Count; index++)
                    {
                        if (data.FeatureAndTaskType[index].Item1 != featureId) break;
                        var taskTypeId = data.FeatureAndTaskType[index].Item2;
                        if (entry.TaskTypeIds.Contains(taskTypeId))
                        {
                            data.ExpandedTaskAndFeatureTypes.Add((taskTypeId, featureTypeId));
                            if (!data.ExpandedTaskResults.Contains(taskTypeId)) data.ExpandedTaskResults.Add(taskTypeId);
                            ExpandTaskTypes(taskTypeId, data);
                            // Remove returns true since Contains just passed; dropping the id
                            // means later features of this type skip this task.
                            entry.Expanded = entry.TaskTypeIds.Remove(taskTypeId);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the task and climbs TaskTypeParentMap, stopping at the root or at the first id
        /// already in the set. E.g. with 7→3 and 3→1, ExpandTaskTypes(7) adds 7, 3 and 1.
        /// </summary>
        private static void ExpandTaskTypes(int taskTypeId, InternalData data)
        {
            if (data.ExpandedTaskTypes.Contains(taskTypeId)) return;
            data.ExpandedTaskTypes.Add(taskTypeId);
            if (data.TaskTypeParentMap.TryGetValue(taskTypeId, out var parentId)) ExpandTaskTypes(parentId, data);
        }

        /// <summary>
        /// Built once per feature type, the first time one of its features matches.
        /// </summary>
        private static FeatureTypeEntry MakeFeatureTypeEntry(QuadriFeatureTypeItem featureType, IList<string> words, InternalData data)
        {
            var featureTypeId = featureType.FeatureTypeId;
            var entry = new FeatureTypeEntry();

            // Same lower-bound scan as in ProcessFeatures, over FeatureTypeAndTaskType; the
            // HashSet drops duplicate task ids.
            for (int i = LowerBound(data.FeatureTypeAndTaskType, (featureTypeId, int.MinValue)), count = data.FeatureTypeAndTaskType.Count; i < count; ++i)
            {
                var pair = data.FeatureTypeAndTaskType[i];
                var pairFeatureTypeId = pair.Item1;
                var taskTypeId = pair.Item2;
                if (pairFeatureTypeId != featureTypeId) break;
                entry.TaskTypeIds.Add(taskTypeId);
            }

            entry.Expanded = data.ExpandedFeatureTypes.Contains(featureTypeId);

            // A matching type name shows the type under every task that produced it; clearing
            // TaskTypeIds then leaves ProcessFeatures nothing to do per feature.
            if (ContainsAllWords(featureType.Name, words))
            {
                entry.Expanded = entry.Matches = true;
                data.ExpandedFeatureTypes.Add(featureTypeId);
                foreach (var taskTypeId in entry.TaskTypeIds)
                {
                    data.ExpandedTaskAndFeatureTypes.Add((taskTypeId, featureTypeId));
                    if (!data.ExpandedTaskResults.Contains(taskTypeId)) data.ExpandedTaskResults.Add(taskTypeId);
                    ExpandTaskTypes(taskTypeId, data);
                }

                entry.TaskTypeIds.Clear();
            }

            return entry;
        }

        /// <summary>
        /// Returns the index of the first element not less than value in a sorted list.
        /// BinarySearch gives a match index or the bitwise complement of the insertion point; with
        /// several equal elements it may not return the first.
        /// </summary>
        private static int LowerBound<T>(List<T> list, T value)
        {
            int result = list.BinarySearch(value);
            return (result >= 0) ? result : (~result);
        }

        /// <summary>
        /// Case-insensitive substring test in the invariant culture; words may appear in any order
        /// or overlap, and an empty word list returns true. E.g. "Road centerline" with
        /// ["LINE","road"] is true.
        /// </summary>
        public static bool ContainsAllWords(string str, IList<string> words)
        {
            foreach (var word in words)
            {
                if (str.IndexOf(word, StringComparison.InvariantCultureIgnoreCase) == -1) return false;
            }

            return true;
        }
    }
}
