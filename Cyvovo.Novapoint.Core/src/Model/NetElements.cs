using System;
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Core.Model;
using Cyvovo.Core.Selection;

namespace Cyvovo.Novapoint.Core
{
    public enum QuadriNetElementItemType
    {
        Link,
        Node
    }

    /// <summary>An element of a model's network: a ref link or a node.</summary>
    public abstract class QuadriNetElementItem : QuadriBase, IObjectItem, ISelectableObject
    {
        private readonly string m_Name;

        protected QuadriNetElementItem(QuadriModel model, int netElementId, string name)
            : base(model)
        {
            NetElementId = netElementId;
            m_Name = name;
        }

        /// <summary>False once the model has been reloaded.</summary>
        public bool IsAlive { get; internal set; } = true;

        public int NetElementId { get; }

        public abstract QuadriNetElementItemType NetElementType { get; }

        public QuadriItemServerState NetElementState { get; internal set; }

        public QuadriProjectBase Project => Model.Project;

        public bool IsDirty { get; internal set; }

        internal QuadriSubModel SubModel { get; set; }

        internal List<ValidationResult> ValidationResults { get; } = new List<ValidationResult>();

        /// <summary>
        /// Adds the element's validation messages to results and returns the worst severity. The
        /// messages come with the model file, so the two flags change nothing here.
        /// </summary>
        public ValidationSeverity ValidateNetElement(List<ValidationResult> results, bool deep, bool force)
        {
            return Report(ValidationResults, results);
        }

        /// <summary>The name from the model file, or the kind and id, for example "Link 100".</summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(m_Name) ? NetElementType + " " + NetElementId : m_Name;
        }
    }

    /// <summary>A link of the network, made of numbered parts; features are placed on it.</summary>
    public class QuadriRefLink : QuadriNetElementItem
    {
        internal QuadriRefLink(QuadriModel model, int netElementId, string name, int topologyLevel)
            : base(model, netElementId, name)
        {
            TopologyLevel = topologyLevel;
        }

        public override QuadriNetElementItemType NetElementType => QuadriNetElementItemType.Link;

        /// <summary>0 for a plain link; above 0 for a detailed link.</summary>
        public int TopologyLevel { get; }

        internal List<QuadriRefLinkPart> Parts { get; } = new List<QuadriRefLinkPart>();

        /// <summary>The features placed on this link.</summary>
        public QuadriFeatureSet GetAllFeatures()
        {
            return Model.Project.Select(f => f.Attributes.All<QuadriLocationalAttribute>().Any(l => l.NetElementId == NetElementId));
        }

        public QuadriRefLinkPartSet GetRefLinkParts()
        {
            return new QuadriRefLinkPartSet(Parts);
        }
    }

    public class QuadriNetNode : QuadriNetElementItem
    {
        internal QuadriNetNode(QuadriModel model, int netElementId, string name)
            : base(model, netElementId, name)
        {
        }

        public override QuadriNetElementItemType NetElementType => QuadriNetElementItemType.Node;
    }

    /// <summary>A numbered part of a ref link; a historic part has an end date.</summary>
    public class QuadriRefLinkPart : QuadriBase
    {
        internal QuadriRefLinkPart(QuadriRefLink refLink, int refLinkPartNumber)
            : base(refLink.Model)
        {
            RefLink = refLink;
            RefLinkPartNumber = refLinkPartNumber;
        }

        public QuadriRefLink RefLink { get; }

        public int RefLinkPartNumber { get; }

        public DateTime? EndDate { get; internal set; }

        public QuadriItemServerState ServerState { get; internal set; }

        public bool IsAlive => RefLink.IsAlive;

        public override string ToString()
        {
            return RefLink + " part " + RefLinkPartNumber;
        }
    }

    public class QuadriNetElementSet : IObjectSet
    {
        private readonly List<QuadriNetElementItem> m_Items;

        internal QuadriNetElementSet(IEnumerable<QuadriNetElementItem> items)
        {
            m_Items = items.ToList();
        }

        public int Count => m_Items.Count;

        public QuadriNetElementItem GetItem(int index)
        {
            return m_Items[index];
        }

        IObjectBase IObjectSet.GetItem(int index)
        {
            return m_Items[index];
        }
    }

    public class QuadriRefLinkPartSet
    {
        private readonly List<QuadriRefLinkPart> m_Parts;

        internal QuadriRefLinkPartSet(IEnumerable<QuadriRefLinkPart> parts)
        {
            m_Parts = parts.ToList();
        }

        public int Count => m_Parts.Count;

        public QuadriRefLinkPart GetItem(int index)
        {
            return m_Parts[index];
        }
    }
}
