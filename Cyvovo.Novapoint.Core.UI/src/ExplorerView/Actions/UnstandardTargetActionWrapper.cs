/*
 * Adapts an action registered elsewhere so it can run on explorer targets it does not accept
 * directly. The wrapped action is found lazily by id through the application's action manager, and
 * its text, tooltips and icons stand in for this wrapper's own. Before the wrapped action checks
 * or executes a target, that target is converted: feature-type tuples become their features, lists
 * are flattened, and the last conversion is cached.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Core.Actions;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Actions
{
    public class UnstandardTargetActionWrapper : ActionBase
    {
        private string m_wrappedId;
        private ActionBase m_action = null;
        /// <summary>
        /// Last target given to ConvertToStandardTarget and its result, compared by reference, so
        /// repeated IsAllowedToRun and Execute calls with the same instance skip reconversion.
        /// </summary>
        private object m_cachedOriginTarget = null;
        private object m_cachedConvertedTarget = null;

        public UnstandardTargetActionWrapper(string id, string wrappedId) : base(id)
        {
            m_wrappedId = wrappedId;
        }

        public ActionBase WrappedAction
        {
            get
            {
                // If the lookup finds nothing, the field stays null and the search repeats on the
                // next access; icons are copied only on the first successful lookup.
                if (m_action is null)
                {
                    m_action = Cyvovo.Core.Application.ApplicationBase.Instance.ActionManager.Find(m_wrappedId);
                    if (m_action != null)
                    {
                        // Copy icons from the wrapped action so they will appear the same in ribbon.
                        Icons = m_action.Icons;
                    }
                }

                return m_action;
            }
        }

        public override bool IsAllowedToRun(object target)
        {
            ActionBase action = WrappedAction;
            if (action == null)
                return false;
            return action.IsAllowedToRun(ConvertToStandardTarget(target));
        }

        public override void Execute()
        {
            // With no target there is nothing to convert, so the wrapped action runs directly.
            ActionBase action = WrappedAction;
            if (action != null)
                action.Execute();
        }

        public override void Execute(object target)
        {
            WrappedAction?.Execute(ConvertToStandardTarget(target));
        }

        public override string Text
        {
            // Text and both tooltips are read from the wrapped action, or are null while it cannot
            // be found.
            get => WrappedAction?.Text;
            set => base.Text = value;
        }

        public override SuperToolTip SuperToolTip
        {
            get => WrappedAction?.SuperToolTip;
            set => base.SuperToolTip = value;
        }

        public override string ToolTip
        {
            get => WrappedAction?.ToolTip;
            set => base.ToolTip = value;
        }

        private object ConvertToStandardTarget(object target)
        {
            if (m_cachedOriginTarget != null && m_cachedOriginTarget == target)
                return m_cachedConvertedTarget;

            object result;
            // Each list item is converted and the results are flattened, so [pair with features f0
            // and f1, x] becomes [f1, f0, x]; items that convert to null are dropped.
            if (target is List<object> targetList)
            {
                List<object> convertedTargets = new List<object>();
                foreach (var itemTarget in targetList)
                {
                    var converted = ConvertSingleTarget(itemTarget);
                    if (converted != null)
                    {
                        if (converted is List<object> convertedList)
                            convertedTargets.AddRange(convertedList);
                        else
                            convertedTargets.Add(converted);
                    }

                }

                result = convertedTargets;
            }
            else
                result = ConvertSingleTarget(target);

            m_cachedConvertedTarget = result;
            m_cachedOriginTarget = target;
            return result;
        }

        private object ConvertSingleTarget(object target)
        {
            if (target == null)
                return null;

            // A feature-type and feature-set pair expands to its features in reverse index order;
            // an empty set yields null, so it drops out of a list target.
            if (target is Tuple<Core.QuadriFeatureTypeItem, Core.QuadriFeatureSet> featureTuple)
            {
                Core.QuadriFeatureSet featureSet = featureTuple.Item2;

                if (featureSet.Count == 0)
                    return null;

                var features = new List<object>(featureSet.Count);
                for (Int32 iFeature = featureSet.Count - 1; iFeature >= 0; iFeature--)
                    features.Add(featureSet.GetItemFromIndex(iFeature));
                return features;
            }

            return target;
        }
    }
}
