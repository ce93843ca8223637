// Stand-in for the maker's settings provider: user settings kept in an XML file.
using System.Collections.Specialized;
using System.Configuration;

namespace Cyvovo.Core.Settings
{
    public class XmlSettingsProvider : LocalFileSettingsProvider
    {
    }
}
