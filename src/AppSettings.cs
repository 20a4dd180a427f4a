using System;
using System.IO;
using Newtonsoft.Json;

namespace QBNeedles
{
    /// <summary>
    /// Loads and saves settings as JSON in the user's application data folder
    /// (QBNeedles\settings.json).
    /// </summary>
    public class AppSettings<T> where T : class, new()
    {
        /// <summary> The settings file; tests may point it elsewhere.
        /// </summary>
        public static string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QBNeedles", "settings.json");

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary> The saved settings, or the defaults when nothing was saved yet.
        /// </summary>
        public static T Load()
        {
            if (!File.Exists(FilePath)) return new T();
            // Replace keeps a saved list from being appended to the constructor's default list.
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(FilePath), new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace }) ?? new T();
        }
    }

    public static class AppSettings
    {
        /// <summary> Saves Common.Settings.
        /// </summary>
        public static void SaveSettings()
        {
            Common.Settings.Save();
        }
    }
}
