// Stand-in for the maker's model description (a feature catalogue: name and version).
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Cyvovo.Core.Model
{
    public class ModelInfo
    {
        public ModelInfo(string name, string version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; }

        public string Version { get; }

        public static ModelInfo CreateFromXml(XmlElement element)
        {
            return new ModelInfo(element.GetAttribute("Name"), element.GetAttribute("Version"));
        }

        public string ToString(bool withVersion)
        {
            return withVersion ? Name + " " + Version : Name;
        }

        public bool IsCompatible(IEnumerable<ModelInfo> others)
        {
            return others.Any(o => o.Name == Name && o.Version == Version);
        }
    }
}
