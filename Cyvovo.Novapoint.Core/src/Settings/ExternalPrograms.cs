using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using Cyvovo.Core.Settings;

namespace Cyvovo.Novapoint.Core.Settings
{
    /// <summary>
    /// Paths of the external programs, kept like FilePath.
    /// </summary>
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.9.0.0")]
    [SettingsProvider(typeof(XmlSettingsProvider))]
    [Category("Novapoint")]
    internal sealed class ExternalPrograms : ApplicationSettingsBase
    {
        private static ExternalPrograms defaultInstance = (ExternalPrograms)SettingsBase.Synchronized(new ExternalPrograms());

        public static ExternalPrograms Default => defaultInstance;

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("")]
        public string IntersectionExe
        {
            get => (string)this["IntersectionExe"];
            set => this["IntersectionExe"] = value;
        }
    }
}
