/*
 * Shows one feature type within a task definition's results, with a tag that pairs the feature
 * type item with its feature set. Children are feature nodes built once from the set, and proxy
 * features are left out unless developer info is shown. The counter is cached and must be
 * invalidated whenever features are added or removed, which AddChild and RemoveChild do. Expand
 * and collapse follow the filter's task-results option. The icon switches to an error image when
 * the project reports dirty features for this type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyvovo.Core.Application;
using Cyvovo.Novapoint.Core.UI.ExplorerView;
using Cyvovo.Core.UI.Utils;
using Cyvovo.Novapoint.Core;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Explorer.Nodes
{
    internal class QuadriResultFeatureTypeNode : ExplorerViewNodeBase
    {
        public const string ImageFeatureType = "FeatureType";
        public const string ImageFeatureTypeError = "FeatureTypeError";

        /// <summary>
        /// Holds the same tuple as Tag; GetChildren reads this field while the other members read
        /// Tag.
        /// </summary>
        private Tuple<QuadriFeatureTypeItem, QuadriFeatureSet> m_FeatureTypeItemTup;

        private QuadriTaskDefinition m_TaskDefinition;

        // Cache count for faster GUI
        private const int UnknownInstanceCount = -1;
        private int m_InstanceCount = UnknownInstanceCount;

        public QuadriResultFeatureTypeNode(QuadriTaskDefinition taskDefinition, Tuple<QuadriFeatureTypeItem, QuadriFeatureSet> featureTypeItemTup, TreeListBase owner)
            : base(featureTypeItemTup, owner)
        {
            m_FeatureTypeItemTup = featureTypeItemTup;
            m_TaskDefinition = taskDefinition;
        }

        static QuadriResultFeatureTypeNode()
        {
            // Each image is added only if its key is absent; both are rendered from SVG at the
            // shared size.
            RegisterImages();

            if (!Images.Keys.Contains(ImageFeatureType))
            {
                BaseSvgImageHelper svgHelper = BaseSvgImageHelper.Create();
                Images.Add(ImageFeatureType, svgHelper.ConvertSvgToBitmap_FromResource(nameof(ConfigurationResources.ExplorerFeatureType_svg), ConfigurationResources.ExplorerFeatureType_svg, s_ImageSize.Width, s_ImageSize.Height));
            }

            if (!Images.Keys.Contains(ImageFeatureTypeError))
            {
                BaseSvgImageHelper svgHelper = BaseSvgImageHelper.Create();
                Images.Add(ImageFeatureTypeError, svgHelper.ConvertSvgToBitmap_FromResource(nameof(ConfigurationResources.ExplorerFeatureTypeError_svg), ConfigurationResources.ExplorerFeatureTypeError_svg, s_ImageSize.Width, s_ImageSize.Height));
            }

            NotifyImageAdded();
            RegisterActions();
        }

        public QuadriFeatureTypeItem FeatureType
        {
            get
            {
                var tag = (Tuple<QuadriFeatureTypeItem, QuadriFeatureSet>)Tag;
                return tag.Item1;
            }
        }

        private QuadriFeatureSet FeatureSet
        {
            get
            {
                // Item2 may be null; GetChildren checks for this, but the count path below does
                // not.
                var tag = (Tuple<QuadriFeatureTypeItem, QuadriFeatureSet>)Tag;
                return tag.Item2;
            }
        }

        public override string DisplayText
        {
            get { return FeatureType.Name; }
        }

        public override int HashCode
        {
            get { return FeatureType.GetHashCode(); }
        }

        public override ChildSortType ChildrenSortType
        {
            get { return ChildSortType.Text; }
        }

        public override int? Counter
        {
            get
            {
                // Computed on the first read after creation or invalidation. For example, a set of
                // 10 with 2 proxies shows 8 in normal mode and 10 with developer info.
                if (m_InstanceCount == UnknownInstanceCount)
                {
                    m_InstanceCount = GetInstanceCount();
                }
                return m_InstanceCount;
            }
        }

        private int GetInstanceCount()
        {
            var t = (Tuple<QuadriFeatureTypeItem, QuadriFeatureSet>)Tag;
            // Proxy features are counted only when developer info is shown.
            return Novapoint.ShowDeveloperInfo ? t.Item2.Count : t.Item2.GetNumberOfNonProxyFeatures();
        }

        public override void InvalidateInstanceCount()
        {
            m_InstanceCount = UnknownInstanceCount;
        }

        public override bool IsPartOfActiveModel
        {
            get
            {
                return FeatureType.Model == ApplicationBase.DataManager.ActiveModel;
            }
        }

        public override bool ShouldExpand(TreeListNodeFilter filter)
        {
            // Expands only when task results are included and this type's ID is in the filter's
            // list. ShouldCollapse collapses whenever task results are excluded, whatever the
            // type.
            return filter.IncludeTaskResults && filter.FeatureTypes.Contains(FeatureType.FeatureTypeId);
        }

        public override bool ShouldCollapse(TreeListNodeFilter filter)
        {
            return !filter.IncludeTaskResults;
        }

        public override BindingList<ExplorerViewNodeBase> GetChildren()
        {
            if (m_Children == null)
            {
                m_Children = new BindingList<ExplorerViewNodeBase>();

                QuadriFeatureSet fs = m_FeatureTypeItemTup.Item2;

                // A null set leaves an empty children list, and that list is kept.
                if (fs != null)
                {
                    // Proxy features are listed only when developer info is shown.
                    if (!Novapoint.ShowDeveloperInfo)
                        fs = fs.GetNonProxyFeatures();
                    // fs.Count is read on every pass; the set is not changed inside the loop.
                    for (int i = 0; i < fs.Count; i++)
                    {
                        m_Children.Add(new QuadriFeatureItemNode(fs.GetItem(i), Owner));
                    }
                }
            }

            return m_Children;
        }

        public override void AddChild(object newItem)
        {
            // Non-feature items are ignored. The children list must already exist, and the item is
            // also added to the feature set so the recomputed count includes it.
            if (newItem is QuadriFeatureItem)
            {
                QuadriFeatureItemNode node = new QuadriFeatureItemNode(newItem, Owner);
                m_Children.Add(node);
                FeatureSet.AddItem((QuadriFeatureItem)newItem);
                InvalidateInstanceCount();
            }
        }

        public override void RemoveChild(ExplorerViewNodeBase removeItem)
        {
            // Only the node list changes here; the feature set itself is left as is.
            if (m_Children.Contains(removeItem))
            {
                m_Children.Remove(removeItem);
                InvalidateInstanceCount();
                base.RemoveChild(removeItem);
            }
        }

        private static void RegisterActions()
        {
            RegisterActionId(typeof(QuadriResultFeatureTypeNode), ActionIdWindow3DWrapper, false, true, null);
            RegisterActionId(typeof(QuadriResultFeatureTypeNode), ActionIdWindow2DWrapper, false, true, null);
            RegisterActionId(typeof(QuadriResultFeatureTypeNode), ActionIdWindowHTMLReportWrapper, false, true, null);
        }

        public override string ImageKey
        {
            get
            {
                // Negates the setting: when MarkDirtyObjectsIfReadOnly is false, true is passed.
                bool forceReadOnlyIfNotAllowedToEdit = !Cyvovo.Novapoint.Properties.Settings.Default.MarkDirtyObjectsIfReadOnly;
                // Asks the project on every read, so the icon reflects the current dirty state
                // without any caching.
                var dirtyFeatures = FeatureType.Project.GetFeatureTypesWithDirtyFeatures(forceReadOnlyIfNotAllowedToEdit);
                return dirtyFeatures.Contains(FeatureType.FeatureTypeId) ? ImageFeatureTypeError : ImageFeatureType;
            }
        }
    }
}
