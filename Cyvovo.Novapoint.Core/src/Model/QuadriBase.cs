using System.Collections.Generic;
using System.Linq;
using Cyvovo.Core.Model;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>
    /// Base of every object that belongs to one model: projects, sub-models, features, net elements
    /// and task types.
    /// </summary>
    public abstract class QuadriBase
    {
        protected QuadriBase(QuadriModel model)
        {
            Model = model;
        }

        public QuadriModel Model { get; }

        /// <summary>
        /// Copies the stored validation messages into results and returns the worst severity, None
        /// when there are no messages.
        /// </summary>
        internal static ValidationSeverity Report(List<ValidationResult> stored, List<ValidationResult> results)
        {
            results.AddRange(stored);
            return stored.Count == 0 ? ValidationSeverity.None : stored.Max(r => r.Severity);
        }
    }

    /// <summary>The sharing state of a feature, net element or ref-link part.</summary>
    public enum QuadriItemServerState
    {
        Local,
        Shared,
        New,
        Added,
        Modified,
        Reserved,
        ReadOnly,
        OutOfAlignment,
        OutOfTask
    }

    public enum QuadriModelCategory
    {
        Normal,
        Server,
        Reference,
        LandXml
    }
}
