using System;
using System.Reflection;
using Cyvovo.Core.Licensing;
using log4net;

namespace Cyvovo.Novapoint.Core.Licensing
{
    /// <summary>
    /// The program's licence, asked of the licence server when the program starts. The program
    /// runs only when the licence is granted.
    /// </summary>
    public sealed class NovapointLicense : IDisposable
    {
        private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public NovapointLicense(string applicationId, NovapointLicenseModeEnum licenseMode, string[] args)
        {
            LicenseResponse response = LicenseServer.RequestLicense(applicationId, licenseMode.ToString());
            IsLicensed = response.Granted;
            Message = response.Message;
            m_Log.Info("Licence for " + applicationId + (IsLicensed ? " granted" : " refused: " + Message));
        }

        public bool IsLicensed { get; }

        /// <summary>What the licence server answered.</summary>
        public string Message { get; }

        public void Dispose()
        {
        }
    }
}
