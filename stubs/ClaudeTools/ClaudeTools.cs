// Stand-in for the Claude Tools plug-in: other mods register test commands with it; a typed line runs them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClaudeTools
{
    [BepInPlugin(Guid, "ClaudeTools", "1.0.0")]
    public class ClaudeToolsPlugin : BaseUnityPlugin
    {
        public const string Guid = "com.quad.claudetools";

        private sealed class Command
        {
            public string Mod, Help;
            public Func<string[], Action<JObject>, Action<string>, IEnumerator> Run;
        }

        private static readonly Dictionary<string, Command> Commands = new Dictionary<string, Command>();

        public static void RegisterCommand(string modName, string name, string help,
            Func<string[], Action<JObject>, Action<string>, IEnumerator> run) =>
            Commands[name] = new Command { Mod = modName, Help = help, Run = run };

        public static void UnregisterAll(string modName)
        {
            foreach (var name in Commands.Where(kv => kv.Value.Mod == modName).Select(kv => kv.Key).ToList())
                Commands.Remove(name);
        }

        public static IEnumerable<string> CommandNames => Commands.Keys;

        /// <summary>Runs a typed line whose first word is a registered command (or "help"): prints each
        /// output as JSON and each error. False when no such command.</summary>
        public static bool Run(string line)
        {
            var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return false;
            if (words[0] == "help")
            {
                foreach (var kv in Commands) Console.WriteLine(kv.Key + " (" + kv.Value.Mod + "): " + kv.Value.Help);
                return true;
            }
            if (!Commands.TryGetValue(words[0], out var command)) return false;
            try
            {
                var steps = new Stack<IEnumerator>();
                steps.Push(command.Run(words, o => Console.WriteLine(o.ToString(Formatting.None)),
                    e => Console.WriteLine("error: " + e)));
                while (steps.Count > 0)
                {
                    var top = steps.Peek();
                    if (!top.MoveNext()) steps.Pop();
                    else if (top.Current is IEnumerator inner) steps.Push(inner);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + words[0] + " failed: " + e.Message);
            }
            return true;
        }
    }
}
