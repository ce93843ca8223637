/*
 * Builds the Environment/Files options panel over FilePath.Default and adds one editable folder
 * row for each of several user-defined path settings. Each row is tied to a setting by its exact
 * property name. These are the same settings that FilePathHelper later reads and expands through
 * TranslatePaths, so a stored value may hold several folders separated by the path separator and
 * contain $name$ tokens.
 */
using log4net;
using System.Reflection;
using Cyvovo.Novapoint.Core.Properties;
using Cyvovo.Novapoint.Core.Settings;

namespace Cyvovo.Novapoint.Core
{
    public class FilePathPanel : FilePathPanelBase
    {
        /// <summary>
        /// Each row passes a null startup value, so its shown value is read from the settings by
        /// name. Each also passes true for isFolder, so edits are trimmed and stored without any
        /// file existence check.
        /// </summary>
        public FilePathPanel()
            : base(FilePath.Default,
                NovapointConfigurationResources.MenuText_Environment,
                NovapointConfigurationResources.HeaderText_Files)
        {
            // Add support for User Defined Rules
            BindingSource.Add(new FilePathSettingsItem(AppSettings,
                NovapointConfigurationResources.Options_Folder_Drawing_Rules,
                "FolderDrawingRulesUserDefined",
                null, true));
            BindingSource.Add(new FilePathSettingsItem(AppSettings,
                NovapointConfigurationResources.Options_Folder_User_Conversion,
                "FolderFeatureConversionUserDefined",
                null, true));
            BindingSource.Add(new FilePathSettingsItem(AppSettings,
                NovapointConfigurationResources.Folder_for_userdefined_acadlayermapping,
                "PresentAsFolderUserDefined",
                null, true));
            BindingSource.Add(new FilePathSettingsItem(AppSettings,
                NovapointConfigurationResources.Options_Folder_TaskTemplates_UserDefined,
                "FolderTaskTemplatesUserDefined",
                null, true));
            BindingSource.Add(new FilePathSettingsItem(AppSettings,
                NovapointConfigurationResources.Options_Folder_ProcessTemplates_UserDefined,
                "FolderProcessTemplatesUserDefined",
                null, true));
            // The name is spelled FolderAFPRuleSetsUserDefinded because it must match the setting
            // exactly as FilePathHelper reads it; if the name does not match, the row only logs at
            // debug level.
            BindingSource.Add(new FilePathSettingsItem(AppSettings,
                NovapointConfigurationResources.Folder_for_userdefined_AFP_ruleset,
                "FolderAFPRuleSetsUserDefinded",
                null, true));
            BindingSource.Add(new FilePathSettingsItem(AppSettings,
                NovapointConfigurationResources.Folder_for_userdefined_textures,
                "FolderTexturesUserDefined",
                null, true));
            SetupGrid();
        }

        /// <summary>
        /// Class instance logger
        /// </summary>
        private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
