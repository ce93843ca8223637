using System.IO;
using Cyvovo.Core.Application;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>
    /// Configuration values of the installation and the user's choices that are not options pages
    /// of their own.
    /// </summary>
    public static class NovapointConfiguration
    {
        /// <summary>The program that starts AutoCAD with the product loaded, in the program's folder.</summary>
        public static string AutoCadLauncher => Path.Combine(EnvironmentBase.AppPath, "NovapointAcadLauncher.exe");

        public static bool IsSendCrashReportsEnabled { get; set; }
    }
}
