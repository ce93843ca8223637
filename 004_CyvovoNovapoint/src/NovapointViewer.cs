using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.Licensing;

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
    }
}
