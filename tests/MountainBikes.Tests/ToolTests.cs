/*
 * Exercises the bike console command of a fresh World: where the rider's hands end up, each error
 * message, and changing pose numbers with tune. The static World members are imported so Me can be
 * used directly.
 */
using System.Linq;
using CyleVel.Shared;
using UnityEngine;
using Xunit;
using static MountainBikes.Tests.World;

namespace MountainBikes.Tests
{
    public class ToolTests
    {
        [Fact]
        public void Riding_HandsReachTheGrips()
        {
            using var w = new World();
            w.Do("build");
            w.Do("use");
            w.Run(2f);
            var bones = w.Json("bones")["bones"];
            // Reads a bone position reported as an [x, y, z] array.
            Vector3 At(string name) { var a = bones[name]; return new Vector3((float)a[0], (float)a[1], (float)a[2]); }
            // The hands should sit gripDown and gripBack away from each grip marker; aim is
            // subtracted from the marker, and 4 cm of error is allowed.
            var aim = new Vector3(0f, VehicleRider.Tune["gripDown"], VehicleRider.Tune["gripBack"]);
            Assert.InRange(Vector3.Distance(At("LeftHand"), At("marker grip_l") - aim), 0f, 0.04f);
            Assert.InRange(Vector3.Distance(At("RightHand"), At("marker grip_r") - aim), 0f, 0.04f);
        }

        [Fact]
        public void BikeCommand_ErrorPaths()
        {
            using var w = new World();
            Assert.Equal("error: not riding\n", w.Bike("bones"));
            Assert.Equal("error: unknown: wheelie\n", w.Bike("wheelie"));
            // One tune line reports both errors, for the unknown key and for the value that isn't
            // a number.
            string tune = w.Bike("tune nokey 3 lean x");
            Assert.Contains("error: no such number: nokey (they are: lean, head,", tune);
            Assert.Contains("error: not a number: x", tune);
            // lean keeps 44 because its given value "x" was rejected.
            Assert.Equal(44f, VehicleRider.Tune["lean"]);
            w.Do("build");
            Assert.Equal("error: no vehicle with a passenger seat near you\n", w.Bike("sit"));
            // Moving 10 back puts the player out of reach, so ride is refused and the player stays
            // unattached.
            w.Do("move 0 -10");
            Assert.StartsWith("[Center] Too far away to get on\n", w.Bike("ride"));
            w.Run(0.2f);
            Assert.False(Me.IsAttached());
            // "far" lets ride skip the distance check, so the player does get attached.
            w.Bike("ride far");
            w.Run(0.2f);
            Assert.True(Me.IsAttached());
        }

        [Fact]
        public void BikeTune_ChangesThePoseNumbers()
        {
            using var w = new World();
            // The JSON reply holds the new values, and they are also set in VehicleRider.Tune.
            Assert.Equal(30.0, (double)w.Json("tune lean 30 head 10")["tune"]["lean"]);
            Assert.Equal(30f, VehicleRider.Tune["lean"]);
            Assert.Equal(10f, VehicleRider.Tune["head"]);
        }
    }
}
