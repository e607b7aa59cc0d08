using System.Collections.Generic;
using System.IO;
using BepInEx;
using HarmonyLib;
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
        /// <summary>The Localization the words were last added to.</summary>
        private static Localization _added;

        internal static void Load(BaseUnityPlugin plugin)
        {
            using (var stream = plugin.GetType().Assembly.GetManifestResourceStream("English.json"))
            {
                if (stream == null) { Debug.LogWarning("English.json is not embedded: texts show as keys"); return; }
                using (var reader = new StreamReader(stream))
                    _words = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd())
                             ?? new Dictionary<string, string>();
            }
            Add(Localization.instance);
        }

        /// <summary>The text of key (without $), or key itself when there is none.</summary>
        internal static string T(string key)
        {
            return key != null && _words.TryGetValue(key, out var text) ? text : key;
        }

        internal static void Unload()
        {
            if (_added != null)
                foreach (var key in _words.Keys) _added.RemoveWord(key);
            _added = null;
            _words = new Dictionary<string, string>();
        }

        /// <summary>Gives the words to loc once; a Localization made later gets them too.</summary>
        private static void Add(Localization loc)
        {
            if (loc == null || loc == _added || _words.Count == 0) return;
            foreach (var kv in _words) loc.AddWord(kv.Key, kv.Value);
            _added = loc;
        }

        /// <summary>The words reach a Localization that came after Load before it first
        /// localizes anything.</summary>
        [HarmonyPatch(typeof(Localization), nameof(Localization.Localize), typeof(string))]
        private static class Localization_Localize
        {
            private static void Prefix(Localization __instance) => Add(__instance);
        }
    }
}
