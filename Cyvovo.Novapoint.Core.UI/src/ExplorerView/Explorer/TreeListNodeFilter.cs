/*
 * Holds filter criteria for explorer tree nodes as integer type sets, task and feature pairs, two
 * include flags and a word list; Empty returns an instance with every collection empty and both
 * flags false.
 */
using System.Collections.Generic;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer
{
    public class TreeListNodeFilter
    {
        /// <summary>
        /// Use this rather than the constructor, which leaves every collection and the word list
        /// null.
        /// </summary>
        public static TreeListNodeFilter Empty()
        {
            var instance = new TreeListNodeFilter();
            instance.FeatureTypes = new HashSet<int>();
            instance.TaskTypes = new HashSet<int>();
            instance.TaskAndFeatureTypes = new HashSet<(int task, int feature)>();
            instance.TaskResults = new HashSet<int>();
            instance.IncludeFeatures = false;
            instance.IncludeTaskResults = false;
            instance.Words = new string[0];
            return instance;
        }

        public HashSet<int> FeatureTypes { get; set; }
        public HashSet<(int task, int feature)> TaskAndFeatureTypes { get; set; }
        public HashSet<int> TaskResults { get; set; }
        public HashSet<int> TaskTypes { get; set; }
        public bool IncludeFeatures { get; set; }
        public bool IncludeTaskResults { get; set; }
        public IList<string> Words { get; set; }
    }
}
