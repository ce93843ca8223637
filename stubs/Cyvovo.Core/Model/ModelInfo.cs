// Stand-in for the maker's model description: a feature catalogue (or data model standard) by name
// and version. Its plain XML form, as upgrade scripts carry it:
//   <ModelInfo><Name>NVDB</Name><Version>2.13</Version></ModelInfo>
// Two descriptions are compatible when the names match (case ignored) and the versions are equal.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Cyvovo.Core.Configuration;

namespace Cyvovo.Core.Model
{
    public class ModelInfo
    {
        private ModelInfo(string name, string version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; }

        public string Version { get; }

        public static ModelInfo CreateFromXml(XmlElement element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            return new ModelInfo(element.GetTextOfRequiredChildElement("Name"), element.GetTextOfRequiredChildElement("Version"));
        }

        /// <summary>The name, followed by the version when <paramref name="withVersion"/> is set.</summary>
        public string ToString(bool withVersion)
        {
            return withVersion ? Name + " " + Version : Name;
        }

        public bool IsCompatible(IEnumerable<ModelInfo> others)
        {
            return others.Any(o => string.Equals(o.Name, Name, StringComparison.OrdinalIgnoreCase) && o.Version == Version);
        }
    }
}
