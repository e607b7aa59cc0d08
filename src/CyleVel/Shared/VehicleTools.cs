using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CyleVel.Shared
{
    /// <summary>
    /// Test commands for working on a vehicle's rider: mount it, sit down, get off, read out the
    /// state and tune the seated pose, all through Claude Tools. Claude Tools is found by its
    /// plugin id and called by reflection, so there is no reference to it and nothing changes if
    /// it is not installed.
    /// </summary>
    internal static class VehicleTools
    {
        private static BaseUnityPlugin _claudeTools;
        private static float _next;
        private static string _modName;
        private static readonly HarmonyLib.AccessTools.FieldRef<Player, string> AttachAnim =
            HarmonyLib.AccessTools.FieldRefAccess<Player, string>("m_attachAnimation");
        private static readonly HarmonyLib.AccessTools.FieldRef<Character, ZSyncAnimation> ZAnim =
            HarmonyLib.AccessTools.FieldRefAccess<Character, ZSyncAnimation>("m_zanim");

        /// <summary>Looks every five seconds, since Claude Tools can turn up or go away.</summary>
        public static void Update(string modName)
        {
            // This runs at most once every five seconds of real time, so pausing or slowing the
            // game does not hold it up.
            if (Time.unscaledTime < _next)
                return;
            _next = Time.unscaledTime + 5f;
            _modName = modName;

            // Registering happens only when the instance differs from the one last seen, so Claude
            // Tools gets the command again after a reload.
            BaseUnityPlugin claudeTools = Chainloader.PluginInfos.TryGetValue("com.quad.claudetools", out PluginInfo info)
                ? info.Instance : null;
            // Returning here without recording the instance means the check runs again five
            // seconds later, until the vehicle spec and its command name exist.
            if (claudeTools == _claudeTools || GroundVehicle.Spec == null || GroundVehicle.Spec.Command == null)
                return;
            _claudeTools = claudeTools;
            // When Claude Tools goes away, the stored instance is cleared, so the command is
            // registered afresh if it comes back.
            if (claudeTools == null)
                return;
            try
            {
                // A missing method leaves register null and nothing is called. A call that throws
                // only logs a warning.
                MethodInfo register = claudeTools.GetType().GetMethod("RegisterCommand", BindingFlags.Public | BindingFlags.Static);
                register?.Invoke(null, new object[]
                {
                    modName,
                    GroundVehicle.Spec.Command,
                    GroundVehicle.Spec.Command + " status | anims [text] | ride [far] | sit | off | base <attach animation> | pose on|off | tune [<key> <value>]... | bones: the rider's pose on a vehicle, for working on it",
                    (Func<string[], Action<JObject>, Action<string>, IEnumerator>)Command
                });
            }
            catch (Exception e)
            {
                Debug.LogWarning("[" + modName + "] Could not add the test command to Claude Tools: " + e.Message);
            }
        }

        public static void Unregister()
        {
            try
            {
                // Nothing happens if Claude Tools was never found, and any failure is ignored.
                _claudeTools?.GetType().GetMethod("UnregisterAll", BindingFlags.Public | BindingFlags.Static)
                    ?.Invoke(null, new object[] { _modName });
            }
            catch (Exception)
            {
            }
            // Forgotten, so the next Update registers the command again with the same Claude Tools.
            _claudeTools = null;
        }

        /// <summary>
        /// The nearest loaded vehicle, optionally only among those the filter accepts.
        /// </summary>
        private static GroundVehicle Nearest(Player me, Func<GroundVehicle, bool> where = null)
        {
            // Destroyed vehicles compare equal to null in Unity and are skipped. With none left,
            // this is null.
            return GroundVehicle.Loaded
                .Where(v => v != null && (where == null || where(v)))
                .OrderBy(v => Vector3.Distance(v.transform.position, me.transform.position))
                .FirstOrDefault();
        }

        private static IEnumerator Command(string[] args, Action<JObject> output, Action<string> error)
        {
            Player me = Player.m_localPlayer;
            if (me == null)
            {
                error("no player in the world");
                yield break;
            }
            // The first argument is dropped, so the subcommand is read from the second. With none
            // given, the subcommand is status.
            args = args.Skip(1).ToArray();
            string sub = args.Length > 0 ? args[0].ToLowerInvariant() : "status";
            GroundVehicle riding = VehicleRider.RidingOf(me);
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (sub)
            {
                // Everything at once, for getting a picture of the rider.
                case "status":
                    // Speed is rounded to one decimal and is 0 when not riding.
                    output(new JObject
                    {
                        ["riding"] = riding != null,
                        ["passenger"] = VehicleRider.PassengerOf(me) != null,
                        ["attached"] = me.IsAttached(),
                        ["animation"] = AttachAnim(me),
                        ["base"] = GroundVehicle.AttachAnimation,
                        ["pose"] = VehicleRider.Enabled,
                        ["tune"] = JObject.FromObject(VehicleRider.Tune),
                        ["loaded"] = GroundVehicle.Loaded.Count(),
                        ["speed"] = riding != null ? Math.Round(riding.Speed, 1) : 0,
                        ["animatorUpdate"] = me.GetComponentInChildren<Animator>()?.updateMode.ToString()
                    });
                    yield break;

                // Every bool parameter on the player's animator whose name contains the text, every
                // one if left off: for finding the name of an attach animation.
                case "anims":
                    Animator animator = me.GetComponentInChildren<Animator>();
                    if (animator == null)
                    {
                        error("no animator on the player");
                        yield break;
                    }
                    // An empty text is contained in every name, so leaving it off lists every
                    // bool.
                    string contains = args.Length > 1 ? args[1].ToLowerInvariant() : "";
                    JArray bools = new JArray();
                    AnimatorControllerParameter[] parameters = animator.parameters;
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        AnimatorControllerParameter p = parameters[i];
                        if (p.type == AnimatorControllerParameterType.Bool && p.name.ToLowerInvariant().Contains(contains))
                            bools.Add(p.name);
                    }
                    output(new JObject { ["bools"] = bools });
                    yield break;

                // The attach animation the rider is put in, for vehicles from now on, on the seats
                // of those already loaded, and on a ride already under way, so it can be tried out
                // without editing and compiling.
                case "base":
                    if (args.Length < 2)
                    {
                        error("base <attach animation> (see: anims attach)");
                        yield break;
                    }
                    string animation = args[1];
                    // This is set first so that vehicles loaded from now on get it; those already
                    // loaded are given it below.
                    GroundVehicle.AttachAnimation = animation;
                    // The seat of every vehicle already in the world gets it too.
                    foreach (Chair chair in GroundVehicle.Loaded.Where(v => v != null).Select(v => v.GetComponentInChildren<Chair>(true)).Where(c => c != null))
                        chair.m_attachAnimation = animation;
                    if (riding != null && me.IsAttached())
                    {
                        // A ride already under way has its bool set, so the old bool is cleared
                        // and the new one set.
                        string old = AttachAnim(me);
                        // The old bool is cleared before the new one is set, so giving the same
                        // name again leaves the bool true.
                        ZAnim(me).SetBool(old, false);
                        ZAnim(me).SetBool(animation, true);
                        AttachAnim(me) = animation;
                    }
                    output(new JObject { ["base"] = animation, ["appliedToRider"] = riding != null });
                    yield break;

                // Mount the nearest loaded vehicle with a seat; "far" is passed on to Mount.
                case "ride":
                    bool far = args.Length > 1 && args[1].ToLowerInvariant() == "far";
                    GroundVehicle toRide = Nearest(me, v => v.Seat != null);
                    if (toRide == null)
                    {
                        error("none loaded near you");
                        yield break;
                    }
                    toRide.Mount(me, far);
                    output(new JObject { ["mounting"] = true, ["distance"] = Math.Round(Vector3.Distance(toRide.transform.position, me.transform.position), 1) });
                    yield break;

                // Use the seat of the nearest vehicle with a passenger seat, as pressing the key on
                // it would.
                case "sit":
                    GroundVehicle toSit = Nearest(me, v => v.PassengerSeat != null);
                    // Only an active Chair under that vehicle is found. With none, this gives the
                    // same error as when no vehicle is near.
                    Chair chairToSit = toSit != null ? toSit.GetComponentInChildren<Chair>() : null;
                    if (chairToSit == null)
                    {
                        error("no vehicle with a passenger seat near you");
                        yield break;
                    }
                    chairToSit.Interact(me, false, false);
                    output(new JObject { ["sitting"] = me.IsAttached() });
                    yield break;

                case "off":
                    // Doodad control is stopped whether or not the player is attached; AttachStop
                    // runs only when attached.
                    me.StopDoodadControl();
                    if (me.IsAttached())
                        me.AttachStop();
                    output(new JObject { ["off"] = true });
                    yield break;

                case "pose":
                    // Anything but "off", including no argument at all, turns the pose on.
                    VehicleRider.Enabled = args.Length < 2 || args[1].ToLowerInvariant() != "off";
                    output(new JObject { ["pose"] = VehicleRider.Enabled });
                    yield break;

                // Change the pose's settings by name, so the numbers can be turned until the seat
                // looks right, and two or three values in one call.
                case "tune":
                    // Arguments are read as key and value pairs from the second one on, and an
                    // unpaired last key is ignored. A bad key or number reports an error, but the
                    // other pairs are still applied and the settings are still output.
                    for (int i = 1; i + 1 < args.Length; i += 2)
                    {
                        if (!VehicleRider.Tune.ContainsKey(args[i]))
                            error("no such number: " + args[i] + " (they are: " +
                                  string.Join(", ", VehicleRider.Tune.Keys) + ")");
                        else if (float.TryParse(args[i + 1], NumberStyles.Float, inv, out float value))
                            VehicleRider.Tune[args[i]] = value;
                        else
                            error("not a number: " + args[i + 1]);
                    }
                    output(new JObject { ["tune"] = JObject.FromObject(VehicleRider.Tune) });
                    yield break;

                // Where each bone of the player model was after the pose, and the player's root,
                // expressed in the vehicle's own frame.
                case "bones":
                    if (riding == null)
                    {
                        error("not riding");
                        yield break;
                    }
                    JObject bone = new JObject();
                    foreach (KeyValuePair<string, Vector3> b in VehicleRider.Last)
                        bone[b.Key] = new JArray(Math.Round(b.Value.x, 3), Math.Round(b.Value.y, 3), Math.Round(b.Value.z, 3));
                    Vector3 root = riding.PoseFrame.InverseTransformPoint(me.transform.position);
                    output(new JObject
                    {
                        ["note"] = "after the pose, metres in the vehicle's frame: x right, y up, z forward",
                        ["playerRoot"] = new JArray(Math.Round(root.x, 3), Math.Round(root.y, 3), Math.Round(root.z, 3)),
                        ["bones"] = bone
                    });
                    yield break;

                default:
                    error("unknown: " + sub);
                    yield break;
            }
        }
    }
}
