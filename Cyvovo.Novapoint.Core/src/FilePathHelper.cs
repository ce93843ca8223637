#region Using directives

using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

using Cyvovo.Core.Application;
using Cyvovo.Core.UI;
using Cyvovo.Novapoint.Core.Properties;
using Cyvovo.Novapoint.Core.Settings;

using log4net;

#endregion

namespace Cyvovo.Novapoint.Core
{
    /// <summary>
    /// Central class for Special Folders.
    /// </summary>
    public static class FilePathHelper
    {
        /// <summary>
        /// The name of the "Application path" Special Folder
        /// </summary>
        public const string AppPathName = "AppPath";

        /// <summary>
        /// The name of the "User data path" Special Folder
        /// </summary>
        public const string UserDataPathName = "UserDataPath";

        /// <summary>
        /// The name of the "Temporary files path" Special Folder
        /// </summary>
        public const string TempPathName = "TempPath";

        /// <summary>
        /// The name of the "My Documents" Special Folder.
        /// </summary>
        public const string MyDocumentsName = "MyDocuments";

        /// <summary>
        /// The name of the "Application Data" Special Folder.
        /// </summary>
        public const string LocalApplicationDataName = "LocalApplicationData";

        /// <summary>
        /// The client special folder for storing downloads
        /// </summary>
        private static string s_DownloadFolder;

        /// <summary>
        /// The quadri regkey local machine
        /// </summary>
        private const string QUADRI_REGKEY_LOCAL_MACHINE = @"HKEY_LOCAL_MACHINE\SOFTWARE\Brimeto\Quadri Shared Model";
        
        /// <summary>
        /// The quadri regkey current user
        /// </summary>
        private const string QUADRI_REGKEY_CURRENT_USER = @"HKEY_CURRENT_USER\SOFTWARE\Brimeto\Quadri Shared Model";

        /// <summary>
        /// The download folder regvalue
        /// </summary>
        private const string DOWNLOAD_FOLDER_REGVALUE = "WorksetFolder";

        /// <summary>
        /// Retrieve a list of User Defined Drawing Rule paths.
        /// These paths are specified in the settings stored within the
        /// Novapoint server.
        /// </summary>
        /// <returns>A list of File paths (Might be empty, but never <code>null</code></returns>
        internal static IList<string> PathsToUserDefinedDrawingRules()
        {
            return TranslatePaths(FilePath.Default.FolderDrawingRulesUserDefined);
        }

        /// <summary>
        /// Retrieve a list of User Defined Conversion Rule paths.
        /// </summary>
        /// <returns>A list of File paths (Might be empty, but never <code>null</code></returns>
        internal static IList<string> PathsToUserDefinedConversionRules()
        {
            return TranslatePaths(FilePath.Default.FolderFeatureConversionUserDefined);
        }

        /// <summary>
        /// Retrieve a list of User Defined Volume Definition paths.
        /// </summary>
        /// <returns>A list of File paths (Might be empty, but never <code>null</code></returns>
        internal static IList<string> PathsToUserDefinedVolumeDefinitions()
        {
            return TranslatePaths(FilePath.Default.FolderVolumeDefinitionsUserDefined);
        }

        /// <summary>
        /// Retrieve a list of User Defined Task Template paths.
        /// </summary>
        /// <returns>A list of File paths (Might be empty, but never <code>null</code></returns>
        internal static IList<string> PathsToUserDefinedTaskTemplates()
        {
            return TranslatePaths(FilePath.Default.FolderTaskTemplatesUserDefined);
        }
        
        /// <summary>
        /// Retrieve a list of User Defined Process Template paths.
        /// </summary>
        /// <returns>A list of File paths (Might be empty, but never <code>null</code></returns>
        internal static IList<string> PathsToUserDefinedProcessTemplates()
        {
            return TranslatePaths(FilePath.Default.FolderProcessTemplatesUserDefined);
        }

        /// <summary>
        /// Retrieve a list of User Defined Acad Layer Mappings paths.
        /// </summary>
        /// <returns>A list of File paths (Might be empty, but never <code>null</code></returns>
        internal static IList<string> PathsToUserDefinedAcadLayerMappings()
        {
            return TranslatePaths(FilePath.Default.PresentAsFolderUserDefined);
        }

        /// <summary>
        /// Retrieve a list of User Defined AFP Rule Set paths.
        /// </summary>
        /// <returns>A list of File paths (Might be empty, but never <code>null</code></returns>
        internal static IList<string> PathsToUserDefinedAfpRuleSets()
        {
            return TranslatePaths(FilePath.Default.FolderAFPRuleSetsUserDefinded);
        }

