/*
 * Gives each test a fresh game session whose settings live in a temporary folder that is deleted
 * on Dispose. Host.Game is static and shared, so test parallelization is turned off for the whole
 * assembly, and only one World exists at a time. Do and Run send console lines. Bike waits for the
 * bike command to be registered, and Json parses its last JSON line.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using ClaudeTools;
using CyleVel.Shared;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MountainBikes.Tests
{
    /// <summary>A world of its own (a fresh game session) with its settings in a temporary folder.</summary>
    internal sealed class World : IDisposable
    {
        internal readonly string Dir = Directory.CreateTempSubdirectory("mountainbikes-").FullName;
        internal readonly string Started;

        internal World(string cfg = null, params string[] args)
        {
            // Must be set before Start, so the plugin reads and writes its cfg in this folder.
            Paths.ConfigPath = Dir;
            if (cfg != null) File.WriteAllText(Path.Combine(Dir, Plugin.Guid + ".cfg"), cfg);
            // Resets the static _helped flag through reflection, so a value set by an earlier
            // World does not carry into this one.
            typeof(GroundVehicle).GetField("_helped", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Started = Host.Game.Start(args);
        }

        internal string Do(string line) => Host.Game.Command(line);
        /// <summary>
        /// Invariant culture keeps the decimal point, for example "wait 0.1" and never "0,1".
        /// </summary>
        internal string Run(float seconds) => Do("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));

        /// <summary>A line for Claude Tools' bike command, once VehicleTools has registered it.</summary>
        internal string Bike(string args)
        {
            // Waits at most 20 rounds of 0.5 s game time for the command to appear, then sends it
            // either way.
            for (int i = 0; i < 20 && !ClaudeToolsPlugin.CommandNames.Contains("bike"); i++) Host.Game.Run(0.5f);
            return Do("bike " + args);
        }

        /// <summary>
        /// Parses the last output line that starts with "{"; an earlier error line is skipped.
        /// </summary>
        internal JObject Json(string args) => JObject.Parse(Bike(args).Split('\n').Last(l => l.StartsWith("{")));

        /// <summary>
        /// Single throws unless exactly one non-null vehicle is loaded.
        /// </summary>
        internal static GroundVehicle Bike1 => GroundVehicle.Loaded.Single(v => v != null);
        /// <summary>
        /// Speed along the bike's facing; it is negative when the bike moves backward.
        /// </summary>
        internal static float Along => Vector3.Dot(Bike1.GetComponent<Rigidbody>().linearVelocity, Bike1.transform.forward);
        internal static Player Me => Player.m_localPlayer;

        public void Dispose()
        {
            Host.Game.Stop();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
