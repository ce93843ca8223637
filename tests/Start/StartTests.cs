extern alias professional;
extern alias viewer;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Cyvovo.Core.Application;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.Licensing;
using Cyvovo.Novapoint.ExceptionHandler;
using Cyvovo.Novapoint.Tests.Support;
using log4net.Appender;
using log4net.Config;
using Microsoft.Win32;
using Xunit;
using Professional = professional::Cyvovo.Novapoint.ApplicationStarter;
using Viewer = viewer::Cyvovo.Novapoint.ApplicationStarter;

namespace Cyvovo.Novapoint.Tests.Start
{
    /// <summary>
    /// The start of both programs, through ApplicationStarter's own code.
    /// </summary>
    [Collection("UI")]
    public class StartTests : IDisposable
    {
        public StartTests()
        {
            // Each test starts with no stored values; passing false means a missing key is not an
            // error.
            Registry.CurrentUser.DeleteSubKeyTree(Novapoint.RegistryKeyName, false);
        }

        public void Dispose()
        {
            // The key is removed again so values written by one test never reach the next.
            Registry.CurrentUser.DeleteSubKeyTree(Novapoint.RegistryKeyName, false);
        }

        private static void SetRegistry(string licenseMode, string language, string config)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Novapoint.RegistryKeyName))
            {
                key.SetValue("LicenseMode", licenseMode);
                key.SetValue("Language", language);
                key.SetValue("CurrentConfig", config);
            }
        }

        private static NovapointEnvironment GetEnvironment(Type starter, NovapointCommandLineInterpreter arguments)
        {
            // GetEnvironment is private and static, so it is reached by reflection. An exception
            // it throws comes out wrapped in a TargetInvocationException.
            MethodInfo method = starter.GetMethod("GetEnvironment", BindingFlags.NonPublic | BindingFlags.Static);
            return (NovapointEnvironment)method.Invoke(null, new object[] { arguments, "2024" });
        }

        private static void RunMain(Type starter, params string[] args)
        {
            starter.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        /// <summary>
        /// Each row overrides at most one registry value. The last row shows that both the
        /// "-Name=value" form is read and an empty "/Language:" leaves the registry value in force.
        /// </summary>
        [Theory]
        [InlineData(new string[0], "StandAlone", "no", "Norway")]
        [InlineData(new[] { "/Language:en" }, "StandAlone", "en", "Norway")]
        [InlineData(new[] { "-CurrentConfig=Sweden", "/Language:" }, "StandAlone", "no", "Sweden")]
        public void CommandLineValuesWinOverTheRegistryOneAtATime(string[] args, string licenseMode, string language, string config)
        {
            SetRegistry("StandAlone", "no", "Norway");

            NovapointEnvironment environment = GetEnvironment(typeof(Professional), Novapoint.ReadArgs(args));

            Assert.Equal(licenseMode, environment.NovapointLicenseMode.ToString());
            Assert.Equal(language, environment.Language);
            Assert.Equal(config, environment.CurrentConfig);
        }

        /// <summary>
        /// Each row blanks exactly one registry value, and an empty string counts as missing.
        /// </summary>
        [Theory]
        [InlineData("", "no", "Norway")]
        [InlineData("StandAlone", "", "Norway")]
        [InlineData("StandAlone", "no", "")]
        public void AnyMissingValueGivesNoEnvironment(string licenseMode, string language, string config)
        {
            SetRegistry(licenseMode, language, config);

            Assert.Null(GetEnvironment(typeof(Professional), Novapoint.ReadArgs(new string[0])));
        }

        [Fact]
        public void NoServerImpliesNoAutoCad()
        {
            NovapointCommandLineInterpreter arguments = Novapoint.ReadArgs(new[] { "/NoServer", "/License:StandAlone", "/Language:en", "/CurrentConfig:Norway" });

            NovapointEnvironment environment = GetEnvironment(typeof(Professional), arguments);

            Assert.True(arguments.NoAutoCad);
            Assert.True(environment.StandAlone);
        }

        [Fact]
        public void OnlyAMissingAutoCadLauncherMakesItStandAlone()
        {
            string[] args = { "/License:StandAlone", "/Language:en", "/CurrentConfig:Norway" };
            Assert.True(GetEnvironment(typeof(Professional), Novapoint.ReadArgs(args)).StandAlone);

            // An empty file at the launcher path is enough to count as present. The finally block
            // removes it so later tests see it missing.
            File.WriteAllText(NovapointConfiguration.AutoCadLauncher, "");
            try
            {
                Assert.False(GetEnvironment(typeof(Professional), Novapoint.ReadArgs(args)).StandAlone);
            }
            finally
            {
                File.Delete(NovapointConfiguration.AutoCadLauncher);
            }
        }

        [Fact]
        public void TheViewerIsAlwaysStandAlone()
        {
            // The license mode is empty here, "undefined" on the command line, and the launcher
            // exists, yet the viewer still ends stand-alone without AutoCAD.
            SetRegistry("", "no", "Norway");
            File.WriteAllText(NovapointConfiguration.AutoCadLauncher, "");
            try
            {
                NovapointCommandLineInterpreter arguments = Novapoint.ReadArgs(new[] { "/License:undefined" });
                NovapointEnvironment environment = GetEnvironment(typeof(Viewer), arguments);

                Assert.Equal(NovapointLicenseModeEnum.StandAlone, environment.NovapointLicenseMode);
                Assert.True(environment.StandAlone);
                Assert.True(arguments.NoAutoCad);
            }
            finally
            {
                File.Delete(NovapointConfiguration.AutoCadLauncher);
            }
        }

        [Theory]
        [InlineData(typeof(Professional), "No licence is available for NovapointProfessional")]
        [InlineData(typeof(Viewer), "No licence is available for NovapointViewer")]
        public void TheRefusedLicenceEndsTheStart(Type starter, string message)
        {
            var log = new MemoryAppender();
            // The appender is attached to the root logger, so the messages logged during Main are
            // kept in memory for the last assertion.
            BasicConfigurator.Configure(log);
            using (var dialogs = new ModalDialogs())
            {
                RunMain(starter, "/NoServer", "/License:StandAlone", "/Language:en", "/CurrentConfig:Norway");

                Assert.Contains(dialogs.Seen, text => text.Contains(message));
            }
            // Checked after the dialogs are disposed, so it sees everything Main logged.
            Assert.EndsWith("shutdown ok", log.GetEvents().Last().RenderedMessage.ToLowerInvariant());
        }

        [Theory]
        [InlineData("Novapoint", "Novapoint", "Novapoint")]
        [InlineData("NovapointViewer", "NovapointViewer", "Novapoint Viewer")]
        public void TheProgramSetsItsLogUpSaysNoLicenceIsAvailableAndEnds(string folder, string program, string title)
        {
            // Four levels up from the test output, then into the program's own Debug/net48 output.
            // This relies on that build existing beside the tests.
            string directory = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", folder, "bin", "Debug", "net48"));
            // This needs mono and xdotool on the path and a visible display.
            var startInfo = new ProcessStartInfo("mono", program + ".exe /NoServer /License:StandAlone /Language:en /CurrentConfig:Norway")
            {
                WorkingDirectory = directory,
                UseShellExecute = false
            };
            // Windows already open under the same title are noted so that only the new one is
            // picked.
            string[] windowsBefore = WindowsNamed(title);
            using (Process process = Process.Start(startInfo))
            {
                // The licence message waits for OK.
                string window = null;
                // The loop polls 300 times at 100 ms, about 30 seconds. If no window appears,
                // window stays null and the key goes to an empty window id.
                for (int i = 0; i < 300 && window == null; i++)
                {
                    Thread.Sleep(100);
                    window = WindowsNamed(title).Except(windowsBefore).FirstOrDefault();
                }
                // Return presses OK on the licence message, which lets the program go on and shut
                // down.
                Process.Start("xdotool", "key --window " + window + " Return").WaitForExit();

                Assert.True(process.WaitForExit(30000));
                Assert.Equal(0, process.ExitCode);
            }
            string[] log = File.ReadAllLines(Path.Combine(directory, program + ".log"));
            Assert.EndsWith("Setup logger with " + Path.Combine(directory, "log4net.config"), log.First());
            Assert.Contains(log, line => line.Contains("ERROR") && line.Contains("No licence is available for " + program));
            Assert.EndsWith("shutdown ok", log.Last().ToLowerInvariant());
        }

        private static string[] WindowsNamed(string title)
        {
            // The name is anchored at both ends, so "Novapoint" does not also match "Novapoint
            // Viewer".
            var search = Process.Start(new ProcessStartInfo("xdotool", "search --onlyvisible --name \"^" + title + "$\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Window ids come one per line, and the trailing newline would otherwise give an empty
            // entry.
            string[] windows = search.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // The output is read before waiting so that a full pipe cannot stall the search
            // process.
            search.WaitForExit();
            return windows;
        }

        [Fact]
        public void AMissingConfigStartsTheSwitcherWhoseFailureEndsTheProgram()
        {
            var log = new MemoryAppender();
            BasicConfigurator.Configure(log);
            using (var dialogs = new ModalDialogs())
            {
                // There is no CurrentConfig, and the constructor cleared the registry, so the
                // config is missing.
                RunMain(typeof(Professional), "/NoServer", "/License:StandAlone", "/Language:en");

                Assert.Equal(new[] { "Novapoint: " + professional::Cyvovo.Novapoint.Properties.Resources.SetConfigAndRestart }, dialogs.Seen);
            }
            Assert.Equal("Canceled from config switcher", log.GetEvents().Last().RenderedMessage);
        }

        [Fact]
        public void ASecondCopyIsRefused()
        {
            // The test holds the named mutex that the starter checks, so Main behaves as a second
            // copy.
            using (var firstCopy = new Mutex(true, "NovapointBase"))
            using (var dialogs = new ModalDialogs())
            {
                RunMain(typeof(Professional), "/License:StandAlone", "/Language:en", "/CurrentConfig:Norway");

                Assert.Equal(new[] { "Novapoint: Novapoint is already running." }, dialogs.Seen);
            }
        }

        [Fact]
        public void StartKeepsTwoOlderMworldLogs()
        {
            string log = Path.Combine(Path.GetTempPath(), "mworld.log");
            // Rotation should give newest to .1 and older to .2, drop oldest, and leave no
            // mworld.log.
            File.WriteAllText(log, "newest");
            File.WriteAllText(log + ".1", "older");
            File.WriteAllText(log + ".2", "oldest");
            try
            {
                typeof(Professional).GetMethod("SetLogger", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

                Assert.False(File.Exists(log));
                Assert.Equal("newest", File.ReadAllText(log + ".1"));
                Assert.Equal("older", File.ReadAllText(log + ".2"));
            }
            finally
            {
                File.Delete(log + ".1");
                File.Delete(log + ".2");
            }
        }

        [Fact]
        public void AnErrorNoCodeCatchesOnTheUIThreadIsShownOverTheMainWindow()
        {
            // The handler is registered before the session starts, so the exception thrown from
            // Paint is routed to it.
            QuadriUnhandledExceptionHandler.RegisterEventHandler();
            ExplorerSession.Start("/NoServer");
            var owners = new List<Form>();
            using (Form mainForm = ApplicationBase.Instance.MainForm)
            using (var dialogs = new ModalDialogs(box => { owners.Add(box.Owner); return DialogResult.OK; }))
            {
                mainForm.Show();
                var failing = new Panel { Dock = DockStyle.Fill };
                PaintEventHandler fail = null;
                // The handler unhooks itself before throwing, so a later repaint does not raise a
                // second error box.
                fail = (s, e) => { failing.Paint -= fail; throw new InvalidOperationException("The action failed."); };
                failing.Paint += fail;
                mainForm.Controls.Add(failing);
                // Pumping runs the pending paint, and with it the throw.
                ExplorerSession.Pump();

                Assert.Contains("Novapoint: The action failed.", dialogs.Seen);
                Assert.All(owners, owner => Assert.Same(mainForm, owner));
            }
        }

        [Fact]
        public void BehindTheLicenceCheckTheMainWindowOpensWithTheBinderOfTheCommandLine()
        {
            // The second argument is the binder opened at start, expected to be named "Project".
            ExplorerSession.Start("/NoServer", Model.ModelFiles.Write());
            using (ApplicationBase.Instance.MainForm)
            {
                Assert.Equal("Project", Novapoint.CurrentBinder.Name);
                ApplicationBase.Instance.MainForm.Show();
                Assert.Equal("Novapoint", ApplicationBase.Instance.MainForm.Text);
                Assert.True(ApplicationBase.Instance.MainForm.Visible);
            }
        }
    }
}
