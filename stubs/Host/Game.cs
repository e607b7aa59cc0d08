// The host's entry for a console or a test: Start loads the plug-ins as BepInEx's chainloader does and starts a
// world as the game does; Command runs one typed line and returns what it printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using ClaudeTools;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public static partial class Game
    {
        public const float FrameTime = 1f / 60f;
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static GameObject _manager;
        private static Vector3 _move;
        private static bool _run, _block;
        private static GameObject _ward, _water, _stranger;

        public static bool Quitting { get; private set; }
        public static Player Me => Player.m_localPlayer;

        /// <summary>No args: a world of one's own. --server PORT [--no-mod]: this process is the server (without
        /// MountainBikes with --no-mod). --join PORT: a client of the server on 127.0.0.1:PORT.</summary>
        public static string Start(string[] args) => Capture(() =>
        {
            Stop();
            Quitting = false;
            int server = Port(args, "--server"), join = Port(args, "--join");
            bool mod = !args.Contains("--no-mod");

            _manager = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(_manager);
            Chainloader.ManagerObject = _manager;
            Load(typeof(ClaudeToolsPlugin));
            if (mod) Load(typeof(MountainBikes.Plugin));

            foreach (var w in World.Words) Localization.instance.AddWord(w.Key, w.Value);
            new GameObject("_NetworkManager").AddComponent<ZNet>();
            if (server > 0) ZNet.instance.StartServer(server);
            if (join > 0) ZNet.instance.Connect("127.0.0.1", join);
            var (items, prefabs) = World.Content();
            // As the game does: each set up while its holder is inactive, then woken (Awake, and the mod's postfixes).
            var db = new GameObject("_ObjectDB");
            db.SetActive(false);
            db.AddComponent<ObjectDB>().m_items.AddRange(items);
            db.SetActive(true);
            var scene = new GameObject("_ZNetScene");
            scene.SetActive(false);
            scene.AddComponent<ZNetScene>().m_prefabs.AddRange(prefabs.Concat(items));
            scene.SetActive(true);
            World.Ground();
            World.Hud();
            World.Player();
            Console.WriteLine("world started (" + (server > 0 ? "server on port " + server : join > 0 ? "client of port " + join : "single player")
                + (mod ? "" : ", without MountainBikes") + ")");
            EngineLoop.Frame(FrameTime);
        });

        /// <summary>Ends the world and the plug-ins (as quitting the game does).</summary>
        public static void Stop()
        {
            EngineLoop.Reset();
            Chainloader.PluginInfos.Clear();
            MessageHud.Shown.Clear();
            _manager = _ward = _water = _stranger = null;
        }

        private static int Port(string[] args, string flag)
        {
            int i = Array.IndexOf(args, flag);
            return i >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1], Inv) : 0;
        }

        /// <summary>As BepInEx's chainloader: listed, then added to the manager object (its Awake runs).</summary>
        private static void Load(Type type)
        {
            // Unlike BepInEx's chainloader, which scans the plug-in assemblies and orders them by
            // their declared dependencies, this takes the one type it is given and checks no
            // dependency or process attribute before adding it.
            var meta = type.GetCustomAttribute<BepInPlugin>();
            var info = new PluginInfo { Metadata = meta };
            // A GUID that is already listed is overwritten here, where BepInEx's chainloader keeps
            // only one plug-in per GUID and skips the others.
            Chainloader.PluginInfos[meta.GUID] = info;
            Console.WriteLine("[Info   :   BepInEx] Loading [" + meta.Name + " " + meta.Version + "]");
            try { info.Instance = (BaseUnityPlugin)_manager.AddComponent(type); }
            catch (Exception e)
            {
                Console.WriteLine("[Error  :   BepInEx] Error loading [" + meta.Name + "]: " + (e.InnerException ?? e));
                Chainloader.PluginInfos.Remove(meta.GUID);
            }
        }

        private static void Disable()
        {
            if (!Chainloader.PluginInfos.TryGetValue(MountainBikes.Plugin.Guid, out var info)) { Console.WriteLine("MountainBikes is not loaded"); return; }
            Object.DestroyImmediate(info.Instance);
            Chainloader.PluginInfos.Remove(MountainBikes.Plugin.Guid);
            Console.WriteLine("MountainBikes disabled; hammer: " + string.Join(", ", Hammer().Select(p => p.name))
                + "; Claude Tools commands: " + string.Join(", ", ClaudeToolsPlugin.CommandNames));
        }

        /// <summary>Runs one typed line; returns what it printed (it is printed too).</summary>
        public static string Command(string line) => Capture(() =>
        {
            var w = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            string arg = w.Length > 1 ? w[1] : null;
            switch (w[0])
            {
                case "wait": Run(F(arg)); break;
                case "hold": Hold(arg ?? "", F(w.Length > 2 ? w[2] : "1")); break;
                case "move": MoveTo(F(arg), F(w[2])); break;
                case "build": Build(arg); break;
                case "pieces": Pieces(); break;
                case "hover": Hover(arg); break;
                case "use": Use(arg); break;
                case "getoff": GetOff(); break;
                case "remove": Remove(); break;
                case "hud": Hud(); break;
                case "see": See(); break;
                case "me": Status(); break;
                case "creatures": Creatures(); break;
                case "set": Set(line.Trim().Substring(3).Trim()); break;
                case "night": EnvMan.instance.m_dayFraction = 0f; Console.WriteLine("night"); break;
                case "day": EnvMan.instance.m_dayFraction = 0.5f; Console.WriteLine("day"); break;
                case "water": Water(arg); break;
                case "encumbered": Me.m_encumbered = arg != "off"; Console.WriteLine("encumbered " + (Me.m_encumbered ? "on" : "off")); break;
                case "ward": Ward(arg != "off"); break;
                case "flip": Flip(); break;
                case "stranger": Stranger(arg != "off"); break;
                case "enemy": Creature(false); break;
                case "tamed": Creature(true); break;
                case "disable": Disable(); break;
                case "enable": Load(typeof(MountainBikes.Plugin)); break;
                case "reload": Disable(); Load(typeof(MountainBikes.Plugin)); break;
                case "quit": Quitting = true; break;
                case "help": Console.WriteLine(Help); ClaudeToolsPlugin.Run("help"); break;
                default:
                    if (!ClaudeToolsPlugin.Run(line)) Console.WriteLine("unknown command: " + w[0] + " (try help)");
                    break;
            }
        });

        private const string Help =
            "wait S | hold KEYS S (w a s d shift block, joined by +) | move X Z | build [prefab] | pieces | hover [part] | " +
            "use [part] | getoff | remove | hud | see | me | creatures | set SECTION.KEY VALUE | night | day | " +
            "water LEVEL|off | encumbered on|off | ward on|off | flip | stranger on|off | enemy | tamed | disable | enable | reload | quit; " +
            "any other line goes to Claude Tools";

        private static float F(string s) => float.Parse(s, Inv);
        internal static string V(Vector3 v) => string.Format(Inv, "({0:0.00}, {1:0.00}, {2:0.00})", v.x, v.y, v.z);
        internal static string Plain(string text) => Regex.Replace(text ?? "", "<[^>]*>", "");

        /// <summary>Runs the world for a while, feeding the held keys to the player each frame.</summary>
        public static void Run(float seconds)
        {
            for (int i = Mathf.RoundToInt(seconds / FrameTime); i > 0; i--)
            {
                Me?.SetControls(_move, _run, _block);
                EngineLoop.Frame(FrameTime);
            }
        }

        private static void Hold(string keys, float seconds)
        {
            _move = Vector3.zero;
            foreach (var key in keys.ToLowerInvariant().Split('+'))
            {
                if (key == "shift") _run = true;
                else if (key == "block") _block = true;
                else foreach (char c in key)
                    _move += c == 'w' ? Vector3.forward : c == 's' ? Vector3.back : c == 'a' ? Vector3.left : c == 'd' ? Vector3.right : Vector3.zero;
            }
            try { Run(seconds); }
            finally { _move = Vector3.zero; _run = _block = false; Me?.SetControls(Vector3.zero, false, false); }
        }

        private static string Capture(Action action)
        {
            var old = Console.Out;
            var copy = new StringWriter();
            Console.SetOut(new Tee(old, copy));
            try { action(); }
            catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
            finally { Console.SetOut(old); }
            return copy.ToString();
        }

        private sealed class Tee : TextWriter
        {
            private readonly TextWriter _a, _b;
            public Tee(TextWriter a, TextWriter b) { _a = a; _b = b; }
            public override Encoding Encoding => Encoding.UTF8;
            public override void Write(char value) { _a.Write(value); _b.Write(value); }
            public override void Write(string value) { _a.Write(value); _b.Write(value); }
            public override void Flush() => _a.Flush();
        }
    }
}
