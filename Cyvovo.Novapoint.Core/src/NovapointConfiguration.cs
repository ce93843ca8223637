using System.IO;
using Cyvovo.Core.Application;
using Cyvovo.Novapoint.Core.Settings;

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

        /// <summary>The user's choice to send crash reports, stored at once and kept across restarts.</summary>
        public static bool IsSendCrashReportsEnabled
        {
            get => CrashReportSettings.Default.SendCrashReports;
            set
            {
                CrashReportSettings.Default.SendCrashReports = value;
                CrashReportSettings.Default.Save();
            }
        }
    }
}
