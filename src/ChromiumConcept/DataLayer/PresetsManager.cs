using System.IO;
using ChromiumConcept.BusinessLayer.Models;
using ChromiumConcept.Util;
using Newtonsoft.Json;

namespace ChromiumConcept.DataLayer
{
    /// <summary>
    /// The stored presets and the last applied preset, as JSON files beside the stored licence.
    /// </summary>
    public static class PresetsManager
    {
        private const string PresetsFilename = "Presets.json";
        private const string LastPresetFilename = "LastPreset.json";

        private static string PresetsPath => Path.Combine(CustomerProperties.DataFolder, PresetsFilename);

        private static string LastPresetPath => Path.Combine(CustomerProperties.DataFolder, LastPresetFilename);

        /// <summary>
        /// The presets file's text, or an empty JSON array when there is none.
        /// </summary>
        public static string ReadStoredPresetsAsJson()
        {
            return File.Exists(PresetsPath) ? File.ReadAllText(PresetsPath) : "[]";
        }

        public static void WritePresets(string json)
        {
            Write(PresetsPath, json);
        }

        public static void WriteLast(Preset preset)
        {
            Write(LastPresetPath, JsonConvert.SerializeObject(preset));
        }

        /// <summary>
        /// The last applied preset, or null when none was applied.
        /// </summary>
        public static Preset ReadLast()
        {
            return File.Exists(LastPresetPath) ? JsonConvert.DeserializeObject<Preset>(File.ReadAllText(LastPresetPath)) : null;
        }

        private static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }
}