        /// <summary>
        /// Retrieve a list of User Defined Textures paths.
        /// </summary>
        /// <returns>A list of File paths (Might be empty, but never <code>null</code></returns>
        internal static IList<string> PathsToUserDefinedTextures()
        {
            return TranslatePaths(FilePath.Default.FolderTexturesUserDefined);
        }

        /// <summary>
        /// Retrieve the User Defined Intersection program path.
        /// </summary>
        /// <returns>The translated path of the Intersection program.</returns>
        internal static string IntersectionUserDefined()
        {
            return TranslatePath(ExternalPrograms.Default.IntersectionExe);
        }

        /// <summary>
        /// Retrieves the list of "Server Conn Search Paths".
        /// </summary>
        internal static string ServerConnSearchPaths()
        {
            return TranslatePath(FilePath.Default.QuadriDCMConnectionFoldersUserDefined);
        }

        /// <summary>
        /// Check if a directory exists an prompt the user to create the directory if it doesn't.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="parentForm"></param>
        /// <returns></returns>
        public static bool EnsureDirectoryExists(string path, IWin32Window parentForm)
        {
            if (String.IsNullOrEmpty(path))
                return false;

            path = TranslatePath(path);

            // Return true if the directory already exists.
            if (Directory.Exists(path))
                return true;

            DialogResult result =
                VnMessageBox.Show(parentForm,
                                  "Folder " + path + " does not exist.\nDo you want to create it?",
                                  "Folder does not exist",
                                  MessageBoxButtons.YesNo,
                                  MessageBoxIcon.Warning);

            // Return false if the user doesn't want to create the directory.
            if (result != DialogResult.Yes)
                return false;

            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                s_Log.Error("Error creating folder", e);
                VnMessageBox.Show(parentForm,
                                  "Error creating folder " + path,
                                  "Error creating folder",
                                  MessageBoxButtons.OK,
                                  MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces a string containing embedded environment variables <b>and/or Novapoint Special Folders</b> with their current values.
        /// </summary>
        /// <param name="path">A string containing the name of zero or more special folders. Any references to Special Folders is identified
        /// by a string beginning and ending with the '$' character. </param>
        /// <returns>A string with each embedded environment variable or Novapoint Special Folder name replaced by the current value of the variable.
        /// If a special folder name is not recognized, it will be left in the string as is.</returns>
        public static string TranslatePath(string path)
        {
            if (path == null)
                return null;

            StringBuilder builder = new StringBuilder();
            int start = 0;

            // Each pass copies the literal text before the next '$' and then jumps past the
            // closing '$', so "$TempPath$\x" becomes the temp folder followed by "\x". Tokens
            // never nest, and a replaced value is never scanned again for further tokens.
            for (int startToken = path.IndexOf('$', start); startToken != -1; startToken = path.IndexOf('$', start))
            {
                builder.Append(path.Substring(start, startToken - start));

                int endToken = path.IndexOf('$', startToken + 1);
                // A lone '$' with no partner ends the scan. start moves to that '$', so the tail
                // append below adds the text from it onward once, unchanged.
                if (endToken == -1)
                {
                    s_Log.Warn("Incomplete environmental variable: " + path);
                    start = startToken;
                    break;
                }

                // An empty token, as in "$$", yields an empty name. TranslateEnvironmentVariable
                // rejects it, so the two '$' characters are kept as they are.
                string envVar = path.Substring(startToken + 1, endToken - (startToken + 1));
                try
                {
                    builder.Append(TranslateEnvironmentVariable(envVar));
                }
                catch (ArgumentException x)
                {
                    s_Log.Error("Unknown environmental variable: " + envVar, x);
                    // An unknown token is written back with both '$' delimiters, so the output
                    // still shows what could not be resolved.
                    builder.Append(path.Substring(startToken, endToken + 1 - startToken));
                }

                start = endToken + 1;
            }
            // When start is still 0, no complete token was consumed, so the original string is
            // returned without copying.
            if (start == 0)
            {
                // There were no tokens.
                return path;
            }

            builder.Append(path.Substring(start));
            return builder.ToString();
        }

        /// <summary>
        /// Replaces a string containing embedded environment variables <b>and/or Novapoint Special Folders</b> with their current values.
        /// </summary>
        /// <param name="path">A string containing the name of zero or more special folders or environment variables.</param>
        /// <returns>
        /// A collection of strings which contains embedded environment variable or Novapoint Special Folder names
        /// replaced by the current value of the variables.
        /// </returns>
        public static string[] TranslatePaths(string path)
        {
            // Splitting happens after translation, so a variable whose value contains the path
            // separator also splits into several entries. Empty entries are dropped, so a blank
            // setting gives an empty array. A null setting makes TranslatePath return null, and
            // Split then throws.
            return TranslatePath(path).Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Gets a list of "Server Conn Searh Paths".
        /// </summary>
        public static List<string> ServerConnSearchPathList()
        {
            // This splits on ';' directly, while TranslatePaths uses Path.PathSeparator. The text
            // was already translated in ServerConnSearchPaths, so each entry gets translated a
            // second time here.
            string[] serverConnSearchPaths = ServerConnSearchPaths().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> pathList = serverConnSearchPaths.Select(TranslatePath).ToList();

            char[] invalidPathChars = Path.GetInvalidPathChars();

            // Get a list of invalid serverconn search paths.
            // If any are missing, try to create them.
            IEnumerable<string> invalidPaths = pathList.Where(path => !Directory.Exists(path));

            foreach (string invalidPath in invalidPaths)
            {
                int idx = invalidPath.IndexOfAny(invalidPathChars);
                if (0 <= idx)
                {
                    s_Log.ErrorFormat("Server Search Path Directory \"{0}\" contains invalid characters at {1}", invalidPath, idx);
                    continue;
                }
                // A root such as "Z:\" that does not exist cannot be created, so it is only
                // logged.
                if (Path.GetPathRoot(invalidPath) == invalidPath)
                {
                    s_Log.Error("Server Search Path Directory \"" + invalidPath + "\" is a root path, but does not exist (cannot create root path)");
                    continue;
                }

                // Serverconn search path doesn't exist.
                // Try to create it.
                try
                {
                    // A failure here is only logged. The path stays in the returned list even
                    // though it does not exist.
                    Directory.CreateDirectory(invalidPath);
                }
                catch (Exception x)
                {
                    s_Log.Error("Could not create Server Search Path Directory: " + invalidPath, x);
                }
            }

            return pathList;
        }

        /// <summary>
        /// Get the first "Server Conn Search Path".
        /// </summary>
        public static string GetFirstServerConnSearchPath()
        {
            // First() throws InvalidOperationException when the setting holds no non-empty
            // entries.
            return ServerConnSearchPathList().First();
        }

        /// <summary>
        /// List of Special Folders.
        /// </summary>
        /// <returns>
        /// The Special Folders. Only folder that exist in this OS is included.
        /// </returns>
        public static IDictionary<string, string> GetSpecialFolders()
        {
            // The values come straight from GetSpecialFolder and may be empty or null. No entry is
            // left out.
            return new Dictionary<string, string>
                    {
                        { AppPathName, GetSpecialFolder(AppPathName) },
                        { UserDataPathName, GetSpecialFolder(UserDataPathName) },
                        { TempPathName, GetSpecialFolder(TempPathName) },
                        { MyDocumentsName, GetSpecialFolder(MyDocumentsName) },
                        { LocalApplicationDataName, GetSpecialFolder(LocalApplicationDataName) }
                    };
        }

        /// <summary>
        /// Retrieve a Special Folder's full path.
        /// Use the constants declared in this class for retrieving a valid path
        /// to a special folder / name.
        /// </summary>
        /// <param name="name">
        /// The name of the Special Folder.
        /// </param>
        /// <returns>
        /// The path for the specified special folders.
        /// <br/> If <paramref name="name"/> is an unknown special folder's name <code>null</code> is returned.
        /// </returns>
        public static string GetSpecialFolder(string name)
        {
            // Names are compared case-sensitively. "temppath" is not recognised, and TranslatePath
            // then leaves the token "$temppath$" unchanged.
            switch (name)
            {
                case AppPathName:
                    return EnvironmentBase.AppPath;

                case UserDataPathName:
                    return EnvironmentBase.UserDataPath;

                case TempPathName:
                    return EnvironmentBase.TempPath;

                case MyDocumentsName:
                    return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

                case LocalApplicationDataName:
                    return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                default:
                    // Unknown special folder.
                    return null;
            }
        }

        /// <summary>
        /// Gets the Default binder file path.
        /// </summary>
        /// <value>
        /// The Default binder path.
        /// </value>
        internal static string DownloadFromServerDefaultBinderPath
        {
            get { return TranslatePath(FilePath.Default.DownloadFromServerDefaultBinderPath); }
        }

        /// <summary>
        /// Custom Binder Path property, Gets/Sets the Custom binder files path.
        /// </summary>
        /// <value>
        /// The Custom binder path.
        /// </value>
        internal static string DownloadFromServerCustomBinderPath
        {
            get { return TranslatePath(FilePath.Default.DownloadFromServerCustomBinderPath); }
            set { FilePath.Default.DownloadFromServerCustomBinderPath = value; }
        }

        /// <summary>
        /// Gets the Default download file path.
        /// </summary>
        /// <value>
        /// The Default download path.
        /// </value>
        internal static string DownloadFromServerDefaultDownloadPath
        {
            get {  return TranslatePath(FilePath.Default.DownloadFromServerDefaultDownloadPath); }
        }

        /// <summary>
        /// Custom Download Path property, Gets/Sets the Custom files path.
        /// </summary>
        /// <value>
        /// The Custom download path.
        /// </value>
        internal static string DownloadFromServerCustomDownloadPath
        {
            get
            {
                // The result is cached until the setter or ResetCustomDownloadPath clears it, so
                // registry changes made later are not seen by this getter.
                if (s_DownloadFolder == null)
                {
                    // The machine-wide value comes first and overrides the user's setting.
                    // Registry.GetValue returns null when the key or the value is missing.
                    object workingFolderObject = Registry.GetValue(QUADRI_REGKEY_LOCAL_MACHINE, DOWNLOAD_FOLDER_REGVALUE, null);
                    if (workingFolderObject != null)
                    {
                        string workingFolder = Environment.ExpandEnvironmentVariables(workingFolderObject.ToString());

                        var invalidPathChars = Path.GetInvalidPathChars();
                        var idx = workingFolder.IndexOfAny(invalidPathChars);
                        var isRootedPath = Path.IsPathRooted(workingFolder);

                        // Creation is attempted only for rooted paths without invalid characters.
                        // A relative path or a bad path falls through to the existence check,
                        // which shows a warning.
                        if (!Directory.Exists(workingFolder) && idx == -1 && isRootedPath)
                        {
                            try
                            {
                                Directory.CreateDirectory(workingFolder);
                            }
                            catch (Exception x)
                            {
                                 s_Log.Error("Could not create Server Search Path Directory: " + workingFolder, x);
                                 // The existence check below then warns, and the user's setting is used.
                            }
                        }
                        if (Directory.Exists(workingFolder))
                        {
                            IsDownloadPathFromRegistry = true;
                            s_DownloadFolder = workingFolder;
                        }
                        else
                        {
                            // After the warning, s_DownloadFolder is still null, so the user's
                            // settings value below is used as the fallback.
                            string message = string.Format(NovapointConfigurationResources.DownloadFolderErrorMsg, workingFolder, Environment.NewLine, Environment.NewLine);

                            MessageBox.Show(message, ApplicationBase.Instance.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }

                    if (s_DownloadFolder == null)
                    {
                        IsDownloadPathFromRegistry = false;
                        s_DownloadFolder = TranslatePath(FilePath.Default.DownloadFromServerCustomDownloadPath);
                        // The chosen user folder is copied to the current-user key so that other
                        // readers of that key see the same folder.
                        Registry.SetValue(QUADRI_REGKEY_CURRENT_USER, DOWNLOAD_FOLDER_REGVALUE, s_DownloadFolder);
                    }
                }

                return s_DownloadFolder;
            }
            // The setter clears s_DownloadFolder, so the next get gives the new folder unless the
            // machine-wide value is in force.
            set
            {
                FilePath.Default.DownloadFromServerCustomDownloadPath = value;
                s_DownloadFolder = null;

                // When the machine-wide registry value is in force, the user key is left alone.
                if (!IsDownloadPathFromRegistry)
                    Registry.SetValue(QUADRI_REGKEY_CURRENT_USER, DOWNLOAD_FOLDER_REGVALUE, value);
            }
        }
        
        /// <summary>
        /// This stays false until the getter has run once, so a setter call made before that writes
        /// the user key.
        /// </summary>
        internal static bool IsDownloadPathFromRegistry { get; private set; }

        /// <summary>
        /// Translates environment variable, or a Novapoint Special Folder.
        /// </summary>
        /// <param name="var">The name of the variable/special folder</param>
        /// <returns>The value of the environment variable or the Novapoint special folder</returns>
        /// <exception cref="ArgumentException">Thrown if the variable is unknown</exception>
        private static string TranslateEnvironmentVariable(string var)
        {

            if (!String.IsNullOrWhiteSpace(var))
            {
                // An environment variable takes precedence over a special folder that has the same
                // name.
                string varValue = Environment.GetEnvironmentVariable(var) ??
                                    GetSpecialFolder(var);

                if (varValue != null)
                    return varValue;
            }

            throw new ArgumentException("Unknown variable: " + var);
        }

        /// <summary>
        /// Sets the Custom Download Path and saves the settings.
        /// </summary>
        /// <param name="value">The Custom Download Path.</param>
        public static void ResetCustomDownloadPath(string value)
        {
            FilePath.Default.DownloadFromServerCustomDownloadPath = value;
            s_DownloadFolder = null;
            FilePath.Default.Save();
        }

        private static readonly ILog s_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
