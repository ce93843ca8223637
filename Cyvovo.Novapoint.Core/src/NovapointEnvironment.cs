using Cyvovo.Core.Application;
using Cyvovo.Core.Application.SettingsApi;
using Cyvovo.Novapoint.Core.Licensing;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>
    /// What the program runs with: licence mode, AutoCAD version, language and configuration, and
    /// whether it runs without AutoCAD.
    /// </summary>
    public class NovapointEnvironment
    {
        public NovapointEnvironment(NovapointLicenseModeEnum licenseMode, string acadVersion, string language, string config)
        {
            NovapointLicenseMode = licenseMode;
            AcadVersion = acadVersion;
            Language = language;
            CurrentConfig = config;
        }

        public NovapointLicenseModeEnum NovapointLicenseMode { get; }

        public string AcadVersion { get; }

        public string Language { get; }

        public string CurrentConfig { get; }

        public bool StandAlone { get; set; }

        public EnvironmentInfo EnvironmentInfo { get; set; }

        public ISettingsApiClient SettingsApi { get; set; }
    }
}
