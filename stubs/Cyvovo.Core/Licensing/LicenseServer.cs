// Stand-in for the maker's licence server. It is not rebuilt: every request is refused, whatever
// the application, mode or caller.
namespace Cyvovo.Core.Licensing
{
    public class LicenseResponse
    {
        public LicenseResponse(bool granted, string message)
        {
            Granted = granted;
            Message = message;
        }

        public bool Granted { get; }

        public string Message { get; }
    }

    public static class LicenseServer
    {
        public static LicenseResponse RequestLicense(string applicationId, string licenseMode)
        {
            return new LicenseResponse(false, "No licence is available for " + applicationId + " (" + licenseMode + ").");
        }
    }
}
