/*
 * Ties one named entry of an ApplicationSettingsBase to a path value that the user can edit. The
 * constructor takes the starting value from startupValue or, if that is empty, from the settings.
 * Folder then reads that cached value and writes it back to the settings entry.
 */
using log4net;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Cyvovo.Novapoint.Core.Settings;

namespace Cyvovo.Novapoint.Core
{
    internal class FilePathSettingsItem
    {
        private object m_CurrentItem;

        public FilePathSettingsItem(ApplicationSettingsBase settings, string name, string propertyName,
            string startupValue, bool isFolder, string dialogFilter = null)
        {
            var properties = settings.Properties.Cast<SettingsProperty>();
            // A missing property is only logged at debug level; construction goes on, and the
            // entry can end up showing an empty value.
            if (!properties.Any(prop => prop.Name == propertyName))
            {
                m_Log.Debug("Could not find '" + propertyName + "'");
            }

            Settings = settings;

            Name = name;
            PropertyName = propertyName;
            IsFolder = isFolder;
            DialogFilter = dialogFilter;

            // If startup value is empty, try to retrieve it from Settings
            m_CurrentItem = string.IsNullOrEmpty(startupValue) ? GetDefaultValue(PropertyName) : startupValue;
        }

        public bool IsFolder { get; }
        public string DialogFilter { get; }

        private ApplicationSettingsBase Settings { get; }
        public string Name { get; set; }
        public string PropertyName { get; }

        public string Folder
        {
            // A null value, such as an entry found in neither settings object, reads as an empty
            // string.
            get => m_CurrentItem?.ToString() ?? string.Empty;
            set
            {
                if (IsFolder)
                {
                    m_Log.Debug($"Set Folder for '{Name}' ['{m_CurrentItem}' => '{value}']");

                    // The trimmed value goes into both the cache and the settings, so " C:\Rules "
                    // reads back as "C:\Rules".
                    Settings[PropertyName] = m_CurrentItem = value.Trim();
                }
                else
                {
                    // For file entries, a file that does not exist only causes a warning; the
                    // value is still stored.
                    if (!File.Exists(value))
                        m_Log.Warn("File '" + value + "' don't exist!");

                    m_Log.Debug($"Set File for '{Name}' ['{m_CurrentItem}' => '{value}']");

                    Settings[PropertyName] = m_CurrentItem = value.Trim();
                }
            }
        }

        /// <summary>
        /// Looks the name up in the given settings first, then in FilePath.Default, and treats a
        /// not-found exception from either as a miss; returns null when both miss.
        /// </summary>
        private object GetDefaultValue(string propertyName)
        {
            try
            {
                return Settings[propertyName];
            }
            catch (SettingsPropertyNotFoundException)
            { }
            try
            {
                return FilePath.Default[propertyName];
            }
            catch (SettingsPropertyNotFoundException)
            { }

            return null;
        }

        /// <summary>
        /// Class instance logger
        /// </summary>
        private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
