// Stand-in of the Unity engine's PlayerPrefs, for building and running the project outside Unity: a real key-value
// store, written to a file under Application.persistentDataPath on Save and read from it on first use.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, int> ints;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");
        static Dictionary<string, int> Store
            => ints ??= File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(FilePath)) : new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0) => Store.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Store[key] = value;
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Store));
        }
    }
}
