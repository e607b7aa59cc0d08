/*
 * Rides the bike through the World test harness with held keys and timed runs, then checks its
 * speed, HUD gauge, brakes, ramming, mounting, paint and removal. Along is read as the signed
 * speed along the heading, and it goes negative when backing up. Riding builds a bike and gets on
 * it, and it is the starting point of most tests.
 */
using System.Linq;
using CyleVel.Shared;
using TMPro;
using UnityEngine;
using Xunit;
using static MountainBikes.Tests.World;

namespace MountainBikes.Tests
{
    public class RideTests
    {
        private static World Riding()
        {
            var w = new World();
            w.Do("build");
            // Fails at once if mounting does not give both attachment and control, so the later
            // tests start from a real ride.
            Assert.Contains("attached true, controlling true", w.Do("use"));
            return w;
        }

        [Fact]
        public void Pedalling_ReachesCruise_AndGaugeShowsIt_TillOff()
        {
            using var w = Riding();
            w.Do("set 1 - Driving.FullSpeed 20");
            w.Do("hold w 6");
            Assert.InRange(Along, 9.3f, 9.7f);
            var hud = Hud.instance.m_rootObject;
            var kmh = hud.GetComponentsInChildren<TMP_Text>().Select(t => int.TryParse(t.text, out int n) ? n : -1).Single(n => n >= 0);
            // The gauge text is the speed in km/h, m/s × 3.6, within 3. At about 9.5 m/s it should
            // read near 34.
            Assert.InRange(kmh, Along * 3.6f - 3f, Along * 3.6f + 3f);
            Assert.Contains(hud.GetComponentsInChildren<TMP_Text>(), t => t.text == "cruise" && t.color == GameUi.Warm);
            var fill = hud.GetComponentsInChildren<RectTransform>().Single(r => r.name == "Fill");
            // The bar is full at 72 km/h, which is the FullSpeed of 20 m/s × 3.6. A reading of 34
            // fills it to about 0.47.
            Assert.Equal(kmh / 72f, fill.anchorMax.x, 0.01f);
            w.Do("getoff");
            w.Run(0.1f);
            Assert.Equal("hud: nothing shown\n", w.Do("hud"));
        }

        [Fact]
        public void Mount_GrantedWithHelpOnce_RefusedTooFar()
        {
            using var w = new World();
            w.Do("build");
            w.Do("move 0 -3");
            // Three units away is out of reach. The use goes through but leaves the player
            // unattached.
            Assert.Equal("[Center] Too far away to get on\nused dh_bike(Clone); attached false, controlling false\n", w.Do("use"));
            w.Do("move 0 0");
            Assert.Contains("[TopLeft] W pedal, Shift+W sprint, S or block brake then back up, A/D steer", w.Do("use"));
            w.Do("getoff");
            w.Run(0.5f);
            // Equal, not Contains: a second mount within the same world shows no help line.
            Assert.Equal("used dh_bike(Clone); attached true, controlling true\n", w.Do("use"));
        }

        [Fact]
        public void Braking_StopsThenBacksUpAtReverseSpeed()
        {
            using var w = Riding();
            w.Do("set 1 - Driving.ReverseSpeed 3");
            w.Do("hold w 4");
            float before = Along;
            w.Do("hold s 0.3");
            // After 0.3 s of braking the bike has lost at least 0.5 m/s but is still rolling
            // forward above 1 m/s, so the HUD says brake and not reverse.
            Assert.InRange(Along, 1f, before - 0.5f);
            Assert.Contains("| brake |", w.Do("hud"));
            w.Do("hold s 5");
            // Held long enough, the brake turns into backing up, which settles at ReverseSpeed: -3
            // within 0.2.
            Assert.InRange(Along, -3.2f, -2.8f);
            Assert.Contains("| reverse |", w.Do("hud"));
        }

        [Fact]
        public void Ram_HurtsAnEnemyBySpeed_NeverATamedOne()
        {
            using var w = Riding();
            w.Do("hold w 5");
            float speed = Along;
            w.Do("enemy");
            w.Do("hold w 1.5");
            var enemy = Character.GetAllCharacters().Single(c => c.m_name == "Greyling");
            // The damage is 3 per m/s above 3. For example, a ram at 9 m/s leaves 100 − 6 × 3 = 82
            // health, give or take 1.5.
            Assert.Equal(100f - (speed - 3f) * 3f, enemy.GetHealth(), 1.5f);
            w.Do("hold w 2");
            w.Do("tamed");
            w.Do("hold w 1.5");
            Assert.Contains("Boar (tamed): health 100/100", w.Do("creatures"));
        }

        [Fact]
        public void Paint_StepsThroughColours_AndWraps()
        {
            using var w = new World();
            w.Do("build");
            var paints = GroundVehicle.Spec.Paints;
            for (int i = 1; i <= paints.Length; i++)
            {
                w.Do("use paintspot");
                w.Run(0.6f);
                // Each use advances the paint by one from the first colour, and the last use wraps
                // to index 0. With four paints the checks expect 1, 2, 3, 0.
                var c = paints[i % paints.Length];
                // Builds the #RRGGBB form that see prints, rounding each channel to 0–255.
                string hex = "#" + string.Concat(new[] { c.r, c.g, c.b }.Select(x => Mathf.RoundToInt(x * 255f).ToString("X2")));
                Assert.Contains("colours: " + hex + " on ", w.Do("see"));
            }
        }

        [Fact]
        public void Remove_RefusedWhileRidden_AllowedOnceOff()
        {
            using var w = Riding();
            Assert.Equal("[Center] Can't remove this right now\n", w.Do("remove"));
            Assert.Single(GroundVehicle.Loaded);
            w.Do("getoff");
            w.Run(0.5f);
            Assert.Equal("removed Mountain bike\n", w.Do("remove"));
            w.Run(0.1f);
            // Removal takes a frame to clear the list, so the check allows a destroyed entry that
            // reads as null.
            Assert.DoesNotContain(GroundVehicle.Loaded, v => v != null);
        }
    }
}
