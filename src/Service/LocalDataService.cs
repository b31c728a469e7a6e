using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace DalnoMex.SoftwareEC.V3.WPF.Service
{
    /// <summary>
    /// Local settings: named sections of text, kept in one JSON file in the program's folder.
    /// </summary>
    public class LocalDataService
    {
        private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "LocalData.json");

        private Dictionary<string, string> sections = new();

        public static LocalDataService Self { get; private set; } = new();

        /// <summary>
        /// Starts empty when there is no file; a broken file throws.
        /// </summary>
        public static void Load()
        {
            Self = new LocalDataService();
            if (File.Exists(FilePath))
            {
                Self.sections = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new();
            }
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Self.sections));
        }

        public string GetSection(string name)
        {
            return sections.TryGetValue(name, out string? value) ? value : "";
        }

        public void SetSection(string name, string value)
        {
            sections[name] = value;
        }
    }
}
