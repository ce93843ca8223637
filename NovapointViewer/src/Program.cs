/*
 * Starts a Windows Forms viewer: it parses the command line, configures logging and exception
 * handlers, then resolves an environment (language and configuration) from the registry with
 * command-line overrides. When either value is missing, the user is asked to pick a configuration
 * in a switcher, and the lookup repeats until it succeeds or the switcher returns 1. With an
 * environment in hand, a license is created for the life of the run and handed to
 * access-management setup. The third-party UI controls are then activated, skins registered, the
 * viewer built and its main form run.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.UserSkins;

using log4net;
using log4net.Config;
using log4net.Repository;

using Cyvovo.Core.AccessManagement;
using Cyvovo.Core.Application;
using Cyvovo.Novapoint.AccessManagement;
using Cyvovo.Novapoint.ExceptionHandler;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.Licensing;

using Divelements.SandGrid;
using Divelements.SandRibbon;

using TD.SandDock;

namespace Cyvovo.Novapoint
{
    static class ApplicationStarter
    {
        private static Mutex m_SingleInstance;
        /// <summary>
        /// Named after the declaring type, so log entries carry this class's name.
        /// </summary>
        private static readonly ILog m_Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            var arguments = Novapoint.ReadArgs(args);

            // Configured right after argument parsing so that later startup steps log through the
            // configured appenders.
            SetLogger();

            // Exception handling
            QuadriUnhandledExceptionHandler.RegisterEventHandler();
            Core.NativeExceptionHandler.SetupExceptionHandler(arguments.SmokeTest);

            Application.EnableVisualStyles();
            // Must run before any window is created; true selects GDI+ text rendering for controls
            // that use the default.
            Application.SetCompatibleTextRenderingDefault(true);

            NovapointEnvironment environment;
            do
            {
                // Each pass rereads the registry, so a configuration chosen in the switcher is
                // picked up on the next iteration.
                environment = GetEnvironment(arguments, Novapoint.GetNpAcadVersion());

                if (environment == null)
                {
                    m_Log.Debug(Cyvovo.Novapoint.Properties.Resources.StartingConfigSwitcher);
                    MessageBox.Show(Cyvovo.Novapoint.Properties.Resources.SetConfigAndRestart, Cyvovo.Novapoint.Properties.Resources.NovapointViewerTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    // A result of 1 ends startup; any other result loops back to GetEnvironment.
                    if (Novapoint.StartConfigSwitcher(true) == 1)
                    {
                        m_Log.Info("Canceled from config switcher");
                        return;
                    }
                }
            } while (environment == null);

            // The license is disposed only when this block ends, which is after the message loop
            // returns or after a failed Start.
            using (var licensing = new NovapointLicense(NovapointViewer.ApplicationID, environment.NovapointLicenseMode, args))
            {
                // Init access manager
                NovapointAccessManagerSetup.InitAccessManager(licensing, environment);

                m_Log.Info("Quadri Viewer for Windows Starting...");

                // Here is how you can listen to application wide access changes
                AccessManager.Instance.AccessChanged +=
                    (sender, e) =>
                    {
                        m_Log.Info("Update Settings Api");
                        environment.SettingsApi = new Cyvovo.Core.Application.SettingsApi.CachedSettingsApiClient(
                            new Cyvovo.Core.Application.SettingsApi.FileCacheSettingsApiClient(
                                new Cyvovo.Core.Application.SettingsApi.SettingsApiClient(
                                    environment.EnvironmentInfo.SettingsServiceUrl,
                                    environment.EnvironmentInfo.SettingsServiceMaxRetries)));
                    };

                ActivateSandGrid();
                ActivateSandRibbon();
                ActivateSandDock();

                // Registered before the viewer is constructed and before the default skin is
                // applied.
                SkinManager.Default.RegisterAssembly(typeof(TrimbleSkins).Assembly);

                //Initialize core Novapoint begin after access management
                var viewerApp = new NovapointViewer(licensing, environment);

                //Initialize skins
                BonusSkins.Register();
                SkinManager.EnableFormSkins();
                UserLookAndFeel.Default.SetSkinStyle("Quadri 2020");

                //Start Novapoint viewer
                if (viewerApp.Start(args))
                {
                    // Blocks until the main form closes; when Start returns false no message loop
                    // runs.
                    Application.Run(viewerApp.MainForm);
                }
            }

            m_Log.Info("Application Shutdown OK");
        }


        /// <summary>
        /// Returns null when language or configuration is still empty after overrides, which Main
        /// treats as a cue to open the switcher. It also sets NoAutoCad on the caller's arguments
        /// object.
        /// </summary>
        private static NovapointEnvironment GetEnvironment(NovapointCommandLineInterpreter arguments, string acadVersion)
        {
            if (arguments == null)
                throw new ArgumentNullException(nameof(arguments));

            Novapoint.GetEnvironmentFromRegistry(
                out NovapointLicenseModeEnum licenseMode,
                out string language,
                out string config);

            // The license mode read from the registry is replaced, so the environment is always
            // standalone.
            licenseMode = NovapointLicenseModeEnum.StandAlone;
            arguments.NoAutoCad = true;

            if (!string.IsNullOrEmpty(arguments.Language))
            {
                language = arguments.Language;
            }

            if (!string.IsNullOrEmpty(arguments.CurrentConfig))
            {
                config = arguments.CurrentConfig;
            }

            // Example: registry language "en" with no stored configuration and no configuration
            // argument yields null.
            if (string.IsNullOrEmpty(language) || string.IsNullOrEmpty(config))
                return null;

            var environment = new NovapointEnvironment(licenseMode, acadVersion, language, config);
            environment.StandAlone = true;
            environment.EnvironmentInfo = new Cyvovo.Core.Application.EnvironmentInfo(arguments.EnvironmentType);
            m_Log.Info("Starting in Quadri Viewer mode...");

            return environment;
        }

        private static void SetLogger()
        {
            // Set before the configuration file is loaded so layouts can reference the product
            // version.
            GlobalContext.Properties["ProductVersion"] = Application.ProductVersion;
            var logSetting = ConfigurationManager.AppSettings["Logger"];

            // Without a Logger app setting, no configuration is loaded here.
            if (logSetting != null)
            {
                var log4NetFile = EnvironmentBase.BuildFilename(logSetting);
                // Configures the first repository returned by log4net.
                ILoggerRepository repository = LogManager.GetAllRepositories()[0];
                XmlConfigurator.Configure(repository, new FileInfo(log4NetFile));

                var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.InfoFormat("Setup logger with " + log4NetFile);
            }
        }

        /// <summary>
        /// Each of the three activation methods passes a fixed key string to its library's static
        /// ActivateProduct before any control is created.
        /// </summary>
        private static void ActivateSandGrid()
        {
            SandGridBase.ActivateProduct("SANDGRID-ACTIVATION-KEY-PLACEHOLDER");
        }

        private static void ActivateSandRibbon()
        {
            Ribbon.ActivateProduct("SANDRIBBON-ACTIVATION-KEY-PLACEHOLDER");
        }

        private static void ActivateSandDock()
        {
            SandDockManager.ActivateProduct("SANDDOCK-ACTIVATION-KEY-PLACEHOLDER");
        }
    }
}
