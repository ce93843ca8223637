/*
 * Builds the full program on the Novapoint base: the constructor hands the base the licence, the
 * environment and the NovapointTitle resource, and AddViews gives it one Model Explorer with its
 * plug-ins initialised.
 */
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.Licensing;
using Cyvovo.Novapoint.Core.UI;

namespace Cyvovo.Novapoint
{
    /// <summary>
    /// The full program.
    /// </summary>
    internal class NovapointProfessional : Novapoint
    {
        public const string ApplicationID = "NovapointProfessional";

        /// <summary>
        /// Apart from this title resource and ApplicationID, this class matches NovapointViewer.
        /// </summary>
        public NovapointProfessional(NovapointLicense license, NovapointEnvironment environment)
            : base(license, environment, Properties.Resources.NovapointTitle)
        {
        }

        /// <summary>The Model Explorer, with its plug-ins.</summary>
        protected override void AddViews()
        {
            var modelExplorer = new ModelExplorerView();
            modelExplorer.InitializePlugins();
            AddView(modelExplorer);
        }
    }
}
