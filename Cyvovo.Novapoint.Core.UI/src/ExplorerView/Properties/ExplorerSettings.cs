using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using Cyvovo.Core.Settings;

namespace Cyvovo.Novapoint.Core.UI.ExplorerView.Properties
{
    /// <summary>
    /// The Model Explorer's view options and columns, kept like the other settings.
    /// </summary>
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.9.0.0")]
    [SettingsProvider(typeof(XmlSettingsProvider))]
    [Category("Novapoint")]
    internal sealed class ExplorerSettings : ApplicationSettingsBase
    {
        private static ExplorerSettings defaultInstance = (ExplorerSettings)SettingsBase.Synchronized(new ExplorerSettings());

        public static ExplorerSettings Default => defaultInstance;

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired
        {
            get => (bool)this["UpgradeRequired"];
            set => this["UpgradeRequired"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("False")]
        public bool ShowAssociationsForFeature
        {
            get => (bool)this["ShowAssociationsForFeature"];
            set => this["ShowAssociationsForFeature"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("False")]
        public bool ShowResultFeaturesForTasks
        {
            get => (bool)this["ShowResultFeaturesForTasks"];
            set => this["ShowResultFeaturesForTasks"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("False")]
        public bool ShowFeatures
        {
            get => (bool)this["ShowFeatures"];
            set => this["ShowFeatures"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("False")]
        public bool ShowNetElements
        {
            get => (bool)this["ShowNetElements"];
            set => this["ShowNetElements"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("False")]
        public bool FilterOnlyOnTasks
        {
            get => (bool)this["FilterOnlyOnTasks"];
            set => this["FilterOnlyOnTasks"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>Binder</string>\r\n  <string>Counter</string>\r\n  <string>LastExecution</string>\r\n  <string>Id</string>\r\n</ArrayOfString>")]
        public string[] UsedColumns
        {
            get => (string[])this["UsedColumns"];
            set => this["UsedColumns"] = value;
        }
    }
}
