/*
 * Shows a feature type as an explorer node with its name, an optional instance count, and an icon
 * that flags dirty features and inactive models. The count is computed lazily and cached in a
 * field, with -1 meaning "unknown". Callers can either invalidate the cache, so the next read
 * recomputes it, or force an immediate recount that notifies the tree only when the value changed.
 * When SubModel is set, counting is limited to that sub-model; otherwise the feature type's own
 * counters are used.
 */
using System.Drawing;
using Cyvovo.Core.UI.VisualNodes;
using Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Nodes
{
    public class QuadriFeatureTypeNode : ExplorerNodeBase
    {
        private const string IkFeatureType = "FeatureType";
        private const string IkFeatureTypeError = "FeatureTypeError";

        /// <summary>
        /// Static, so every feature type node shares one copy of each icon.
        /// </summary>
        private static Image m_FeatureTypeNormalIcon;
        private static Image m_FeatureTypeErrorIcon;

        /// <summary>
        /// -1 marks the cache as not yet computed. A computed value of -1 would simply be
        /// recomputed on every read.
        /// </summary>
        private const int UnknownInstanceCount = -1;
        private int m_InstanceCount = UnknownInstanceCount;

        public QuadriFeatureTypeNode(QuadriFeatureTypeItem featureType, ModelExplorerControl parent)
            : base(featureType, parent)
        {
        }

        /// <summary>
        /// Gets the feature type item of this node.
        /// </summary>
        public QuadriFeatureTypeItem FeatureType
        {
            get { return (QuadriFeatureTypeItem)Tag; }
        }

        /// <summary>
        /// Gets the text displayed on node.
        /// </summary>
        public override string Text
        {
            get { return FeatureType.Name; }
            // Renaming is refused with an exception rather than ignored silently.
            set { throw new System.InvalidOperationException("Not allowed to alter text of feature type."); }
        }

        public override string ExtraText
        {
            get
            {
                if (ShowCountersForNodes)
                {
                    return string.Format("({0})", InstanceCount);
                }

                return "";
            }
        }

        public override string ToolTip
        {
            get { return string.Empty; }
        }

        public override RenderHint RenderHint
        {
            get { return RenderHint.None; }
        }

        public override void RegisterImages()
        {
            // The null-coalescing assignment loads each image on the first call and reuses it on
            // every later call.
            RegisterImageKey(IkFeatureType, m_FeatureTypeNormalIcon ?? (m_FeatureTypeNormalIcon = ConfigurationResources.feature_group_16));
            RegisterImageKey(IkFeatureTypeError, m_FeatureTypeErrorIcon ?? (m_FeatureTypeErrorIcon = ConfigurationResources.feature_group_error_16));
        }

        public override string ImageKey
        {
            get
            {
                var ft = FeatureType;
                // The setting is inverted: unless read-only dirty objects are marked, a dirty
                // read-only feature does not count.
                bool ignoreReadOnly = !Cyvovo.Novapoint.Properties.Settings.Default.MarkDirtyObjectsIfReadOnly;
                var icon = ft.Project.GetFeatureTypesWithDirtyFeatures(ignoreReadOnly).Contains(ft.FeatureTypeId) ? //Show warning Icon
                    IkFeatureTypeError :
                    IkFeatureType;

                // A node whose model is not the active model gets the inactive variant of its key.
                // For example, the error key with InactiveImageKeyEnding appended.
                if (!string.IsNullOrEmpty(icon) && ft.Model != Cyvovo.Core.Application.ApplicationBase.DataManager.ActiveModel)
                {
                    icon += InactiveImageKeyEnding;
                }

                return icon;
            }
        }

        /// <summary>
        /// Gets the number of instances represtend by this feature.
        /// </summary>
        public int InstanceCount
        {
            get
            {
                if (m_InstanceCount == UnknownInstanceCount)
                {
                    m_InstanceCount = GetInstanceCount();
                }

                return m_InstanceCount;
            }
        }

        public override ChildSortType ChildrenSortType
        {
            get { return ChildSortType.ByName; }
        }

        public QuadriSubModel SubModel { get; set; }

        /// <summary>
        /// Forces a recalculation of <see cref="InstanceCount"/>.
        /// </summary>
        /// <returns><c>true</c> if the instance count has changed..</returns>
        internal bool RecalculateInstanceCount()
        {
            // Example: with a cached 4 and a recount of 6, the tree is notified and true is
            // returned; a recount of 4 returns false with no notification. Starting from the
            // unknown value -1, any real count counts as a change.
            int oldValue = m_InstanceCount;
            m_InstanceCount = GetInstanceCount();

            bool changed = oldValue != m_InstanceCount;

            if (changed)
            {
                NotifyChanged();
            }

            return changed;
        }

        /// <summary>
        /// Unlike RecalculateInstanceCount, this defers the recount to the next read of
        /// InstanceCount, but still notifies the tree so that it redraws.
        /// </summary>
        internal void InvalidateInstanceCount()
        {
            m_InstanceCount = UnknownInstanceCount;
            NotifyChanged();
        }

        private int GetInstanceCount()
        {
            if (SubModel != null)
            {
                // Counts only the features of this type that belong to the assigned sub-model.
                return SubModel.GetFeaturesByType(FeatureType.FeatureTypeId, true).Count;
            }
            else
            {
                // In developer mode every instance is counted; otherwise the non-proxy count is
                // used.
                return Cyvovo.Novapoint.Novapoint.ShowDeveloperInfo
                    ? (int)FeatureType.InstanceCount
                    : (int)FeatureType.InstanceCountNonProxy;
            }
        }
    }
}
