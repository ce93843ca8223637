using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.Licensing;

namespace Cyvovo.Novapoint
{
    /// <summary>
    /// The full program.
    /// </summary>
    internal class NovapointProfessional : Novapoint
    {
        public const string ApplicationID = "NovapointProfessional";

        public NovapointProfessional(NovapointLicense license, NovapointEnvironment environment)
            : base(license, environment, Properties.Resources.NovapointTitle)
        {
        }
    }
}
