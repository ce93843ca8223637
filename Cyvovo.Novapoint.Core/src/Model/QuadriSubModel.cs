using System;
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Core.Model;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>A named part of a model: some of its features and net elements.</summary>
    public class QuadriSubModel : QuadriProjectBase
    {
        private readonly QuadriProject m_Project;

        internal QuadriSubModel(QuadriProject project, Guid guid, string name)
            : base(project.Model)
        {
            m_Project = project;
            GUID = guid;
            Name = name;
            foreach (QuadriFeatureTypeItem type in project.FeatureTypes.Values)
                FeatureTypes.Add(type.FeatureTypeId, new QuadriFeatureTypeItem(this, type.FeatureTypeId, type.Name, type.Category));
        }

        public Guid GUID { get; }

        public string Name { get; set; }

        internal override IEnumerable<QuadriFeatureItem> Features => m_Project.FeatureList.Where(f => f.SubModel == this);

        /// <summary>The sub-model's net elements the query selects. All are in memory, so inMemory changes nothing.</summary>
        public QuadriNetElementSet GetNetElements(QuadriNetElementQuery query, bool inMemory)
        {
            return new QuadriNetElementSet(m_Project.NetElementList.Where(n => n.SubModel == this && query.Matches(n)));
        }

        internal QuadriFeatureSet GetFeatures(QuadriFeatureQuery query)
        {
            return Select(query.Matches);
        }
    }

    /// <summary>Reports a new sub-model in ObjectsAdded.</summary>
    public class QuadriSubModelNotificationItem : IObjectBase
    {
        internal QuadriSubModelNotificationItem(QuadriSubModel subModel)
        {
            SubModel = subModel;
        }

        public QuadriSubModel SubModel { get; }
    }
}
