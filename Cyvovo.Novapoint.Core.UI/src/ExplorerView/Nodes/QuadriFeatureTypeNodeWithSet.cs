using System;
using System.Linq;
using Cyvovo.Core.UI.VisualNodes;
using System.Drawing;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes
{
    /// <summary>
    /// Node for a feature type together with the set of features shown under it. The set gives the
    /// instance count.
    /// </summary>
    public class QuadriFeatureTypeNodeWithSet : ExplorerNodeBase
    {
        #region Images
        private const String IkFeatureType = "FeatureType";
        private const String IkFeatureTypeError = "FeatureTypeError";
        /// <summary>
        /// Static, so the resources are loaded once and shared by all nodes of this type.
        /// </summary>
        private static Image m_FeatureTypeNormalIcon;
        private static Image m_FeatureTypeErrorIcon;

        #endregion


        public QuadriFeatureTypeNodeWithSet(Tuple<QuadriFeatureTypeItem, QuadriFeatureSet> featureType, ModelExplorerControl parent)
            : base(featureType, parent)
        { 
        }
        /// <summary>
        /// Returns the feature type held by the tag object of the node.
        /// </summary>
        public QuadriFeatureTypeItem FeatureType
        {
            // The tag must be a tuple of feature type and feature set, or this throws.
            get { return (Tag as Tuple<QuadriFeatureTypeItem, QuadriFeatureSet>).Item1; }
        }
        /// <summary>
        /// Returns the complete name of the featuretype.
        /// </summary>
        public override String Text
        {
            get
            {
                return FeatureType.Name;
            }
            set
            {
                throw new InvalidOperationException("Not allowed to alter text of feature type.");
            }
        }
        /// <summary>
        /// Additional text that is shown after the name. We use this
        /// to show the user the number of instances, when counters are shown.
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

        /// <summary>
        /// ToolTip for the node.
        /// </summary>
        public override string ToolTip
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Returns the render hint for the node, which is RenderHint.Normal.
        /// </summary>
        public override RenderHint RenderHint
        {
            get { return RenderHint.Normal; }
        }

        #region Images
        public override void RegisterImages()
        {
            NodeBase.RegisterImageKey(IkFeatureType, (m_FeatureTypeNormalIcon) ?? (m_FeatureTypeNormalIcon = Cyvovo.Novapoint.Core.ConfigurationResources.feature_group_16));
            NodeBase.RegisterImageKey(IkFeatureTypeError, (m_FeatureTypeErrorIcon) ?? (m_FeatureTypeErrorIcon = Cyvovo.Novapoint.Core.ConfigurationResources.feature_group_error_16));
        }

        /// <summary>
        /// An Image key the explorer can use to represent the node. Feature types
        /// with dirty features get the error image, and feature types outside the
        /// active model get the inactive variant.
        /// </summary>
        public override string ImageKey
        {
            get
            {
                QuadriFeatureTypeItem quadriFeatureType = FeatureType;
                // When the setting is false, read-only features are ignored when looking for dirty
                // features.
                bool ignoreReadOnly = !Cyvovo.Novapoint.Properties.Settings.Default.MarkDirtyObjectsIfReadOnly;
                var dirtyFeatureTypesID = quadriFeatureType.Project.GetFeatureTypesWithDirtyFeatures(ignoreReadOnly);
                String ik = dirtyFeatureTypesID.Contains(quadriFeatureType.FeatureTypeId) ? IkFeatureTypeError : IkFeatureType;
                // Appends the inactive suffix when the feature type belongs to a model other than
                // the active one. For example, "FeatureType" becomes "FeatureType" plus
                // NodeBase.InactiveImageKeyEnding.
                if (!String.IsNullOrEmpty(ik) && quadriFeatureType.Model != Cyvovo.Core.Application.ApplicationBase.DataManager.ActiveModel)
                    ik += NodeBase.InactiveImageKeyEnding;
                return ik;
            }
        }
        #endregion

        /// <summary>
        /// Marker for a count not yet computed, since a real count is never negative.
        /// </summary>
        private const int UnknownInstanceCount = -1;
        private int m_InstanceCount = UnknownInstanceCount;

        /// <summary>
        /// Computed on first read and cached. RecalculateInstanceCount and InvalidateInstanceCount
        /// refresh it.
        /// </summary>
        public int InstanceCount
        {
            get
            {
                if (m_InstanceCount == UnknownInstanceCount)
                    m_InstanceCount = GetInstanceCount();
                return m_InstanceCount;
            }
        }

        public override ChildSortType ChildrenSortType
        {
            get
            {
                return ChildSortType.Alphabetic;
            }
        }

        public QuadriSubModel SubModel
        {
            get;
            set;
        }

        /// <summary>
        /// Recomputes the count now, notifies only when it changed, and returns whether it changed.
        /// </summary>
        internal bool RecalculateInstanceCount()
        {
            var oldValue = m_InstanceCount;
            m_InstanceCount = GetInstanceCount();
            bool changed = oldValue != m_InstanceCount;
            if (changed)
                NotifyChanged();
            return changed;
        }

        /// <summary>
        /// Clears the cached count so the next read recomputes it, and always notifies.
        /// </summary>
        internal void InvalidateInstanceCount()
        {
            m_InstanceCount = UnknownInstanceCount;
            NotifyChanged();
        }

        private int GetInstanceCount()
        {
            return (Tag as Tuple<QuadriFeatureTypeItem, QuadriFeatureSet>).Item2.Count;
        }
    }
}
