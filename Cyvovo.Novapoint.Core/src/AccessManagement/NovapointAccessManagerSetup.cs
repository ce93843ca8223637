using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.Licensing;

namespace Cyvovo.Novapoint.AccessManagement
{
    public static class NovapointAccessManagerSetup
    {
        /// <summary>
        /// Gives the access manager the access the licence grants.
        /// </summary>
        public static void InitAccessManager(NovapointLicense license, NovapointEnvironment environment)
        {
            AccessManager.Instance.SetAccess(license.IsLicensed);
        }
    }
}
