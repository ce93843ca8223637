using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>
    /// Features seen through a model's project or one of its sub-models. Each has its own feature
    /// type items, whose counts are its own.
    /// </summary>
    public abstract class QuadriProjectBase : QuadriBase
    {
        protected QuadriProjectBase(QuadriModel model)
            : base(model)
        {
        }

        /// <summary>Feature type id to feature type.</summary>
        public Dictionary<int, QuadriFeatureTypeItem> FeatureTypes { get; } = new Dictionary<int, QuadriFeatureTypeItem>();

        internal abstract IEnumerable<QuadriFeatureItem> Features { get; }

        /// <summary>The features of one type. All features are in memory, so inMemory changes nothing.</summary>
        public QuadriFeatureSet GetFeaturesByType(int featureTypeId, bool inMemory)
        {
            return Select(f => f.FeatureTypeId == featureTypeId);
        }

        public QuadriFeatureSet GetEmptyFeatureSet()
        {
            return new QuadriFeatureSet(this, new QuadriFeatureItem[0]);
        }

        /// <summary>
        /// The ids of the feature types that have an invalid or dirty feature. With ignoreReadOnly a
        /// dirty read-only feature does not count, as the feature icons show it.
        /// </summary>
        public HashSet<int> GetFeatureTypesWithDirtyFeatures(bool ignoreReadOnly)
        {
            return new HashSet<int>(Features
                .Where(f => f.IsInvalid || (f.IsDirty && !(ignoreReadOnly && f.ReadOnly)))
                .Select(f => f.FeatureTypeId));
        }

        internal QuadriFeatureSet Select(Func<QuadriFeatureItem, bool> predicate)
        {
            return new QuadriFeatureSet(this, Features.Where(predicate));
        }
    }

    /// <summary>The content of a model: feature types, features, net elements and sub-models.</summary>
    public class QuadriProject : QuadriProjectBase
    {
        private readonly string m_TypeRegistryId;

        internal QuadriProject(QuadriModel model, string typeRegistryId, FeatureCatalogueInfo featureCatalogue)
            : base(model)
        {
            m_TypeRegistryId = typeRegistryId;
            FeatureCatalogue = featureCatalogue;
        }

        public FeatureCatalogueInfo FeatureCatalogue { get; }

        internal List<QuadriFeatureItem> FeatureList { get; } = new List<QuadriFeatureItem>();

        internal List<QuadriNetElementItem> NetElementList { get; } = new List<QuadriNetElementItem>();

        internal List<QuadriSubModel> SubModelList { get; } = new List<QuadriSubModel>();

        internal override IEnumerable<QuadriFeatureItem> Features => FeatureList;

        /// <summary>The id of the type registry (feature catalogue) the model is made with.</summary>
        public string GetTypeRegistryId()
        {
            return m_TypeRegistryId;
        }

        /// <summary>Every feature of the model, those in sub-models included.</summary>
        public QuadriFeatureSet GetCompleteFeatureSet()
        {
            return Select(f => true);
        }

        public QuadriFeatureItem GetFeatureItemFromId(int featureId)
        {
            return FeatureList.FirstOrDefault(f => f.FeatureId == featureId);
        }

        /// <summary>The features the query selects. All features are in memory, so inMemory changes nothing.</summary>
        public QuadriFeatureSet GetFeatures(QuadriFeatureQuery query, bool inMemory)
        {
            return Select(query.Matches);
        }

        /// <summary>The net elements of this project with these ids; model is this project's model.</summary>
        public QuadriNetElementSet GetNetElementSetFromIds(QuadriModel model, List<int> netElementIds)
        {
            return new QuadriNetElementSet(NetElementList.Where(n => netElementIds.Contains(n.NetElementId)));
        }

        /// <summary>A copy of the list of sub-models.</summary>
        public List<QuadriSubModel> GetAllSubModels()
        {
            return new List<QuadriSubModel>(SubModelList);
        }

        /// <summary>
        /// Adds an empty sub-model and raises ObjectsAdded with a QuadriSubModelNotificationItem.
        /// The registry id, producer and owner are taken for the callers' sake; this model keeps none.
        /// </summary>
        public QuadriSubModel CreateSubModel(Guid guid, string typeRegistryId, string producer, string owner)
        {
            QuadriSubModel subModel = new QuadriSubModel(this, guid, string.Empty);
            SubModelList.Add(subModel);
            Model.NotifyAdded(new QuadriSubModelNotificationItem(subModel));
            return subModel;
        }

        /// <summary>Adds a feature made for this model and raises ObjectsAdded.</summary>
        internal void AddFeature(QuadriFeatureItem feature)
        {
            FeatureList.Add(feature);
            Model.NotifyAdded(feature);
        }

        internal QuadriNetElementSet GetNetElements(QuadriNetElementQuery query)
        {
            return new QuadriNetElementSet(NetElementList.Where(query.Matches));
        }

        /// <summary>Features the selection's feature query selects, limited to the chosen tasks' last results.</summary>
        internal QuadriFeatureSet GetFeatures(QuadriSelection selection)
        {
            List<QuadriFeatureQuery> results = selection.ChoosenTaskDefinitionIds
                .Select(id => Model.TaskTree.TaskIndex.FindTaskDefinition(id)?.LastExecution?.ResultQuery)
                .Where(q => q != null)
                .ToList();
            return Select(f => selection.FeatureQuery.Matches(f)
                && (selection.ChoosenTaskDefinitionIds.Count == 0 || results.Any(q => q.Matches(f))));
        }
    }
}
