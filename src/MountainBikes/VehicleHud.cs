/*
 * Draws a speed gauge on the game HUD while the local player rides a vehicle. Tick runs every
 * frame: with no vehicle it hides the panel, otherwise Show builds the panel when needed and
 * refreshes the speed, gear label and bar. The panel and its labels are shared static state, built
 * by Build and dropped by Destroy. Build returns false until the HUD root exists and is ready, so
 * Show simply retries on the next frame.
 */
using System.Linq;
using CyleVel.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MountainBikes
{
    /// <summary>The bike's gauge, drawn on the main HUD while riding: bottom right,
    /// above the quick-slot bar.</summary>
    internal static class VehicleHud
    {
        private const string Name = "MountainBikeGauge";
        private static RectTransform _panel;
        private static RectTransform _bar;
        private static TMP_Text _speed, _unit, _gear;

        /// <summary>
        /// The last text written to each label, so labels are only rewritten when the value
        /// changes.
        /// </summary>
        private static string _speedShown, _gearShown;

        internal static void Tick()
        {
            var v = GroundVehicle.Riding(Player.m_localPlayer);
            if (v == null) { Hide(); return; }
            Show(v);
        }

        private static void Show(GroundVehicle v)
        {
            if (_panel == null && !Build()) return;
            if (!_panel.gameObject.activeSelf) _panel.gameObject.SetActive(true);

            // The sign is dropped and metres per second become km/h: 4.2 m/s gives 15.12, shown as
            // "15".
            float kmh = Mathf.Abs(v.Speed) * 3.6f;
            string speed = Mathf.RoundToInt(kmh).ToString();
            if (speed != _speedShown) { _speed.text = speed; _speedShown = speed; }

            // The gear the vehicle reports, as text and colour.
            string gear;
            Color gearColor;
            // Any code not listed, including 0, falls to the idle label.
            switch (v.Gear)
            {
                case 2: gear = "mountainbikes_gear_full"; gearColor = GameUi.Gold; break;
                case 1: gear = "mountainbikes_gear_cruise"; gearColor = GameUi.Warm; break;
                case 4: gear = "mountainbikes_gear_brake"; gearColor = GameUi.Warn; break;
                case 3: gear = "mountainbikes_gear_reverse"; gearColor = GameUi.Warn; break;
                default: gear = "mountainbikes_gear_idle"; gearColor = GameUi.Dim; break;
            }
            // Compares keys rather than translated text, so translating only happens when the gear
            // changes.
            if (gear != _gearShown)
            {
                _gear.text = Translations.T(gear);
                _gear.color = gearColor;
                _gearShown = gear;
            }

            // Full at full speed; it turns to the warning colour while going backwards.
            float max = Mathf.Max(1f, Plugin.TopSpeed.Value * 3.6f);
            // Max keeps the divisor at least 1; with TopSpeed at 15 m/s the scale is 54 km/h, so
            // riding at 27 km/h fills half the bar.
            GameUi.SetBar(_bar, kmh / max, null,
                v.Speed < -0.3f ? GameUi.Warn : GameUi.Gold);
        }

        internal static void Hide()
        {
            if (_panel != null && _panel.gameObject.activeSelf)
                _panel.gameObject.SetActive(false);
        }

        internal static void Destroy()
        {
            if (_panel != null) UnityEngine.Object.Destroy(_panel.gameObject);
            // Nulling the panel makes the next Show call Build again.
            _panel = null;
        }

        private static bool Build()
        {
            var parent = GameUi.HudRoot;
            if (parent == null || !GameUi.Ready()) return false;
            // Removes any panel already under the HUD root with this name, so only one gauge is
            // ever shown.
            foreach (var old in parent.Cast<Transform>().Where(t => t.name == Name).ToList())
                UnityEngine.Object.Destroy(old.gameObject);

            _panel = GameUi.Board(parent, Name, Vector2.zero, new Vector2(250f, 100f));
            // Anchoring and pivoting at the bottom-right corner makes the offset count from that
            // corner: 40 left and 160 up.
            _panel.anchorMin = _panel.anchorMax = new Vector2(1f, 0f);
            _panel.pivot = new Vector2(1f, 0f);
            _panel.anchoredPosition = new Vector2(-40f, 160f); // above the quick-slot bar

            _speed = GameUi.Label(_panel, "0", new Vector2(14, -6), new Vector2(100, 52),
                40, GameUi.Warm, GameUi.Serif, TextAlignmentOptions.BottomRight);
            _speed.fontStyle = FontStyles.Bold;
            _unit = GameUi.Label(_panel, Translations.T("mountainbikes_kmh"), new Vector2(120, -34), new Vector2(60, 24),
                16, GameUi.Dim, null, TextAlignmentOptions.BottomLeft);
            _gear = GameUi.Label(_panel, "", new Vector2(124, -10), new Vector2(112, 26),
                18, GameUi.Dim, null, TextAlignmentOptions.TopRight);
            _gear.textWrappingMode = TextWrappingModes.NoWrap;
            _bar = GameUi.Bar(_panel, new Vector2(14, -68), new Vector2(222, 18), 0f, GameUi.Gold, null, 15f);

            // Clearing the caches forces the new labels to be filled on the first Show.
            _gearShown = null;
            _speedShown = null;
            return true;
        }
    }
}
