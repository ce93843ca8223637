// Stand-in for the maker's environment description. The settings service it points at is not
// rebuilt; the address is this machine.
namespace Cyvovo.Core.Application
{
    public class EnvironmentInfo
    {
        public EnvironmentInfo(string environmentType)
        {
            EnvironmentType = environmentType;
        }

        public string EnvironmentType { get; }

        public string SettingsServiceUrl => "http://localhost/settings/" + EnvironmentType;

        public int SettingsServiceMaxRetries => 3;
    }
}
