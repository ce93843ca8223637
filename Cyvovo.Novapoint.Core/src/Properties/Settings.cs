using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using Cyvovo.Core.Settings;

namespace Cyvovo.Novapoint.Properties
{
    /// <summary>
    /// The program's general settings, kept like the other settings.
    /// </summary>
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.9.0.0")]
    [SettingsProvider(typeof(XmlSettingsProvider))]
    [Category("Novapoint")]
    public sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        /// <summary>A read-only object with changes is shown as an error only when this is on.</summary>
        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("False")]
        public bool MarkDirtyObjectsIfReadOnly
        {
            get => (bool)this["MarkDirtyObjectsIfReadOnly"];
            set => this["MarkDirtyObjectsIfReadOnly"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("False")]
        public bool ShowDeveloperInfo
        {
            get => (bool)this["ShowDeveloperInfo"];
            set => this["ShowDeveloperInfo"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("True")]
        public bool ShowToolTipModelExplorer
        {
            get => (bool)this["ShowToolTipModelExplorer"];
            set => this["ShowToolTipModelExplorer"] = value;
        }
    }
}
