/*
 * Holds the add-in settings read from a JSON file. LoadFromFile fills the public settable
 * properties by deserializing the file, then stamps the version passed in by the caller. Version
 * and ClientBaseFolder are ignored by JSON, and the folder is recomputed from ClientOwner and
 * ClientName on each read.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace RevitPluginCore.Infrastructure
{
    /// <summary>
    /// Настройки надстройки из файла appsettings.{клиент}.json рядом с библиотекой
    /// </summary>
    public class AddonConfig : IAddonConfig
    {
        public string ServerAddress { get; set; }
        public string ClientName { get; set; }
        public string ClientOwner { get; set; }
        public string PluginUserGuid { get; set; }

        [JsonIgnore]
        public string Version { get; private set; }

        /// <summary>
        /// %AppData%\{ClientOwner}Revit\{ClientName}
        /// </summary>
        [JsonIgnore]
        public string ClientBaseFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            ClientOwner + "Revit",
            ClientName);

        public static AddonConfig LoadFromFile(string path, string version)
        {
            var config = JsonConvert.DeserializeObject<AddonConfig>(File.ReadAllText(path));
            // Version is set after deserialization, so a value in the file can never override the
            // version the caller supplies.
            config.Version = version;
            return config;
        }
    }
}
