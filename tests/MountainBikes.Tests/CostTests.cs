/*
 * Checks that the hammer's mountain bike piece costs what the "3 - Building" Cost setting says,
 * whether read from the config at start or set while running. An unusable cost at start gives the
 * default cost. An unusable cost set while running logs a warning and keeps the last good cost.
 */
using Xunit;

namespace MountainBikes.Tests
{
    public class CostTests
    {
        /// <summary>
        /// A start-up cost with even one rejected entry (Plank here) falls back to the whole
        /// default cost, not to the entries that were good.
        /// </summary>
        [Theory]
        [InlineData(null, "Fine wood x6, Bronze x4, Leather scraps x4, Resin x6 (at Workbench)")]
        [InlineData("[3 - Building]\nCost = Wood:2, Plank:3\n", "Fine wood x6, Bronze x4, Leather scraps x4, Resin x6 (at Workbench)")]
        [InlineData("[3 - Building]\nCost = Wood:12, BronzeNails:30\n", "Wood x12, Bronze nails x30 (at Workbench)")]
        public void HammerBike_CostsWhatCostSays_OrTheDefault(string cfg, string cost)
        {
            // A null cfg starts the world with no config text, so the default cost applies.
            using var w = new World(cfg);
            Assert.Contains("Mountain bike - A pedal bike for roads and trails. Ride it with the movement keys; its rider can paint it. - " + cost, w.Do("pieces"));
        }

        [Fact]
        public void CostSetWhileRunning_GoodOneReachesPiece_MistakeWarnsAndKeepsIt()
        {
            using var w = new World();
            // The spaces around names, colons and commas show that they are trimmed.
            w.Do("set 3 - Building.Cost  Wood : 3 ,BronzeNails:5");
            Assert.Contains("- Wood x3, Bronze nails x5 (at Workbench)", w.Do("pieces"));
            // Each pair is a mistaken cost and the entry the warning must quote: a missing colon,
            // a zero amount, a non-number, and two item names the code rejects.
            foreach (var (cost, entry) in new[] { ("Wood:2, FineWood 6", "FineWood 6"), ("Wood:2, Resin:0", "Resin:0"),
                ("Wood:2, Resin:lots", "Resin:lots"), ("Wood:2, Plank:3", "Plank:3"), ("Wood:2, Raft:1", "Raft:1") })
            {
                Assert.Contains("[Warning:MountainBikes] Cost entry \"" + entry + "\"", w.Do("set 3 - Building.Cost " + cost));
                Assert.Contains("- Wood x3, Bronze nails x5 (at Workbench)", w.Do("pieces"));
            }
        }
    }
}
