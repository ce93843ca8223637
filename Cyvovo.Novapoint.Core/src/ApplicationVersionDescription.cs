/*
 * Holds four required strings that together say where an application's version information is
 * found: company, product name, version and executable name. None of them can change after
 * construction.
 */
using System;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>
    /// Describes where to find version information about an application.
    /// </summary>
    public class ApplicationVersionDescription
    {
        /// <summary>
        /// A null argument throws ArgumentNullException naming that parameter, while empty strings
        /// are accepted.
        /// </summary>
        public ApplicationVersionDescription(string company, string productName, string version ,string exeName)
        {
            Company = company ?? throw new ArgumentNullException("company");
            ProductName = productName ?? throw new ArgumentNullException("productName");
            Version = version ?? throw new ArgumentNullException("version");
            ExeName = exeName ?? throw new ArgumentNullException("exeName");
        }

        public string Company { get; }
        public string ProductName { get; }
        public string Version { get; }
        public string ExeName { get; }
    }
}
