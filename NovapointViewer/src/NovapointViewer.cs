using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.Licensing;
using Cyvovo.Novapoint.Core.UI;

namespace Cyvovo.Novapoint
{
    /// <summary>
    /// The viewer: the same program, always stand-alone.
    /// </summary>
    internal class NovapointViewer : Novapoint
    {
        public const string ApplicationID = "NovapointViewer";

        public NovapointViewer(NovapointLicense license, NovapointEnvironment environment)
            : base(license, environment, Properties.Resources.NovapointViewerTitle)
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
