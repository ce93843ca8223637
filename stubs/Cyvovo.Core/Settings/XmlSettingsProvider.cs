// Stand-in for the maker's settings provider: user settings kept in one XML file under the user's
// data folder (EnvironmentBase.UserDataPath\UserSettings.xml), a <group> per settings class:
//   <settings><group name="Cyvovo.Novapoint.Core.Settings.FilePath">
//     <setting name="FolderTexturesUserDefined">C:\Textures</setting></group></settings>
// Values read back across restarts. Upgrade keeps the stored values (Mono's default provider blanks
// them), so a settings class may call it on every new version.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Cyvovo.Core.Application;

namespace Cyvovo.Core.Settings
{
    public class XmlSettingsProvider : SettingsProvider, IApplicationSettingsProvider
    {
        private static readonly object s_Lock = new object();

        public override string ApplicationName { get; set; } = "Cyvovo";

        /// <summary>The file that holds every user setting.</summary>
        internal static string SettingsFile => Path.Combine(EnvironmentBase.UserDataPath, "UserSettings.xml");

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(string.IsNullOrEmpty(name) ? GetType().Name : name, config);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            XElement group = Group(Load(), context, false);
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property);
                XElement stored = group?.Elements("setting").FirstOrDefault(e => (string)e.Attribute("name") == property.Name);
                if (stored != null)
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);
                    if (converter.CanConvertFrom(typeof(string)))
                        value.PropertyValue = converter.ConvertFromInvariantString(stored.Value);
                    else
                        value.SerializedValue = stored.Value;
                    value.IsDirty = false;
                }
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            lock (s_Lock)
            {
                XDocument document = Load();
                XElement group = Group(document, context, true);
                foreach (SettingsPropertyValue value in collection)
                {
                    // Application-scoped settings are read-only; unchanged values keep what is stored.
                    if (value.Property.Attributes[typeof(UserScopedSettingAttribute)] == null || !value.IsDirty)
                        continue;
                    group.Elements("setting").Where(e => (string)e.Attribute("name") == value.Name).Remove();
                    string text = Serialize(value);
                    if (text != null)
                        group.Add(new XElement("setting", new XAttribute("name", value.Name), text));
                }
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                document.Save(SettingsFile);
            }
        }

        public SettingsPropertyValue GetPreviousVersion(SettingsContext context, SettingsProperty property)
        {
            // The file is not split by version: the previous version's value is the stored one.
            var properties = new SettingsPropertyCollection { property };
            return GetPropertyValues(context, properties)[property.Name];
        }

        public void Reset(SettingsContext context)
        {
            lock (s_Lock)
            {
                XDocument document = Load();
                Group(document, context, false)?.Remove();
                if (File.Exists(SettingsFile))
                    document.Save(SettingsFile);
            }
        }

        public void Upgrade(SettingsContext context, SettingsPropertyCollection properties)
        {
            // The stored values are kept as they are: nothing to carry over.
        }

        private static string Serialize(SettingsPropertyValue value)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(value.Property.PropertyType);
            if (converter.CanConvertFrom(typeof(string)) && converter.CanConvertTo(typeof(string)))
                return value.PropertyValue == null ? null : converter.ConvertToInvariantString(value.PropertyValue);
            return value.SerializedValue as string;
        }

        private static XDocument Load()
        {
            lock (s_Lock)
            {
                return File.Exists(SettingsFile) ? XDocument.Load(SettingsFile) : new XDocument(new XElement("settings"));
            }
        }

        private static XElement Group(XDocument document, SettingsContext context, bool create)
        {
            string name = context["GroupName"] as string ?? "Settings";
            XElement group = document.Root.Elements("group").FirstOrDefault(e => (string)e.Attribute("name") == name);
            if (group == null && create)
            {
                group = new XElement("group", new XAttribute("name", name));
                document.Root.Add(group);
            }
            return group;
        }
    }
}
