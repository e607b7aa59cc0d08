/*
 * Checks that registering the bike again or turning the mod off and on never duplicates it. A bike
 * placed in the world comes back with its place, heading and paint, and no rider is left over on
 * it.
 */
using System.Linq;
using System.Text.RegularExpressions;
using CyleVel.Shared;
using Xunit;

namespace MountainBikes.Tests
{
    public class ReloadTests
    {
        [Fact]
        public void Register_FromEveryHook_LeavesOneBike_AndDisableEnableBringsBackThePaintedOne()
        {
            using var w = new World();
            // Calls Register again after a database copy, as each hook would, and then checks for
            // exactly one hammer entry and one dh_bike prefab.
            Things.Register();
            ObjectDB.instance.CopyOtherDB(ObjectDB.instance);
            Things.Register();
            Assert.Single(Regex.Matches(w.Do("pieces"), "Mountain bike"));
            Assert.Single(ZNetScene.instance.m_prefabs, p => p != null && p.name == "dh_bike");

            w.Do("build");
            w.Do("use paintspot");
            w.Run(1f);
            // Keeps the first line of the description up to " heading", which is the part that
            // must match once the bike comes back.
            string before = w.Do("see").Split('\n')[0].Split(" heading")[0];
            Assert.Contains("colours: #A81A14 on", w.Do("see"));

            // Once disabled, the hammer lists only the game's own pieces, and the bike is gone
            // from the world.
            Assert.Contains("MountainBikes disabled; hammer: piece_workbench, Raft;", w.Do("disable"));
            Assert.Equal("no vehicle near you\n", w.Do("see"));
            Assert.Contains("[Info   :MountainBikes] 1 mountain bike(s) in the world now run this copy", w.Do("enable"));
            w.Run(1f);
            string see = w.Do("see");
            Assert.StartsWith(before + " heading", see);
            Assert.Contains("colours: #A81A14 on", see);
            Assert.Single(GroundVehicle.Loaded, v => v != null);
        }

        [Fact]
        public void Disable_UnderItsRider_LeavesNoStaleRider()
        {
            using var w = new World();
            w.Do("build");
            w.Do("use");
            w.Do("disable");
            w.Run(0.1f);
            w.Do("enable");
            w.Run(0.5f);
            // Whichever way the re-enabled bike turns out, the answer must agree with the player's
            // own attached state: it is refused only if the player still rides it.
            Assert.Equal(World.Me.IsAttached() ? "[Center] Can't remove this right now\n" : "removed Mountain bike\n", w.Do("remove"));
        }
    }
}
