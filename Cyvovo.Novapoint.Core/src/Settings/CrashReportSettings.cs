using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using Cyvovo.Core.Settings;

namespace Cyvovo.Novapoint.Core.Settings
{
    /// <summary>
    /// The user's crash report choice, kept like FilePath; read and written through
    /// NovapointConfiguration.IsSendCrashReportsEnabled.
    /// </summary>
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.9.0.0")]
    [SettingsProvider(typeof(XmlSettingsProvider))]
    [Category("Novapoint")]
    internal sealed class CrashReportSettings : ApplicationSettingsBase
    {
        private static CrashReportSettings defaultInstance = (CrashReportSettings)SettingsBase.Synchronized(new CrashReportSettings());

        public static CrashReportSettings Default => defaultInstance;

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("False")]
        public bool SendCrashReports
        {
            get => (bool)this["SendCrashReports"];
            set => this["SendCrashReports"] = value;
        }
    }
}
