using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyleVel.Shared
{
    /// <summary>
    /// What makes one vehicle differ from another: its wheels, handling, rider pose and texts.
    /// The handling values are read through Func so a changed setting takes effect at once.
    /// </summary>
    internal sealed class VehicleSpec
    {
        /// <summary>Prefix of the vehicle's RPC and ZDO keys.</summary>
        public string Id;
        /// <summary>Wheel axles in the vehicle's local space; the first Front of them steer.</summary>
        public Vector3[] Wheels;
        public int Front;
        public float WheelRadius, Travel, Mass;
        /// <summary>Speeds in metres per second, Accel and Coast in metres per second each second,
        /// TurnRate in degrees per second.</summary>
        public Func<float> Cruise, Top, Reverse, Accel, Coast, TurnRate, Grip;
        /// <summary>Stamina per second of pedalling; null: it never tires the rider.</summary>
        public Func<float> Stamina;
        /// <summary>Damage per metre per second over 3; null: no ramming.</summary>
        public Func<float> RamDamage;
        public Vector3 RamCenter, RamSize;
        public float Upright, MinRadius, LateralAccel;
        public bool LeansWithTurn;
        /// <summary>The rider's pose values, handed to VehicleRider.Tune.</summary>
        public Dictionary<string, float> Pose;
        /// <summary>The Claude Tools command's name.</summary>
        public string Command;
        /// <summary>Localization keys, with their $.</summary>
        public string RideKey, RightKey, PaintKey, TooFarKey, TooHeavyKey, HelpKey;
        public Func<bool> ShowHelp;
        public float DustSize;
        public Color[] Paints;
        /// <summary>Pedalled: no engine sound.</summary>
        public bool Engine;
        /// <summary>null: full volume.</summary>
        public Func<float> EngineVolume;
        /// <summary>How far from the seat a player may get on (metres): one standing beside it can.</summary>
        public float UseRange = 2.5f;
    }
}
