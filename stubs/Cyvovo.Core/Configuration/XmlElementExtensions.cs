// Stand-in for the maker's XML helpers used when reading configuration files: child elements by
// tag name (direct children only, no namespaces).
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Cyvovo.Core.Configuration
{
    public static class XmlElementExtensions
    {
        public static IEnumerable<XmlElement> SelectChildElements(this XmlElement element, string tagName)
        {
            return element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == tagName);
        }

        /// <summary>
        /// The first child element with the tag name, or null. A mandatory element that is missing
        /// throws XmlException.
        /// </summary>
        public static XmlElement SelectSingleChildElement(this XmlElement element, string tagName, bool mandatory)
        {
            XmlElement child = element.SelectChildElements(tagName).FirstOrDefault();
            if (child == null && mandatory)
                throw new XmlException("Missing element '" + tagName + "' in '" + element.Name + "'");
            return child;
        }

        public static string GetTextOfRequiredChildElement(this XmlElement element, string tagName)
        {
            return element.SelectSingleChildElement(tagName, mandatory: true).InnerText;
        }
    }
}
