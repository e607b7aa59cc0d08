using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using CyleVel.Shared;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MountainBikes
{
    /// <summary>Mountain Bikes (BepInEx)
    ///
    /// A bike you ride pedalling forward, built with the hammer at a workbench and painted
    /// by the rider. Its gauge sits at the bottom right of the screen. Built on the shared
    /// vehicle code (VehicleKit / GroundVehicle / VehicleRider / VehicleLook).
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.quad.mountainbikes";
        public const string Name = "MountainBikes";
        public const string Version = "0.1.1";

        internal static Plugin Instance;
        internal static ManualLogSource Log;
        internal static ServerSettings Synced;

        /// <summary>
        /// The fallback cost: Build uses it when the configured Cost does not apply. It has the
        /// same "Prefab:amount, ..." form as Cost.
        /// </summary>
        internal const string DefaultCost = "FineWood:6, Bronze:4, LeatherScraps:4, Resin:6";

        /// <summary>
        /// GroundVehicle.Spec reads these through lambdas, not copied values. A value changed
        /// later, including one synced from the server, takes effect without rebuilding Spec.
        /// </summary>
        internal static ConfigEntry<float> Cruise, TopSpeed, Reverse, Accel, Coast, TurnRate,
            Grip, PedalStamina, RamDamage;
        internal static ConfigEntry<bool> Help;
        internal static ConfigEntry<string> Cost;

        /// <summary>
        /// Set by the ServerChanged handler and cleared by Update once the message is shown. The
        /// warning appears once per change that reports the server mod missing, not every frame.
        /// </summary>
        private static bool _tellNoServer;
        private Harmony _harmony;

        private void Awake()
        {
            Translations.Load(this);
            Instance = this;
            // Log must be set before Things.Register below, which logs through Plugin.Log.
            Log = Logger;
            // Synced first: every binding below goes through it. Cost too - it is the
            // hammer recipe, one bike for the server.
            Synced = new ServerSettings(Guid, Config, Logger);
            // Every Bind after this would write the whole file: cache them, save once.
            Config.SaveOnConfigSet = false;

            Cruise = Synced.Add(Config.Bind("1 - Driving", "CruiseSpeed", 9.5f,
                new ConfigDescription(
                    "How fast it goes pedalling with W (metres per second; a walking player does " +
                    "about 5, running about 7). [Synced with Server]",
                    new AcceptableValueRange<float>(3f, 30f))));
            TopSpeed = Synced.Add(Config.Bind("1 - Driving", "FullSpeed", 15f,
                new ConfigDescription(
                    "How fast it goes sprinting with Shift+W, which tires you out faster " +
                    "(metres per second). [Synced with Server]",
                    new AcceptableValueRange<float>(3f, 40f))));
            Reverse = Synced.Add(Config.Bind("1 - Driving", "ReverseSpeed", 2f,
                new ConfigDescription("How fast it backs up holding S once stopped " +
                                      "(metres per second). [Synced with Server]",
                    new AcceptableValueRange<float>(1f, 10f))));
            Accel = Synced.Add(Config.Bind("1 - Driving", "Acceleration", 4.5f,
                new ConfigDescription(
                    "How quickly it picks up speed (metres per second, each second). Braking is " +
                    "stronger. [Synced with Server]",
                    new AcceptableValueRange<float>(1f, 20f))));
            Coast = Synced.Add(Config.Bind("1 - Driving", "Coasting", 0.8f,
                new ConfigDescription("How quickly it slows down with nothing held " +
                                      "(metres per second, each second). [Synced with Server]",
                    new AcceptableValueRange<float>(0.5f, 10f))));
            TurnRate = Synced.Add(Config.Bind("1 - Driving", "TurnRate", 120f,
                new ConfigDescription(
                    "The fastest it can turn (degrees per second), at low speed. Faster, it turns " +
                    "on a wider circle. [Synced with Server]",
                    new AcceptableValueRange<float>(20f, 200f))));
            Grip = Synced.Add(Config.Bind("1 - Driving", "Grip", 10f,
                new ConfigDescription(
                    "How much it holds its line in a turn instead of sliding sideways (higher " +
                    "grips more). [Synced with Server]",
                    new AcceptableValueRange<float>(0.5f, 10f))));
            PedalStamina = Synced.Add(Config.Bind("1 - Driving", "PedalStamina", 3f,
                new ConfigDescription(
                    "How much stamina pedalling costs each second (sprinting costs three times " +
                    "that). Coasting and braking are free. At 0 it never tires you. [Synced with " +
                    "Server]",
                    new AcceptableValueRange<float>(0f, 20f))));
            RamDamage = Synced.Add(Config.Bind("4 - Combat", "RamDamage", 3f,
                new ConfigDescription(
                    "Blunt damage to an enemy you ride into, for each metre per second over 3. " +
                    "Players and tamed animals are never hurt; 0 turns it off. [Synced with Server]",
                    new AcceptableValueRange<float>(0f, 50f))));

            Help = Config.Bind("2 - Look", "ShowControls", true,
                "Show the controls the first time you get on in a session.");

            // Built with the hammer at a workbench. One bike for the world, so this one is
            // synced: what the server says wins, and a changed value reaches everyone.
            Cost = Synced.Bind("3 - Building", "Cost", DefaultCost,
                "What a mountain bike costs to build with the hammer (at a workbench). Item " +
                "prefab names and amounts, separated by commas, like " +
                "FineWood:12, BronzeNails:30 (Claude Tools' `prefabs <text>` shows exact names). " +
                "A cost with a mistake in it keeps the last good one.");
            // ApplyCost does nothing while the prefab has not been built. Build applies the
            // current Cost itself, so a change made before then is not lost.
            Cost.SettingChanged += (s, e) => Things.ApplyCost();

            // One line, as the server changes.
            Synced.ServerChanged += () => _tellNoServer =
                Synced.Server == ServerSettings.ServerMod.Missing;
            // Saving is turned back on and the file written once, so new entries appear with their
            // defaults after a single write.
            Config.SaveOnConfigSet = true;
            Config.Save();

            // Spec must be in place before Things.Register below. Build adds GroundVehicle, which
            // reads it, and VehicleRider.Init takes it on the next line.
            GroundVehicle.Spec = new VehicleSpec
            {
                Id = "dh_bike",
                Wheels = Model.Wheels, Front = 1,
                WheelRadius = Model.WheelRadius, Travel = 0.2f,
                Mass = 120f,
                Cruise = () => Cruise.Value, Top = () => TopSpeed.Value,
                Reverse = () => Reverse.Value,
                Accel = () => Accel.Value, Coast = () => Coast.Value,
                TurnRate = () => TurnRate.Value, Grip = () => Grip.Value,
                Stamina = () => PedalStamina.Value,
                Upright = 4f,
                RamDamage = () => RamDamage.Value, RamCenter = new Vector3(0, 0.7f, 0.75f),
                RamSize = new Vector3(0.6f, 1f, 0.9f),
                // A bike turns on its wheels, so it swings wide at speed. MinRadius is a floor
                // on the turning circle; LateralAccel caps how hard it can be pushed in a turn.
                MinRadius = 2f, LateralAccel = 11f,
                LeansWithTurn = true,
                // How the rider sits on it (VehicleRider.cs).
                Pose = new Dictionary<string, float> {
                    { "lean", 44f }, { "head", 34f },
                    { "hipsDown", 0.06f },
                    { "gripBack", 0f }, { "gripDown", 0.02f },
                    { "kneeOut", 0.12f }, { "steerLean", 3f },
                    { "toeDown", 0.15f }, { "rock", 0.05f },
                    { "elbowOut", 0.6f }
                },
                Command = "bike", RideKey = "$mountainbikes_ride",
                TooFarKey = "$mountainbikes_too_far", TooHeavyKey = "$mountainbikes_too_heavy",
                HelpKey = "$mountainbikes_help", ShowHelp = () => Help.Value,
                PaintKey = "$mountainbikes_paint", RightKey = "$mountainbikes_right",
                DustSize = 0.55f,
                Paints = new[]
                {
                    new Color(0.18f, 0.50f, 0.25f), // green
                    new Color(0.66f, 0.10f, 0.08f), // red
                    new Color(0.15f, 0.30f, 0.65f), // blue
                    new Color(0.85f, 0.40f, 0.10f), // orange
                    new Color(0.08f, 0.08f, 0.09f), // black
                    new Color(0.90f, 0.88f, 0.80f), // white
                    new Color(0.50f, 0.20f, 0.60f)  // purple
                }
            };
            VehicleRider.Init(GroundVehicle.Spec);

            // Patches go in before the first Register. The Awake postfixes then register the bike
            // on every later world load. The direct call below covers a scene that already exists;
            // Register returns at once when there is none.
            _harmony = new Harmony(Guid);
            _harmony.PatchAll(typeof(Plugin).Assembly);

            Things.Register();
            Logger.LogInfo(Name + " " + Version + " loaded");
        }

        private void Update()
        {
            Synced?.Update();
            VehicleHud.Tick();
            VehicleTools.Update(Name);
            // Waits for a local player, since the message is shown through it. Until then the flag
            // stays set and is checked again each frame.
            if (_tellNoServer && Player.m_localPlayer != null)
            {
                _tellNoServer = false;
                Player.m_localPlayer.Message(MessageHud.MessageType.Center,
                    "$mountainbikes_server_missing");
            }
        }

        /// <summary>Pose the rider over the bike this frame (see VehicleRider.cs).</summary>
        private void LateUpdate()
        {
            VehicleRider.Late();
        }

        private void OnDestroy()
        {
            // Harmony patches come off before Things.Unregister, so no Awake postfix can put the
            // piece back while the mod is being torn down.
            VehicleRider.Reset();
            VehicleTools.Unregister();
            _harmony?.UnpatchSelf();
            VehicleHud.Destroy();
            // Off the bike first, so its seat is released before Unregister takes the bike away.
            if (GroundVehicle.Riding(Player.m_localPlayer) != null) Player.m_localPlayer.StopDoodadControl();
            Things.Unregister();
            Synced?.Dispose();
            Translations.Unload();
            // Another instance may already have replaced this one; only our own reference is
            // cleared.
            if (Instance == this) Instance = null;
        }
    }
}
