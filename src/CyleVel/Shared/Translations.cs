using System.Collections.Generic;
using System.IO;
using BepInEx;
using Newtonsoft.Json;
using UnityEngine;

namespace CyleVel.Shared
{
    /// <summary>
    /// The mod's English texts, from the embedded English.json (key without $ -> text). They go
    /// into the game's Localization for $key, and T gives them to code that draws its own text.
    /// </summary>
    internal static class Translations
    {
        private static Dictionary<string, string> _words = new Dictionary<string, string>();

        /// <summary>Localization.instance is made on first use, so it is there even before a world.</summary>
        internal static void Load(BaseUnityPlugin plugin)
        {
            using (var stream = plugin.GetType().Assembly.GetManifestResourceStream("English.json"))
            {
                if (stream == null) { Debug.LogWarning("English.json is not embedded: texts show as keys"); return; }
                using (var reader = new StreamReader(stream))
                    _words = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd())
                             ?? new Dictionary<string, string>();
            }
            foreach (var kv in _words) Localization.instance.AddWord(kv.Key, kv.Value);
        }

        /// <summary>The text of key (without $), or key itself when there is none.</summary>
        internal static string T(string key)
        {
            return key != null && _words.TryGetValue(key, out var text) ? text : key;
        }

        internal static void Unload()
        {
            foreach (var key in _words.Keys) Localization.instance.RemoveWord(key);
            _words = new Dictionary<string, string>();
        }
    }
}
