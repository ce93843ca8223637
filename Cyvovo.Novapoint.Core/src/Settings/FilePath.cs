using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using log4net;
using Cyvovo.Core.Settings;

namespace Cyvovo.Novapoint.Core.Settings
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.9.0.0")]
    [SettingsProvider(typeof(XmlSettingsProvider))]
    [Category("Novapoint")]
    internal sealed class FilePath : ApplicationSettingsBase
    {
        private static FilePath defaultInstance = (FilePath)SettingsBase.Synchronized(new FilePath());
        private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static FilePath Default => defaultInstance;

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("$MyDocuments$\\Novapoint\\MyDrawingRules")]
        public string FolderDrawingRulesUserDefined
        {
            get => (string)this["FolderDrawingRulesUserDefined"];
            set => this["FolderDrawingRulesUserDefined"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("$MyDocuments$\\Novapoint\\MyConversionRules")]
        public string FolderFeatureConversionUserDefined
        {
            get => (string)this["FolderFeatureConversionUserDefined"];
            set => this["FolderFeatureConversionUserDefined"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("$MyDocuments$\\Novapoint\\Binders")]
        public string DownloadFromServerCustomBinderPath
        {
            get => (string)this["DownloadFromServerCustomBinderPath"];
            set => this["DownloadFromServerCustomBinderPath"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("$MyDocuments$\\Novapoint\\Binders")]
        public string DownloadFromServerDefaultBinderPath
        {
            get => (string)this["DownloadFromServerDefaultBinderPath"];
            set => this["DownloadFromServerDefaultBinderPath"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("$MyDocuments$\\Novapoint\\QuadriDCMConnections")]
        public string QuadriDCMConnectionFoldersUserDefined
        {
            get => (string)this["QuadriDCMConnectionFoldersUserDefined"];
            set => this["QuadriDCMConnectionFoldersUserDefined"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("$MyDocuments$\\Novapoint\\PresentAs")]
        public string PresentAsFolderUserDefined
        {
            get => (string)this["PresentAsFolderUserDefined"];
            set => this["PresentAsFolderUserDefined"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("$LocalApplicationData$\\qg4")]
        public string DownloadFromServerCustomDownloadPath
        {
            get => (string)this["DownloadFromServerCustomDownloadPath"];
            set => this["DownloadFromServerCustomDownloadPath"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("$LocalApplicationData$\\qg4")]
        public string DownloadFromServerDefaultDownloadPath
        {
            get => (string)this["DownloadFromServerDefaultDownloadPath"];
            set => this["DownloadFromServerDefaultDownloadPath"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("$MyDocuments$\\Novapoint\\MyTaskTemplates")]
        public string FolderTaskTemplatesUserDefined
        {
            get => (string)this["FolderTaskTemplatesUserDefined"];
            set => this["FolderTaskTemplatesUserDefined"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("$MyDocuments$\\Novapoint\\MyProcessTemplates")]
        public string FolderProcessTemplatesUserDefined
        {
            get => (string)this["FolderProcessTemplatesUserDefined"];
            set => this["FolderProcessTemplatesUserDefined"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("True")]
        public bool CallUpgrade_FilePath
        {
            get => (bool)this["CallUpgrade_FilePath"];
            set => this["CallUpgrade_FilePath"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("True")]
        public string CallUpgrade
        {
            get => (string)this["CallUpgrade"];
            set => this["CallUpgrade"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("$MyDocuments$\\Novapoint\\MyVolumeDefinitions")]
        public string FolderVolumeDefinitionsUserDefined
        {
            get => (string)this["FolderVolumeDefinitionsUserDefined"];
            set => this["FolderVolumeDefinitionsUserDefined"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("Tunnel.exe")]
        public string TunnelExeName
        {
            get => (string)this["TunnelExeName"];
            set => this["TunnelExeName"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("Road.exe")]
        public string RoadExeName
        {
            get => (string)this["RoadExeName"];
            set => this["RoadExeName"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("Intersection.exe")]
        public string IntersectionExeName
        {
            get => (string)this["IntersectionExeName"];
            set => this["IntersectionExeName"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("$MyDocuments$\\Novapoint\\AutoCheck\\RuleSet")]
        public string FolderAFPRuleSetsUserDefinded
        {
            get => (string)this["FolderAFPRuleSetsUserDefinded"];
            set => this["FolderAFPRuleSetsUserDefinded"] = value;
        }

        [UserScopedSettingAttribute()]
        [DebuggerNonUserCode()]
        [DefaultSettingValueAttribute("")]
        public string FolderTexturesUserDefined
        {
            get => (string)this["FolderTexturesUserDefined"];
            set => this["FolderTexturesUserDefined"] = value;
        }

        private FilePath()
        {
            if (CallUpgrade_FilePath)
            {
                Upgrade();
                CallUpgrade_FilePath = false;
                Save();
            }
        }
    }
}
