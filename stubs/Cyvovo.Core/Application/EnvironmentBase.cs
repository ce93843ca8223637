// Stand-in for the maker's environment class: the application's folders.
using System;
using System.IO;

namespace Cyvovo.Core.Application
{
    public static class EnvironmentBase
    {
        /// <summary>The folder the program was started from.</summary>
        public static string AppPath => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>The user's data folder of the application.</summary>
        public static string UserDataPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cyvovo", "Novapoint");

        public static string TempPath => Path.GetTempPath();

        /// <summary>A file name relative to the program's folder made absolute.</summary>
        public static string BuildFilename(string fileName)
        {
            return Path.Combine(AppPath, fileName);
        }
    }
}
