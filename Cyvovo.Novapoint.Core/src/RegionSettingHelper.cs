/*
 * Reads an optional region tag from a RegionTag.config file in a given folder. The constructor
 * builds the path, LoadConfigFile opens the file as a mapped exe configuration, and the RegionTag
 * appSettings value becomes the RegionTag property. A missing file or a missing key leaves
 * RegionTag null, and a null folder throws ArgumentNullException.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using log4net;

namespace Cyvovo.Novapoint.Core
{
    internal class RegionSettingHelper
    {
        private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public RegionSettingHelper(string currentConfigFolder)
        {
            if (currentConfigFolder == null)
            {
                throw new ArgumentNullException("currentConfigFolder");
            }
            System.Configuration.Configuration configuration = LoadConfigFile(Path.Combine(currentConfigFolder, "RegionTag.config"));
            // The null-conditional chain covers two cases: a null configuration when the file is
            // absent, and an absent key, for which Settings[...] returns null.
            var regionTagElement = configuration?.AppSettings.Settings["RegionTag"];
            RegionTag = regionTagElement?.Value;
        }

        public string RegionTag
        {
            get;
        }

        private System.Configuration.Configuration LoadConfigFile(string configFilePath)
        {
            if (!File.Exists(configFilePath))
            {
                m_Log.Info("Region settings file '" + configFilePath + "' does not exist, using default values.");
                return null;
            }
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap
            {
                ExeConfigFilename = configFilePath
            };
            m_Log.Info("Loading region setting from '" + configFilePath + "'.");
            return ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
        }
    }
}
