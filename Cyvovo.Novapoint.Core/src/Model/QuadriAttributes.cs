using System.Collections.Generic;
using System.Linq;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>The attributes of a feature, in file order.</summary>
    public class QuadriAttributeSet
    {
        private readonly List<QuadriBaseAttribute> m_Attributes = new List<QuadriBaseAttribute>();

        public int Count => m_Attributes.Count;

        public QuadriBaseAttribute GetAttributeAt(int index)
        {
            return m_Attributes[index];
        }

        internal IEnumerable<T> All<T>() where T : QuadriBaseAttribute
        {
            return m_Attributes.OfType<T>();
        }

        internal void Add(QuadriBaseAttribute attribute)
        {
            m_Attributes.Add(attribute);
        }

        internal int RemoveLocations(int netElementId)
        {
            return m_Attributes.RemoveAll(a => a is QuadriLocationalAttribute l && l.NetElementId == netElementId);
        }
    }

    /// <summary>A named attribute value.</summary>
    public class QuadriBaseAttribute
    {
        internal QuadriBaseAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }

    public enum QuadriAffiliationType
    {
        /// <summary>The parent is made of its children.</summary>
        Child,
        /// <summary>The children are instances of the parent.</summary>
        Instantiation
    }

    /// <summary>An association from the feature holding it (the parent) to its associated features.</summary>
    public class QuadriAssociationAttribute : QuadriBaseAttribute
    {
        private readonly QuadriProject m_Project;

        internal QuadriAssociationAttribute(QuadriProject project, QuadriAffiliationType affiliationType, IEnumerable<int> featureIds)
            : base(affiliationType.ToString(), null)
        {
            m_Project = project;
            AffiliationType = affiliationType;
            FeatureIds = new List<int>(featureIds);
        }

        public QuadriAffiliationType AffiliationType { get; }

        internal List<int> FeatureIds { get; }

        /// <summary>The associated features that still exist.</summary>
        public QuadriFeatureSet GetAssociatedFeatures()
        {
            return m_Project.Select(f => FeatureIds.Contains(f.FeatureId));
        }
    }

    /// <summary>Places a feature on a net element.</summary>
    internal class QuadriLocationalAttribute : QuadriBaseAttribute
    {
        public QuadriLocationalAttribute(int netElementId)
            : base("Location", netElementId.ToString())
        {
            NetElementId = netElementId;
        }

        public int NetElementId { get; }
    }
}
