namespace Cyvovo.Novapoint.Core
{
    public enum QuadriFeatureTypeCategory
    {
        Normal,
        Unit,
        TwitSisKnowledgeFeatures
    }

    /// <summary>
    /// A feature type as seen from one project or sub-model: its counts are those of that project
    /// or sub-model.
    /// </summary>
    public class QuadriFeatureTypeItem
    {
        internal QuadriFeatureTypeItem(QuadriProjectBase project, int featureTypeId, string name, QuadriFeatureTypeCategory category)
        {
            Project = project;
            FeatureTypeId = featureTypeId;
            Name = name;
            Category = category;
        }

        public QuadriProjectBase Project { get; }

        public QuadriModel Model => Project.Model;

        public int FeatureTypeId { get; }

        public string Name { get; }

        public QuadriFeatureTypeCategory Category { get; }

        /// <summary>False once the model has been reloaded.</summary>
        public bool IsAlive { get; internal set; } = true;

        public int InstanceCount => Project.GetFeaturesByType(FeatureTypeId, true).Count;

        public int InstanceCountNonProxy => Project.GetFeaturesByType(FeatureTypeId, true).GetNumberOfNonProxyFeatures();
    }
}
