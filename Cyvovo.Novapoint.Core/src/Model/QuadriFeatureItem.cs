using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cyvovo.Core.Model;
using Cyvovo.Core.Selection;
using log4net;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>
    /// A feature of a model. Changes are reported through the model's ObjectsUpdated and
    /// ObjectsRemoved events.
    /// </summary>
    public class QuadriFeatureItem : QuadriBase, IObjectItem, ISelectableObject
    {
        private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string m_Name;

        internal QuadriFeatureItem(QuadriModel model, int featureId, QuadriFeatureTypeItem featureType, string name)
            : base(model)
        {
            FeatureId = featureId;
            FeatureType = featureType;
            m_Name = name;
        }

        /// <summary>False once the feature is deleted or the model reloaded.</summary>
        public bool IsAlive { get; internal set; } = true;

        public int FeatureId { get; }

        public QuadriFeatureTypeItem FeatureType { get; }

        public int FeatureTypeId => FeatureType.FeatureTypeId;

        public string FeatureTypeName => FeatureType.Name;

        /// <summary>Setting it raises ObjectsUpdated; a read-only feature keeps its name.</summary>
        public string Name
        {
            get { return m_Name; }
            set
            {
                if (ReadOnly)
                {
                    m_Log.Warn("Feature " + FeatureId + " is read-only and keeps its name.");
                    return;
                }
                if (m_Name == value)
                    return;
                m_Name = value;
                Model.NotifyUpdated(this);
            }
        }

        public QuadriItemServerState FeatureState { get; internal set; }

        public bool ReadOnly => FeatureState == QuadriItemServerState.ReadOnly;

        /// <summary>Features always belong to the model's project, whatever sub-model they are in.</summary>
        public QuadriProjectBase Project => Model.Project;

        public bool IsDirty { get; internal set; }

        /// <summary>True when the feature has validation messages.</summary>
        public bool IsInvalid => ValidationResults.Count > 0;

        public DateTime? VersionEndDate { get; internal set; }

        public int NumberOfFeatureVersions { get; internal set; } = 1;

        public QuadriAttributeSet Attributes { get; } = new QuadriAttributeSet();

        internal bool IsProxy { get; set; }

        internal QuadriSubModel SubModel { get; set; }

        internal List<ValidationResult> ValidationResults { get; } = new List<ValidationResult>();

        /// <summary>The version being designed is the current one; a historic version has an end date.</summary>
        public bool IsFeatureVersionDesigned()
        {
            return !VersionEndDate.HasValue;
        }

        /// <summary>The features that hold an association of this type to this feature.</summary>
        public QuadriFeatureSet GetAssociationParents(QuadriAffiliationType affiliationType)
        {
            return Model.Project.Select(f => f.Attributes.All<QuadriAssociationAttribute>()
                .Any(a => a.AffiliationType == affiliationType && a.FeatureIds.Contains(FeatureId)));
        }

        /// <summary>Makes child an associated feature of this one; both are reported updated.</summary>
        public void CreateAssociation(QuadriAffiliationType affiliationType, QuadriFeatureItem child)
        {
            QuadriAssociationAttribute association = Attributes.All<QuadriAssociationAttribute>().FirstOrDefault(a => a.AffiliationType == affiliationType);
            if (association == null)
            {
                association = new QuadriAssociationAttribute(Model.Project, affiliationType, new int[0]);
                Attributes.Add(association);
            }
            if (!association.FeatureIds.Contains(child.FeatureId))
                association.FeatureIds.Add(child.FeatureId);
            Model.NotifyUpdated(this);
            Model.NotifyUpdated(child);
        }

        /// <summary>
        /// Adds the feature's validation messages to results and returns the worst severity. The
        /// messages come with the model file, so the two flags change nothing here.
        /// </summary>
        public ValidationSeverity ValidateFeature(List<ValidationResult> results, bool deep, bool force)
        {
            return Report(ValidationResults, results);
        }

        /// <summary>Developer action: fails the way a read outside reserved memory would.</summary>
        public void DebugCreateAccessViolation()
        {
            throw new AccessViolationException("Debug: access violation requested on feature " + FeatureId + ".");
        }

        /// <summary>Developer action: reports the feature as updated without changing it.</summary>
        public void DebugNotifyAsChanged()
        {
            Model.NotifyUpdated(this);
        }

        public bool CanBeDeleted()
        {
            return IsAlive && !ReadOnly;
        }

        /// <summary>Removes the feature from the model and raises ObjectsRemoved; does nothing when CanBeDeleted is false.</summary>
        public void Delete()
        {
            if (!CanBeDeleted())
                return;
            Model.Project.FeatureList.Remove(this);
            IsAlive = false;
            Model.NotifyRemoved(this);
        }

        /// <summary>Moves the feature into the sub-model (null: into none) and raises ObjectsUpdated.</summary>
        public void SetSubModel(QuadriSubModel subModel)
        {
            SubModel = subModel;
            Model.NotifyUpdated(this);
        }

        /// <summary>Removes the feature's places on the net element; raises ObjectsUpdated when there were any.</summary>
        public void RemoveLocationalAttributesByNetElementId(int netElementId)
        {
            if (Attributes.RemoveLocations(netElementId) > 0)
                Model.NotifyUpdated(this);
        }

        public override string ToString()
        {
            return m_Name;
        }
    }
}
