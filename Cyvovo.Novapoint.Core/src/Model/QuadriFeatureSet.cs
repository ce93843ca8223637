using System.Collections.Generic;
using System.Linq;
using Cyvovo.Core.Model;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>An ordered set of features, taken from one project or sub-model.</summary>
    public class QuadriFeatureSet : IObjectSet
    {
        private readonly List<QuadriFeatureItem> m_Items;

        internal QuadriFeatureSet(QuadriProjectBase project, IEnumerable<QuadriFeatureItem> items)
        {
            Project = project;
            m_Items = items.ToList();
        }

        public QuadriProjectBase Project { get; }

        public int Count => m_Items.Count;

        public QuadriFeatureItem GetItem(int index)
        {
            return m_Items[index];
        }

        IObjectBase IObjectSet.GetItem(int index)
        {
            return m_Items[index];
        }

        public QuadriFeatureItem GetItemFromIndex(int index)
        {
            return m_Items[index];
        }

        public void AddItem(QuadriFeatureItem item)
        {
            m_Items.Add(item);
        }

        /// <summary>Proxy features stand in for features of other models and are shown to developers only.</summary>
        public QuadriFeatureSet GetNonProxyFeatures()
        {
            return new QuadriFeatureSet(Project, m_Items.Where(f => !f.IsProxy));
        }

        public int GetNumberOfNonProxyFeatures()
        {
            return m_Items.Count(f => !f.IsProxy);
        }

        /// <summary>Feature type id to the ids of this set's features of that type.</summary>
        public Dictionary<int, List<int>> GetFeatureIdsByTypeList()
        {
            return m_Items.GroupBy(f => f.FeatureTypeId).ToDictionary(g => g.Key, g => g.Select(f => f.FeatureId).ToList());
        }
    }
}
