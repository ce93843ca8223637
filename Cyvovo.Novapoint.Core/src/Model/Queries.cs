using System;
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Core.Model;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>
    /// Selects features of one model: all of them, or those listed by id, or those listed per
    /// feature type (an empty id list under a type selects every feature of that type).
    /// </summary>
    public class QuadriFeatureQuery : IQuery
    {
        private List<int> m_FeatureInstances = new List<int>();
        private readonly Dictionary<int, List<int>> m_TypeInstances = new Dictionary<int, List<int>>();

        public QuadriFeatureQuery(Guid modelId)
        {
            ModelId = modelId;
        }

        public Guid ModelId { get; }

        public bool SelectAll { get; set; }

        /// <summary>Kept for the callers; the features here have no separate locations to select.</summary>
        public bool SelectAllLocations { get; set; }

        /// <summary>Selects these features by id, whatever their type.</summary>
        public void SetFeatureInstances(List<int> featureIds)
        {
            m_FeatureInstances = new List<int>(featureIds);
        }

        /// <summary>A copy of the per-type selection: feature type id to feature ids.</summary>
        public Dictionary<int, List<int>> GetTypeInstancesMapFromTypeQuery()
        {
            return m_TypeInstances.ToDictionary(e => e.Key, e => new List<int>(e.Value));
        }

        internal void AddTypeInstances(int featureTypeId, IEnumerable<int> featureIds)
        {
            if (!m_TypeInstances.TryGetValue(featureTypeId, out List<int> ids))
                m_TypeInstances[featureTypeId] = ids = new List<int>();
            ids.AddRange(featureIds);
        }

        internal bool Matches(QuadriFeatureItem feature)
        {
            if (SelectAll || m_FeatureInstances.Contains(feature.FeatureId))
                return true;
            return m_TypeInstances.TryGetValue(feature.FeatureTypeId, out List<int> ids)
                && (ids.Count == 0 || ids.Contains(feature.FeatureId));
        }
    }

    /// <summary>Selects net elements of one model: all of them, or those listed by id.</summary>
    public class QuadriNetElementQuery : IQuery
    {
        public QuadriNetElementQuery(Guid modelId)
        {
            ModelId = modelId;
        }

        public Guid ModelId { get; }

        public bool SelectAll { get; set; }

        internal List<int> NetElementIds { get; } = new List<int>();

        internal bool Matches(QuadriNetElementItem netElement)
        {
            return SelectAll || NetElementIds.Contains(netElement.NetElementId);
        }
    }

    /// <summary>Runs a feature or net-element query on one sub-model only.</summary>
    public class QuadriSubModelQuery : IQuery
    {
        public QuadriSubModelQuery(IQuery wrappedQuery, Guid subModelGuid, Guid modelId)
        {
            WrappedQuery = wrappedQuery;
            SubModelGuid = subModelGuid;
            ModelId = modelId;
        }

        public IQuery WrappedQuery { get; }

        public Guid SubModelGuid { get; }

        public Guid ModelId { get; }
    }

    /// <summary>
    /// The features FeatureQuery selects; when task definitions are chosen, only those among the
    /// results of their last executions.
    /// </summary>
    public class QuadriSelection : IQuery
    {
        public QuadriSelection(Guid modelId)
        {
            ModelId = modelId;
            FeatureQuery = new QuadriFeatureQuery(modelId);
        }

        public Guid ModelId { get; set; }

        public QuadriFeatureQuery FeatureQuery { get; }

        public List<int> ChoosenTaskDefinitionIds { get; } = new List<int>();
    }
}
