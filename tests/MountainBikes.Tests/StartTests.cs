/*
 * Checks a fresh World's start-up: the log line, a settings file with every setting at its
 * default, a buildable bike piece, and English texts with a fallback for unknown keys.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CyleVel.Shared;
using Xunit;

namespace MountainBikes.Tests
{
    public class StartTests
    {
        [Fact]
        public void Load_WritesEverySettingAtItsDefault_AndLogsLoaded()
        {
            using var w = new World();
            Assert.Contains("[Info   :MountainBikes] MountainBikes 0.1.1 loaded", w.Started);
            string cfg = File.ReadAllText(Path.Combine(w.Dir, "com.quad.mountainbikes.cfg"));
            var want = new[] { "CruiseSpeed = 9.5", "FullSpeed = 15", "ReverseSpeed = 2", "Acceleration = 4.5", "Coasting = 0.8",
                "TurnRate = 120", "Grip = 10", "PedalStamina = 3", "RamDamage = 3", "ShowControls = true",
                "Cost = FineWood:6, Bronze:4, LeatherScraps:4, Resin:6" };
            // Picks each "key = value" line in multiline mode, which leaves out comment and
            // section lines. The lookahead ends the match before an optional carriage return, so
            // Windows line endings don't get into the value.
            var have = Regex.Matches(cfg, @"(?m)^\w+ = .*?(?=\r?$)").Select(m => m.Value).ToArray();
            // Both lists are sorted before comparing, so order doesn't matter, but a missing or
            // extra setting still fails.
            Assert.Equal(want.OrderBy(s => s), have.OrderBy(s => s));
        }

        [Fact]
        public void WorldStart_HammerOffersBike_AndStatusCountsTheBuiltOne()
        {
            using var w = new World();
            Assert.Contains("Mountain bike - A pedal bike", w.Do("pieces"));
            // A new bike is placed at (0, 0, 2) and its cost starts with the default Fine wood x6.
            Assert.StartsWith("built Mountain bike at (0.00, 0.00, 2.00): Fine wood x6", w.Do("build"));
            var status = w.Json("status");
            Assert.False((bool)status["riding"]);
            Assert.Equal(1, (int)status["loaded"]);
        }

        [Fact]
        public void Texts_ReadInEnglish()
        {
            using var w = new World();
            Assert.Contains("built Mountain bike at", w.Do("build"));
            Assert.Equal("Ride: [E] Ride\n", w.Do("hover"));
            Assert.Equal("cruise", Translations.T("mountainbikes_gear_cruise"));
            // An unknown key comes back unchanged instead of throwing.
            Assert.Equal("mountainbikes_no_such_key", Translations.T("mountainbikes_no_such_key"));
        }
    }
}
