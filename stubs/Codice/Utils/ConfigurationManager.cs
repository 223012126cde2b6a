// Stand-in for the Codice configuration utilities: keyed values, optionally in sections, of a named file in the
// client config folder, read on first use and written on Save; lists kept as separated text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

using Codice.Client.Common;

namespace Codice.Utils
{
    public static class ConfigurationManager
    {
        public static bool GetBool(string file, string key, bool defaultValue)
        {
            string value = (string)GetSectionValues(file, ROOT_SECTION)[key];
            return bool.TryParse(value, out bool result) ? result : defaultValue;
        }

        public static int GetInt(string file, string key, int defaultValue)
        {
            string value = (string)GetSectionValues(file, ROOT_SECTION)[key];
            return int.TryParse(value, out int result) ? result : defaultValue;
        }

        public static int GetInt(string file, string section, string key)
        {
            string value = (string)GetSectionValues(file, section)[key];
            return int.TryParse(value, out int result) ? result : int.MinValue;
        }

        public static void SetEntry(string file, string key, string value)
        {
            SetEntry(file, ROOT_SECTION, key, value);
        }

        public static void SetEntry(string file, string section, string key, string value)
        {
            GetSectionValues(file, section)[key] = value;
        }

        public static ConfigurationSection GetSection(string file, string section)
        {
            return new ConfigurationSection(GetSectionValues(file, section));
        }

        public static void SaveAll()
        {
            foreach (string file in new List<string>(mFiles.Keys))
                Save(file);
        }

        public static void Save(string file)
        {
            string path = GetPath(file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, GetFile(file).ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        static JsonObject GetSectionValues(string file, string section)
        {
            JsonObject config = GetFile(file);

            if (config[section] is not JsonObject result)
            {
                result = new JsonObject();
                config[section] = result;
            }

            return result;
        }

        static JsonObject GetFile(string file)
        {
            string path = GetPath(file);

            if (mFiles.TryGetValue(path, out JsonObject result))
                return result;

            result = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) as JsonObject : null;
            mFiles[path] = result ?? new JsonObject();
            return mFiles[path];
        }

        static string GetPath(string file)
        {
            return Path.Combine(ClientConfigFolder.Get(), file);
        }

        static readonly Dictionary<string, JsonObject> mFiles = new Dictionary<string, JsonObject>();

        const string ROOT_SECTION = "General";
    }

    public class ConfigurationSection
    {
        internal ConfigurationSection(JsonObject values)
        {
            mValues = values;
        }

        public string GetString(string key)
        {
            return (string)mValues[key];
        }

        public bool GetBool(string key, bool defaultValue)
        {
            return bool.TryParse(GetString(key), out bool result) ? result : defaultValue;
        }

        public void SetString(string key, string value)
        {
            mValues[key] = value;
        }

        public void SetBool(string key, bool value)
        {
            SetString(key, value.ToString());
        }

        readonly JsonObject mValues;
    }

    public static class ConvertSetting
    {
        public static List<string> ToList(string value, string separator)
        {
            if (string.IsNullOrEmpty(value))
                return new List<string>();

            return new List<string>(value.Split(separator, StringSplitOptions.RemoveEmptyEntries));
        }

        public static string ToString(List<string> values, string separator)
        {
            return values == null ? string.Empty : string.Join(separator, values);
        }
    }
}
