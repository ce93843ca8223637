using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using log4net;
using log4net.Config;

using Cyvovo.Core.Application.SettingsApi;
using Cyvovo.Novapoint.AccessManagement;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.Licensing;
using Cyvovo.Novapoint.ExceptionHandler;

namespace Cyvovo.Novapoint
{
    internal static class ApplicationStarter
    {
        private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        static Mutex m_SingleInstance;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // Read command-line arguments
            var arguments = Novapoint.ReadArgs(args);

            // The single-instance check is skipped entirely when NoServer is set, so several
            // NoServer copies can run side by side.
            if (!arguments.NoServer && AlreadyStarted())
            {
                MessageBox.Show(Properties.Resources.Novapoint_Already_running_Text, Properties.Resources.Novapoint_Already_running_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            SetLogger();
            QuadriUnhandledExceptionHandler.RegisterEventHandler();
            NativeExceptionHandler.SetupExceptionHandler(arguments.SmokeTest);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(true);

            NovapointEnvironment environment;
            // This loop repeats until the registry and command line give a full environment. The
            // only other way out is the config switcher returning 1, which ends the program with
            // nothing else started.
            while (true)
            {
                environment = GetEnvironment(arguments, Novapoint.GetNpAcadVersion());

                if (environment != null)
                {
                    break;
                }

                m_Log.Debug(Properties.Resources.StartingConfigSwitcher);
                MessageBox.Show(Properties.Resources.SetConfigAndRestart, Properties.Resources.NovapointTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                if (Novapoint.StartConfigSwitcher(false) == 1)
                {
                    m_Log.Info("Canceled from config switcher");
                    return;
                }
            }

            using (var license = new NovapointLicense(NovapointProfessional.ApplicationID, environment.NovapointLicenseMode, args))
            {
                NovapointAccessManagerSetup.InitAccessManager(license, environment);

                m_Log.Info("Quadri for Windows is starting...");

                // The handler replaces the settings client on every access change, so it always
                // uses the URL and retry count from the current EnvironmentInfo.
                AccessManager.Instance.AccessChanged += (sender, e) =>
                    {
                        m_Log.Info("Update Settings Api");
                        environment.SettingsApi = new CachedSettingsApiClient(new FileCacheSettingsApiClient(new SettingsApiClient(environment.EnvironmentInfo.SettingsServiceUrl, environment.EnvironmentInfo.SettingsServiceMaxRetries)));
                    };
                
                ActivateSandGrid();
                ActivateSandRibbon();
                ActivateSandDock();

                // The skin assembly is registered before NovapointProfessional is built. The style
                // "Quadri 2020" is selected only after form skins are enabled.
                DevExpress.Skins.SkinManager.Default.RegisterAssembly(typeof(DevExpress.UserSkins.TrimbleSkins).Assembly);
                var novapoint = new NovapointProfessional(license, environment);

                DevExpress.UserSkins.BonusSkins.Register();
                DevExpress.Skins.SkinManager.EnableFormSkins();

                DevExpress.LookAndFeel.UserLookAndFeel.Default.SetSkinStyle("Quadri 2020");
                DevExpress.Utils.DPI.DpiAwarenessHelper.Default.SetDpiAware(DevExpress.Utils.DPI.DpiAwarenessKind.PerMonitorV2);
                // The message loop runs only when Start succeeds. Either way the license is
                // disposed when the using block ends.
                if (novapoint.Start(args))
                {
                    Application.Run(novapoint.MainForm);
                }
            }
            m_Log.Info("Application shutdown OK");
        }

        private static NovapointEnvironment GetEnvironment(NovapointCommandLineInterpreter arguments, string acadVersion)
        {
            if (arguments == null) throw new ArgumentNullException("arguments");

            NovapointLicenseModeEnum nplm;
            string language;
            string config;
            Novapoint.GetEnvironmentFromRegistry(out nplm, out language, out config);

            // Command-line values override registry values one at a time, and only when they are
            // non-empty.
            if (!string.IsNullOrEmpty(arguments.License) )
            {
                nplm = arguments.GetLicenseMode();
            }
            if (!string.IsNullOrEmpty(arguments.Language) )
            {
                language = arguments.Language;
            }
            if (!string.IsNullOrEmpty(arguments.CurrentConfig))
            {
                config = arguments.CurrentConfig;
            }

            // Any one missing value (license mode undefined, or an empty language or config)
            // returns null. The caller then asks for a configuration instead of starting.
            if (nplm == NovapointLicenseModeEnum.undefined || string.IsNullOrEmpty(language) || string.IsNullOrEmpty(config))
                return null;

            // NoServer also implies NoAutoCad, so NoServer always starts stand-alone.
            if (arguments.NoServer)
            {
                arguments.NoAutoCad = true;
            }

            var environment = new NovapointEnvironment(nplm, acadVersion, language, config);
            bool noAutocadLauncher = !File.Exists(NovapointConfiguration.AutoCadLauncher);

            // It also falls back to stand-alone when the AutoCAD launcher file is missing, even if
            // no flag asked for it.
            if (arguments.NoAutoCad || noAutocadLauncher)
            {
                m_Log.Info("Starting in stand-alone mode (no AutoCAD).");
                environment.StandAlone = true;
            }

            environment.EnvironmentInfo = new Cyvovo.Core.Application.EnvironmentInfo(arguments.EnvironmentType);

            return environment;
        }

        private static bool AlreadyStarted()
        {
            bool createdNew;
            // The mutex is held in a static field so it stays alive for the whole process; if it
            // were only a local, it could be collected and a second copy could start. The first
            // owner gets createdNew true, so later launches see false and return true here.
            m_SingleInstance = new Mutex(true, "NovapointBase", out createdNew);
            return !createdNew;
        }

        private static void SetLogger()
        {
            log4net.GlobalContext.Properties["ProductVersion"] = Application.ProductVersion;

            string loggerConfigFilename = ConfigurationManager.AppSettings["Logger"];
            if (loggerConfigFilename != null)
            {
                string configFileFullPath = Cyvovo.Core.Application.EnvironmentBase.BuildFilename(loggerConfigFilename);
                // This configures the first repository returned. The file name is taken from the
                // "Logger" app setting, and when that setting is absent the default log4net setup
                // is kept.
                log4net.Repository.ILoggerRepository repository = LogManager.GetAllRepositories()[0];
                XmlConfigurator.Configure(repository, new FileInfo(configFileFullPath));
                var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.InfoFormat("Setup logger with " + configFileFullPath);
            }

            try
            {
                // This keeps up to two older copies, mworld.log.1 and mworld.log.2. The oldest is
                // deleted, .1 is moved to .2, and the current file is moved to .1.
                string fileName = Path.Combine(Path.GetTempPath(), "mworld.log");
                if (File.Exists(fileName))
                {
                    string nextFile = fileName + ".1";
                    if (File.Exists(nextFile))
                    {
                        string nextFile2 = fileName + ".2";
                        if (File.Exists(nextFile2)) File.Delete(nextFile2);
                        File.Move(nextFile, nextFile2);
                    }
                    File.Move(fileName, nextFile);
                }
            }
            catch (Exception e)
            {
                var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                log.ErrorFormat("There was a problem moving the mWorld.log. Error report might be wrong [{0}]", e.Message);
            }
        }

        private static void ActivateSandGrid()
        {
            Divelements.SandGrid.SandGridBase.ActivateProduct("<SANDGRID_LICENSE_KEY>");
        }

        private static void ActivateSandRibbon()
        {
            Divelements.SandRibbon.Ribbon.ActivateProduct("<SANDRIBBON_LICENSE_KEY>");
        }

        private static void ActivateSandDock()
        {
            TD.SandDock.SandDockManager.ActivateProduct("<SANDDOCK_LICENSE_KEY>");
        }
    }
}
