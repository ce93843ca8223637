using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Cyvovo.Core.Application;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.Licensing;
using log4net;
using Microsoft.Win32;

namespace Cyvovo.Novapoint
{
    /// <summary>
    /// The application: reads the command line and the registry, and once the licence is granted
    /// opens the main window with its views and options pages.
    /// </summary>
    public abstract class Novapoint : ApplicationBase
    {
        private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Where the config switcher keeps the user's choices (HKEY_CURRENT_USER).</summary>
        internal const string RegistryKeyName = @"Software\Brimeto\Novapoint";

        /// <summary>The separate program that sets language and configuration, in the program's folder.</summary>
        internal const string ConfigSwitcherFileName = "ConfigSwitcher.exe";

        protected Novapoint(NovapointLicense license, NovapointEnvironment environment, string title)
            : base(title)
        {
            License = license;
            Environment = environment;
        }

        public static new Novapoint Instance => ApplicationBase.Instance as Novapoint;

        public NovapointLicense License { get; }

        public NovapointEnvironment Environment { get; }

        /// <summary>The binder the user works in, or null.</summary>
        public static Core.Binder CurrentBinder => DataManager.CurrentModelSet as Core.Binder;

        /// <summary>Shows developer columns, tool tips and actions.</summary>
        public static bool ShowDeveloperInfo => Properties.Settings.Default.ShowDeveloperInfo;

        public static bool ShowToolTipModelExplorer => Properties.Settings.Default.ShowToolTipModelExplorer;

        /// <summary>The task types the application knows.</summary>
        public static TaskPerformerRegistry TaskPerformerRegistry => TaskPerformerRegistry.Default;

        public static NovapointCommandLineInterpreter ReadArgs(string[] args)
        {
            return new NovapointCommandLineInterpreter(args);
        }

        /// <summary>The AutoCAD version the program is set up for, or null.</summary>
        public static string GetNpAcadVersion()
        {
            return ReadRegistryValue("AcadVersion");
        }

        /// <summary>
        /// Licence mode, language and configuration as the config switcher stored them; a value
        /// that is not there gives undefined or null.
        /// </summary>
        public static void GetEnvironmentFromRegistry(out NovapointLicenseModeEnum licenseMode, out string language, out string config)
        {
            if (!Enum.TryParse(ReadRegistryValue("LicenseMode"), true, out licenseMode))
            {
                licenseMode = NovapointLicenseModeEnum.undefined;
            }
            language = ReadRegistryValue("Language");
            config = ReadRegistryValue("CurrentConfig");
        }

        /// <summary>
        /// Runs the config switcher and returns its exit code; 1 (cancel) when it cannot be started.
        /// </summary>
        public static int StartConfigSwitcher(bool viewer)
        {
            try
            {
                using (Process process = Process.Start(EnvironmentBase.BuildFilename(ConfigSwitcherFileName), viewer ? "/Viewer" : ""))
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception e) when (e is Win32Exception || e is FileNotFoundException)
            {
                m_Log.Error("The config switcher could not be started: " + e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Starts the program when the licence is granted; otherwise says why and returns false.
        /// </summary>
        public bool Start(string[] args)
        {
            if (!License.IsLicensed)
            {
                m_Log.Error(License.Message);
                MessageBox.Show(License.Message, Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return StartLicensed(args);
        }

        /// <summary>
        /// What runs once the licence is granted: the main window with its views and options pages.
        /// </summary>
        internal bool StartLicensed(string[] args)
        {
            CreateMainForm();
            OptionsPanelTypes.Add(typeof(FilePathPanel));
            OptionsPanelTypes.Add(typeof(ExternalProgramsPanel));
            OptionsPanelTypes.Add(typeof(CrashReportOptionsPanel));
            AddViews();

            string binderFileName = ReadArgs(args).BinderFileName;
            if (binderFileName != null)
            {
                OpenBinder(binderFileName);
            }
            return true;
        }

        /// <summary>
        /// Reads the binder and its models and makes it the current model set; says so when the
        /// binder cannot be read.
        /// </summary>
        public void OpenBinder(string fileName)
        {
            try
            {
                DataManager.CurrentModelSet = Core.Binder.Load(fileName);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Xml.XmlException)
            {
                m_Log.Error("The binder " + fileName + " could not be read", e);
                MessageBox.Show(MainForm, e.Message, Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>Adds the program's views to the main window.</summary>
        protected virtual void AddViews()
        {
        }

        private static string ReadRegistryValue(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyName))
            {
                return key?.GetValue(name) as string;
            }
        }
    }
}
