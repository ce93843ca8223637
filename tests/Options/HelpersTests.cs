/*
 * Tests path, file and settings helpers on folders and files created under
 * OptionsEnvironment.Root. FilePathHelper is checked for $token$ translation, for splitting stored
 * folder lists, for asking before it creates a folder, and for choosing the download folder from
 * the registry or from settings. UpgradeScript is checked for reading, matching and refusing
 * scripts and for writing a replacement report. Further tests cover conversion file headers,
 * stored proxy settings and the region tag. ModalDialogs answers dialogs and records their text,
 * and the UI collection keeps these tests from running in parallel with the other tests in that
 * collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Cyvovo.Core.Application;
using Cyvovo.Core.Model;
using Cyvovo.Novapoint.Core;
using Cyvovo.Novapoint.Core.Settings;
using Cyvovo.Novapoint.Tests.Support;
using Microsoft.Win32;
using Xunit;

namespace Cyvovo.Novapoint.Tests.Options
{
    /// <summary>Jobs 8 to 12: the helpers of 001 on folders and files made for the test.</summary>
    [Collection("UI")]
    public class HelpersTests
    {
        /// <summary>
        /// The root folder that every folder and file made by these tests goes under.
        /// </summary>
        private static readonly string s_Root = OptionsEnvironment.Root;
        /// <summary>
        /// The platform's separator for path lists, used to join several folders into one setting.
        /// </summary>
        private static readonly char s_Separator = Path.PathSeparator;

        // ---- 8. FilePathHelper

        [Fact]
        public void FilePathHelper_TranslatesTokens_SplitsSettings_AndMakesMissingFoldersWhenAllowed()
        {
            // A token naming an environment variable resolves like a special folder. The empty
            // entry between the two separators is dropped when the setting is split.
            Environment.SetEnvironmentVariable("OPTIONS_TEST_DIR", OptionsEnvironment.Dir("from-variable"));
            FilePath.Default.FolderTexturesUserDefined = "$OPTIONS_TEST_DIR$/textures" + s_Separator + s_Separator + "$UserDataPath$";
            FilePath.Default.FolderAFPRuleSetsUserDefinded = "$MyDocuments$/rules";

            // The variable's "/textures" suffix is kept exactly as written, not joined as a path,
            // and the $UserDataPath$ entry resolves to EnvironmentBase.UserDataPath.
            Assert.Equal(new[] { Path.Combine(s_Root, "from-variable") + "/textures", EnvironmentBase.UserDataPath },
                         FilePathHelper.PathsToUserDefinedTextures());
            Assert.Equal(new[] { Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/rules" },
                         FilePathHelper.PathsToUserDefinedAfpRuleSets());
            // The default download folder is a fixed folder under LocalApplicationData; no setting
            // is involved.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\qg4",
                         FilePathHelper.DownloadFromServerDefaultDownloadPath);
            Assert.Equal(new[] { "AppPath", "UserDataPath", "TempPath", "MyDocuments", "LocalApplicationData" },
                         FilePathHelper.GetSpecialFolders().Keys);

            string asked = Path.Combine(s_Root, "asked");
            // Answering No leaves the folder uncreated and returns false. An existing folder
            // returns true without asking, and an empty path returns false with no dialog, so only
            // one message is seen.
            using (var dialogs = new ModalDialogs(form => DialogResult.No))
            {
                Assert.False(FilePathHelper.EnsureDirectoryExists(asked, null));
                Assert.False(Directory.Exists(asked));
                Assert.True(FilePathHelper.EnsureDirectoryExists(s_Root, null));
                Assert.False(FilePathHelper.EnsureDirectoryExists("", null));
                Assert.Equal(new[] { "Folder does not exist: Folder " + asked + " does not exist.\nDo you want to create it?" }, dialogs.Seen);
            }
            using (new ModalDialogs(form => DialogResult.Yes))
            {
                // Because the root sits in the temp folder, this token path resolves to the same
                // folder asked about before, and answering Yes creates it.
                Assert.True(FilePathHelper.EnsureDirectoryExists("$TempPath$" + Path.GetFileName(s_Root) + "/asked", null));
            }
            Assert.True(Directory.Exists(asked));
        }

        [Theory]
        [InlineData(null, null)]
        [InlineData("plain/path", "plain/path")]
        [InlineData("$TempPath$abc$", "<temp>abc$")]
        [InlineData("$TempPath$abc$TempPath$x", "<temp>abc<temp>x")]
        [InlineData("abc$def", "abc$def")]
        [InlineData("$NoSuchVariable$/x", "$NoSuchVariable$/x")]
        [InlineData("$$x", "$$x")]
        [InlineData("$temppath$x", "$temppath$x")]
        public void TranslatePath_KeepsWhatItCannotResolve_AndRepeatsNothing(string path, string expected)
        {
            // Only a known name between two $ signs is replaced, and the match is case-sensitive.
            // A lone trailing $, unknown names and "$$" stay as written, and every token found is
            // replaced. For example, "$TempPath$abc$TempPath$x" becomes the temp path, "abc", the
            // temp path again, then "x". Null gives null.
            Assert.Equal(expected?.Replace("<temp>", Path.GetTempPath()), FilePathHelper.TranslatePath(path));
        }

        [Fact]
        public void TranslatePath_AnEnvironmentVariableWinsOverASpecialFolder()
        {
            // An environment variable with the same name as a special folder takes its place. The
            // finally block clears it so later tests see the special folder again.
            Environment.SetEnvironmentVariable("AppPath", "/from/variable");
            try
            {
                Assert.Equal("/from/variable/x", FilePathHelper.TranslatePath("$AppPath$/x"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("AppPath", null);
            }
        }

        [Fact]
        public void ServerConnectionPaths_SplitOnSemicolons_AndAreMade_AnEmptyListHasNoFirst()
        {
            string one = Path.Combine(s_Root, "conn-1"), two = Path.Combine(s_Root, "conn-2");
            // The trailing semicolon leaves an empty entry, which is dropped. Reading the list
            // creates both folders.
            FilePath.Default.QuadriDCMConnectionFoldersUserDefined = one + ";" + two + ";";

            Assert.Equal(new[] { one, two }, FilePathHelper.ServerConnSearchPathList());
            Assert.True(Directory.Exists(one) && Directory.Exists(two));
            Assert.Equal(one, FilePathHelper.GetFirstServerConnSearchPath());

            FilePath.Default.QuadriDCMConnectionFoldersUserDefined = "";
            // With no entries, asking for the first path throws InvalidOperationException rather
            // than returning null or an empty string.
            Assert.Throws<InvalidOperationException>(() => FilePathHelper.GetFirstServerConnSearchPath());
        }

        [Fact]
        public void DownloadFolder_ComesFromTheMachineRegistry_OrElseFromTheUsersSettingCopiedToTheUserRegistry()
        {
            const string machineKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Brimeto\Quadri Shared Model";
            const string userKey = @"HKEY_CURRENT_USER\SOFTWARE\Brimeto\Quadri Shared Model";
            object userBefore = Registry.GetValue(userKey, "WorksetFolder", null);
            // The helper caches the chosen folder in this private static field, so the test clears
            // it by reflection whenever the next read must choose again.
            FieldInfo cache = typeof(FilePathHelper).GetField("s_DownloadFolder", BindingFlags.Static | BindingFlags.NonPublic);
            string machine = Path.Combine(s_Root, "workset", "machine");
            try
            {
                // With no machine value, the user's setting is translated and used. Setting the
                // property later writes the translated folder to the user registry key as well.
                FilePath.Default.DownloadFromServerCustomDownloadPath = "$TempPath$first";
                cache.SetValue(null, null);
                Assert.Equal(Path.GetTempPath() + "first", FilePathHelper.DownloadFromServerCustomDownloadPath);
                // A folder set afterwards is the one given from then on.
                FilePathHelper.DownloadFromServerCustomDownloadPath = "$TempPath$downloads";
                Assert.Equal(Path.GetTempPath() + "downloads", FilePathHelper.DownloadFromServerCustomDownloadPath);
                Assert.False(FilePathHelper.IsDownloadPathFromRegistry);
                Assert.Equal(Path.GetTempPath() + "downloads", Registry.GetValue(userKey, "WorksetFolder", null));

                // A machine value takes priority over the user's setting. It is created if
                // missing, and it marks the path as coming from the registry.
                Registry.SetValue(machineKey, "WorksetFolder", machine);
                cache.SetValue(null, null);
                Assert.Equal(machine, FilePathHelper.DownloadFromServerCustomDownloadPath);
                Assert.True(Directory.Exists(machine));
                Assert.True(FilePathHelper.IsDownloadPathFromRegistry);

                // A machine folder that cannot be used is reported, and the user's setting is used.
                Registry.SetValue(machineKey, "WorksetFolder", "relative/workset");
                cache.SetValue(null, null);
                using (StartedProgram program = new StartedProgram())
                using (var dialogs = new ModalDialogs())
                {
                    // The fallback is the value set earlier through the property, not the first
                    // setting.
                    Assert.Equal(Path.GetTempPath() + "downloads", FilePathHelper.DownloadFromServerCustomDownloadPath);
                    Assert.Equal(new[] { "Novapoint: Valid DCM download folders are not set in options. Import not possible." + Environment.NewLine + Environment.NewLine + "relative/workset" }, dialogs.Seen);
                }

                // The reset is written to the settings themselves, as reading a restarted FilePath
                // shows.
                FilePathHelper.ResetCustomDownloadPath("/reset/downloads");
                Assert.Equal("/reset/downloads", OptionsPagesTests.Restarted<FilePath>().DownloadFromServerCustomDownloadPath);
            }
            finally
            {
                // Restores the registry: the machine key tree made by the test is deleted, the
                // user's earlier value is put back or removed, and the cache is cleared.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Brimeto", false);
                if (userBefore != null)
                    Registry.SetValue(userKey, "WorksetFolder", userBefore);
                else
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Brimeto\Quadri Shared Model", true))
                        key?.DeleteValue("WorksetFolder", false);
                cache.SetValue(null, null);
            }
        }

        // ---- 9. UpgradeScript

        private const string Script = @"<UpgradeScript version='2.0'>
  <SourceModel><ModelVersion>19.0</ModelVersion><ModelInfo><Name>NVDB</Name><Version>2.13</Version></ModelInfo></SourceModel>
  <SourceModel><ModelVersion>19.1</ModelVersion></SourceModel>
  <TargetModel><ModelVersion>20.0</ModelVersion><ModelInfo><Name>NVDB</Name><Version>2.20</Version></ModelInfo>
    <FC><PID>42</PID><Producer>Cyvovo</Producer></FC></TargetModel>
  <FileReplacements>
    <FileReplacement><OriginalFileName>Road.xml</OriginalFileName>
      <Replacement><ReplacementFile>Road20.xml</ReplacementFile>
        <FileEdition><Crc32>1A2B3C4D</Crc32><Size>100</Size></FileEdition>
        <FileEdition current='true'><Crc32>FFFFFFFF</Crc32><Size>120</Size></FileEdition></Replacement>
    </FileReplacement>
    <FileReplacement><OriginalFileName>Tunnel.xml</OriginalFileName></FileReplacement>
  </FileReplacements>
</UpgradeScript>";

        /// <summary>
        /// Builds a ModelInfo from the same element shape the script uses, to match against source
        /// models.
        /// </summary>
        private static ModelInfo Catalogue(string name, string version)
        {
            var document = new XmlDocument();
            document.LoadXml("<ModelInfo><Name>" + name + "</Name><Version>" + version + "</Version></ModelInfo>");
            return ModelInfo.CreateFromXml(document.DocumentElement);
        }

        [Fact]
        public void UpgradeScript_ReadsAScript_KnowsEditions_NamesReplacements_AndWritesTheReport()
        {
            UpgradeScript script = UpgradeScript.CreateFromFile(OptionsEnvironment.FileWith("upgrade.xml", Script));

            // Source model 0 pairs version 19.0 with one catalogue, and source model 1 has only a
            // version.
            Assert.Equal("ModelVersion: 19.0; FeatureCatalogues: NVDB 2.13", script.SourceModels[0].ToString());
            // Catalogue names match ignoring case, catalogue versions must be equal, and a source
            // model with no catalogue matches on its model version when given a null catalogue.
            Assert.True(script.Match(new Version(19, 0), Catalogue("nvdb", "2.13")));
            Assert.False(script.Match(new Version(19, 0), Catalogue("NVDB", "2.14")));
            Assert.True(script.Match(new Version(19, 1), null));
            Assert.False(script.Match(new Version(20, 0), null));
            Assert.Equal("NVDB 2.20", script.TargetModel.FeatureCatalogue.ToString(true));
            Assert.Equal(new object[] { 42, "Cyvovo" }, new object[] { script.TargetFeatureCatalog.PID, script.TargetFeatureCatalog.Producer });

            // Replacements are keyed by original file name, ignoring case. Tunnel.xml has an entry
            // but no replacement editions.
            Assert.True(script.FileReplacements.TryGetValue("ROAD.XML", out UpgradeScript.FileReplacement road));
            Assert.False(script.FileReplacements.TryGetValue("Bridge.xml", out _));
            // Editions compare by CRC and size. -1 is the signed form of FFFFFFFF, so current
            // equals the edition marked current, while unknown differs only in size and is not a
            // known edition.
            var old = new UpgradeScript.FileEdition(0x1A2B3C4D, 100);
            var current = new UpgradeScript.FileEdition(-1, 120);
            var unknown = new UpgradeScript.FileEdition(0x1A2B3C4D, 101);
            // Only a known edition that is not current gets a replacement file; both the current
            // edition and an unknown one throw.
            Assert.Equal("Road20.xml", road.GetReplacementFile(old));
            Assert.Equal(new[] { true, true, false }, new[] { old, current, unknown }.Select(road.ContainsFileEdition));
            Assert.Equal(new[] { false, true }, new[] { old, current }.Select(road.IsCurrent));
            Assert.Throws<ArgumentException>(() => road.GetReplacementFile(unknown));
            Assert.Throws<ArgumentException>(() => road.GetReplacementFile(current));

            // Each item line is the task padded to 50 characters, the CRC in hex, the size
            // right-aligned, then the file. The header line appears three times in the saved
            // report.
            var report = new UpgradeScript.FileReplacementReport();
            report.AddReplacedItem("Road.xml", old, "Road task");
            report.AddUnknownContentItem("Road.xml", unknown, "Other task");
            var file = new FileInfo(Path.Combine(s_Root, "report.txt"));
            report.SaveReport(file);
            string[] lines = File.ReadAllLines(file.FullName);
            Assert.Contains("Other task".PadRight(50) + " 1A2B3C4D      101 Road.xml", lines);
            Assert.Contains("Road task".PadRight(50) + " 1A2B3C4D      100 Road.xml", lines);
            Assert.Equal(3, lines.Count(l => l == "Task".PadRight(50) + " CRC-32       Size File"));
        }

        [Theory]
        [InlineData("version='2.0'", "version='1.0'", typeof(NotSupportedException))]
        [InlineData("<SourceModel>.*</SourceModel>", "", typeof(ArgumentException))]
        [InlineData("<ModelVersion>19.1</ModelVersion>", "", typeof(XmlException))]
        [InlineData("<TargetModel>.*</TargetModel>", "", typeof(ArgumentNullException))]
        [InlineData("<PID>42", "<PID>forty-two", typeof(FormatException))]
        [InlineData("<Crc32>1A2B3C4D", "<Crc32>0x1A2B3C4D", typeof(XmlException))]
        [InlineData("<Size>100", "<Size>big", typeof(XmlException))]
        [InlineData("<FileEdition>", "<FileEdition current='TRUE'>", typeof(XmlException))]
        [InlineData("Tunnel.xml", "road.XML", typeof(ArgumentException))]
        [InlineData("<FileReplacements>.*</FileReplacements>", "", typeof(XmlException))]
        public void UpgradeScript_RefusesABrokenScript(string pattern, string replacement, Type error)
        {
            // Singleline lets ".*" match across lines. Version 1.0 is not supported, a missing
            // source or target model is an argument error, and a non-numeric PID is a format
            // error. A bad CRC, a bad size, a wrongly cased flag or missing replacements give XML
            // errors, and renaming Tunnel.xml to road.XML repeats a key when case is ignored.
            string path = OptionsEnvironment.FileWith("broken-upgrade.xml", Regex.Replace(Script, pattern, replacement, RegexOptions.Singleline));

            // Record.Exception returns null when nothing is thrown, so a script that loads would
            // fail IsType as well.
            Assert.IsType(error, Record.Exception(() => UpgradeScript.CreateFromFile(path)));
        }

        // ---- 10. ConversionFileHelper and ConversionFileFilter

        [Fact]
        public void ConversionFileHeader_IsReadFromTheLastConversionFileElement_MalformedXmlGivesNull()
        {
            // There are two ConversionFile elements, and the header must come from the last one.
            string path = OptionsEnvironment.FileWith("conversion.xml",
                "<Rules><ConversionFile name='first'/><ConversionFile name='Roads' desc='Road rules' sourceFormat='NVDB' sourceVersion='2.13' " +
                "sourceModelVersion='19' sourceCompatibility='Both' destinationFormat='Quadri' destinationVersion='20' destinationCompatibility='exact' " +
                "sourceFeatureCatalog='NVDB FC' destinationFeatureCatalog='Q FC'/></Rules>");

            ConversionFileMeta meta = ConversionFileHelper.PreReadConversionFileMeta(path);

            // The file gives no destination model version, so that field is null. Compatibility
            // text is read ignoring case, so "exact" gives Exact.
            Assert.Equal(new[] { "Roads", "Road rules", "NVDB", "2.13", "19", "Quadri", "20", null, "NVDB FC", "Q FC" },
                         new[] { meta.Name, meta.Description, meta.SourceFormat, meta.SourceVersion, meta.SourceModelVersion, meta.DestinationFormat,
                                 meta.DestinationVersion, meta.DestinationModelVersion, meta.SourceFeatureCatalog, meta.DestinationFeatureCatalog });
            Assert.Equal(new[] { CompatibilityEnum.Both, CompatibilityEnum.Exact }, new[] { meta.SourceCompatibility, meta.DestinationCompatibility });
            // Malformed XML and a document with a DTD give null, but a missing file gives a header
            // whose name is null rather than no header at all.
            Assert.Null(ConversionFileHelper.PreReadConversionFileMeta(OptionsEnvironment.FileWith("malformed.xml", "<Rules><ConversionFile name='x'>")));
            Assert.Null(ConversionFileHelper.PreReadConversionFileMeta(OptionsEnvironment.FileWith("dtd.xml", "<!DOCTYPE Rules []><Rules/>")));
            Assert.Null(ConversionFileHelper.PreReadConversionFileMeta(Path.Combine(s_Root, "no-such.xml")).Name);

            var standards = new List<ModelInfo> { Catalogue("NVDB", "2.13") };
            // The four-argument constructor leaves the destination format null, and the
            // two-argument one throws for a null second argument.
            var filter = new ConversionFileFilter("NVDB", "2.13", standards, ConversionFileFilter.ConversionRuleCategoryEnum.User);
            Assert.Equal(new object[] { "NVDB", "2.13", null, standards, ConversionFileFilter.ConversionRuleCategoryEnum.User },
                         new object[] { filter.SourceFormat, filter.SourceVersion, filter.DestinationFormat, filter.AllDestinationStandards, filter.ConversionRuleCategory });
            Assert.Throws<ArgumentNullException>(() => new ConversionFileFilter(standards, null));
        }

        // ---- 11. ProxySettings

        [Fact]
        public void ProxySettings_AreSavedAndLoaded_WithThePasswordProtected()
        {
            ProxySettings proxy = ProxySettings.Get();
            proxy.Host = "proxy.example";
            proxy.Port = 8080;
            proxy.Setting = 2;
            proxy.UseAuthentication = true;
            proxy.Username = "user";
            proxy.Password = "secret password";
            proxy.Save();

            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Brimeto", "Quadri", "proxy.txt");
            string text = File.ReadAllText(file);
            ProxySettings loaded = ProxySettings.Get();

            // The file under ApplicationData never holds the password as plain text. Its Password
            // line is space-separated numbers, and loading restores the original text.
            Assert.DoesNotContain("secret", text);
            Assert.Matches("Password=[0-9]+( [0-9]+)*", text);
            Assert.Equal(new object[] { "proxy.example", 8080, 2, true, "user", "secret password" },
                         new object[] { loaded.Host, loaded.Port, loaded.Setting, loaded.UseAuthentication, loaded.Username, loaded.Password });

            // Lines that do not split into a name and a value are skipped; a password that cannot be
            // decrypted is empty.
            File.WriteAllText(file, "Host=a=b\nPort=\nUsername=other\nPassword=1 2 3\n");
            loaded = ProxySettings.Get();
            // Host=a=b has two equals signs and Port= has no value, so they give an empty host and
            // port 0. Username is read as written.
            Assert.Equal(new object[] { "", 0, "other", "" }, new object[] { loaded.Host, loaded.Port, loaded.Username, loaded.Password });
        }

        // ---- 12. RegionSettingHelper

        [Fact]
        public void RegionTag_IsReadFromRegionTagConfig_NoneWithoutTheFileOrTheKey()
        {
            // Each helper reads RegionTag.config from the folder it is given. One folder has the
            // key, one has appSettings without the key, and one has no file; the last two give
            // null, and a null folder throws.
            string config = OptionsEnvironment.Dir("config-norway");
            File.WriteAllText(Path.Combine(config, "RegionTag.config"),
                "<?xml version='1.0'?><configuration><appSettings><add key='RegionTag' value='NO'/></appSettings></configuration>");
            string noKey = OptionsEnvironment.Dir("config-no-key");
            File.WriteAllText(Path.Combine(noKey, "RegionTag.config"), "<?xml version='1.0'?><configuration><appSettings/></configuration>");

            Assert.Equal("NO", new RegionSettingHelper(config).RegionTag);
            Assert.Null(new RegionSettingHelper(noKey).RegionTag);
            Assert.Null(new RegionSettingHelper(OptionsEnvironment.Dir("config-empty")).RegionTag);
            Assert.Throws<ArgumentNullException>(() => new RegionSettingHelper(null));
        }
    }
}
