// Stand-in for the maker's settings-service clients. The service is not rebuilt and nothing asks
// these clients for a setting: they are only built, each wrapping the next.
namespace Cyvovo.Core.Application.SettingsApi
{
    public interface ISettingsApiClient
    {
    }

    public class SettingsApiClient : ISettingsApiClient
    {
        public SettingsApiClient(string url, int maxRetries)
        {
        }
    }

    public class FileCacheSettingsApiClient : ISettingsApiClient
    {
        public FileCacheSettingsApiClient(ISettingsApiClient inner)
        {
        }
    }

    public class CachedSettingsApiClient : ISettingsApiClient
    {
        public CachedSettingsApiClient(ISettingsApiClient inner)
        {
        }
    }
}
