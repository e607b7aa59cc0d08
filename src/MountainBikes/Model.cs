/*
 * Builds the visual model of a mountain bike as a transform hierarchy under a caller-supplied
 * root. Every part is placed under a "Model" → "lean" chain, so tilting lean tilts the whole bike.
 * The parts that move on their own get their own nodes. The cockpit hangs from "handlebars" at a
 * fixed pivot, the crank set from "cranks" at the crank axle, and each wheel's turning parts from
 * a "spin" node. Named empty markers for grips, feet and seat are left in the hierarchy. Four
 * local helpers share the lean and bars nodes and the pivot, so those must exist before any helper
 * is called. The static wheel constants are shared by the model geometry and by whatever reads
 * Wheels.
 */
using CyleVel.Shared;
using UnityEngine;

namespace MountainBikes
{
    internal static class Model
    {
        /// <summary>
        /// The axle height in Wheels, so each tyre's bottom touches y 0.
        /// </summary>
        internal const float WheelRadius = 0.36f;
        /// <summary>
        /// Sets the tyre mesh width and the spacing of the tread lugs. It is also the derailleur
        /// box's height, so changing it reshapes that box too.
        /// </summary>
        internal const float WheelWidth = 0.1f;
        /// <summary>
        /// Passed to the tyre mesh builder and, reduced by 0.022, to the rim mesh. It also sets the
        /// kickstand's mounting height, so changing it moves the stand.
        /// </summary>
        internal const float RimRadius = 0.3f;

        /// <summary>
        /// Build reads index 0 as the front axle (z 0.62) and index 1 as the rear (z -0.62), so
        /// this order matters; the wheelbase is 1.24. The wheel loop makes one wheel node per
        /// entry.
        /// </summary>
        internal static readonly Vector3[] Wheels = { new Vector3(0f, WheelRadius, 0.62f), new Vector3(0f, WheelRadius, -0.62f) };
        /// <summary>
        /// Only read by Build, which places the "seat" marker here on the lean node.
        /// </summary>
        internal static readonly Vector3 SeatPoint = new Vector3(0f, 0.51f, -0.13f);

        /// <summary>
        /// Creates an empty child whose localPosition is `at` in the parent's own space. SetParent
        /// with false keeps it from being shifted to preserve a world position.
        /// </summary>
        internal static Transform Marker(Transform parent, string name, Vector3 at)
        {
            var go = new GameObject(name).transform;
            go.SetParent(parent, false);
            go.localPosition = at;
            return go;
        }

        // built from tube lines between the frame's joints, all hung under one "lean" node.
        internal static void Build(Transform root)
        {
            // Each material is looked up once by name and shared by every part that uses it.
            var paint = VehicleLook.Of("Green");
            var frame = VehicleLook.Of("Frame");
            var seat = VehicleLook.Of("Seat");
            var chrome = VehicleLook.Of("Chrome");
            var tyre = VehicleLook.Of("Tyre");
            var cream = VehicleLook.Of("Cream");
            var red = VehicleLook.Of("Red");
            var silver = VehicleLook.Of("Silver");
            var lensHead = VehicleLook.Of("LensHead");
            var lensTail = VehicleLook.Of("LensTail");
            // The hierarchy is root → Model → lean, and every part below is parented under lean or
            // one of its children.
            var model = new GameObject("Model").transform;
            model.SetParent(root, false);
            var lean = new GameObject("lean").transform;
            lean.SetParent(model, false);

            // Joint points are in lean-local space: x is across the bike (0 is the centre plane),
            // y is up and z is forward, since the front axle has positive z.
            var bb = new Vector3(0f, 0.31f, -0.02f);
            var head = new Vector3(0f, 0.925f, 0.4f);
            var neck = new Vector3(0f, 0.785f, 0.45f);
            var seatLug = new Vector3(0f, 0.905f, -0.125f);
            var topTo = new Vector3(0f, 0.855f, -0.11f);
            var rearAxle = Wheels[1];
            var frontAxle = Wheels[0];

            // the frame is one straight run of tube from end to end, not boxes standing on a plate.
            FrameTube("paint_headtube", neck, head, 0.036f, 0.036f, paint);
            // The top tube ends at topTo, the same point the seat stays start from, so moving one
            // joint keeps them meeting.
            FrameTube("paint_toptube", new Vector3(0f, 0.885f, 0.41f), topTo, 0.027f, 0.022f, paint);
            FrameTube("paint_downtube", new Vector3(0f, 0.8f, 0.44f), bb, 0.040f, 0.03f, paint);
            FrameTube("paint_seattube", bb, seatLug, 0.027f, 0.022f, paint);
            // side is -1 for the left copy and +1 for the right; every x offset is multiplied by
            // it to mirror the parts.
            foreach (float side in new[] { -1f, 1f })
            {
                // Chain and seat stays both end at the rear axle offset ±0.058 in x, where the
                // dropout boxes sit, so the three stay aligned.
                FrameTube("paint_chainstay", bb + new Vector3(side * 0.03f, 0f, 0f), rearAxle + new Vector3(side * 0.058f, 0f, 0f), 0.021f, 0.015f, paint);
                FrameTube("paint_seatstay", topTo + new Vector3(side * 0.02f, 0f, 0f), rearAxle + new Vector3(side * 0.058f, 0.01f, 0f), 0.014f, 0.011f, paint);
                // The name concatenates the float, giving "paint_dropout_-1" and
                // "paint_dropout_1".
                FrameShape(PrimitiveType.Cube, "paint_dropout_" + side, rearAxle + new Vector3(side * 0.058f, 0f, 0f), new Vector3(0.012f, 0.07f, 0.05f), paint);
            }
            FrameTube("seatpost", seatLug, new Vector3(0f, 1.075f, -0.165f), 0.015f, 0.015f, frame);
            FrameShape(PrimitiveType.Cube, "seat_clamp", seatLug + new Vector3(0f, 0.012f, 0f), new Vector3(0.05f, 0.022f, 0.03f), silver);
            // saddle: a cambered top that drops off to the nose and rides fore and aft on the rails.
            VehicleMesh.Add(lean, "saddle", VehicleMesh.Loft(new[]
            {
                new VehicleMesh.Station(-0.29f, 0.050f, 1.075f, 1.104f, 2.80f),
                new VehicleMesh.Station(-0.24f, 0.075f, 1.072f, 1.108f, 3.00f),
                new VehicleMesh.Station(-0.14f, 0.050f, 1.073f, 1.105f, 3.00f),
                new VehicleMesh.Station(-0.04f, 0.026f, 1.078f, 1.100f, 2.60f),
                new VehicleMesh.Station( 0.00f, 0.016f, 1.080f, 1.098f, 2.40f),
            }, 14, 3), seat);
            FrameShape(PrimitiveType.Cube, "saddle_rails", new Vector3(0f, 1.070f, -0.160f), new Vector3(0.040f, 0.010f, 0.20f), silver);

            // fork: two stanchions and a little brace.
            var crown = new Vector3(0f, 0.755f, 0.46f);
            // The crown spans x -0.058 to 0.058, matching the stanchion tops set in the loop
            // below.
            FrameTube("fork_crown", crown + new Vector3(-0.058f, 0f, 0f), crown + new Vector3(0.058f, 0f, 0f), 0.02f, 0.02f, frame);
            FrameTube("fork_steerer", neck, crown, 0.016f, 0.016f, frame, false);
            foreach (float side in new[] { -1f, 1f })
            {
                var stroke = new Vector3(side * 0.058f, 0.755f, 0.460f);
                // The slider point is forward of the crown (z 0.535 vs 0.46), and the lowers end
                // at the front axle (z 0.62), so the fork rakes forward.
                var slider = new Vector3(side * 0.06f, 0.575f, 0.535f);
                var bottom = frontAxle + new Vector3(side * 0.062f, 0f, 0f);
                FrameTube("fork_stanchion", stroke, slider, 0.0175f, 0.0175f, chrome);
                FrameTube("fork_lower", slider, bottom, 0.026f, 0.021f, cream);
            }
            FrameTube("fork_brace", new Vector3(-0.06f, 0.52f, 0.555f), new Vector3(0.06f, 0.52f, 0.555f), 0.011f, 0.011f, cream, false);

            // discs and fixed calipers.
            var rotorF = VehicleMesh.Tyre(0.088f, 0.004f, 0.062f, 28);
            var rotorR = VehicleMesh.Tyre(0.078f, 0.004f, 0.055f, 28);
            VehicleMesh.Add(lean, "rotor_front", rotorF, silver, frontAxle + new Vector3(-0.07f, 0f, 0f));
            VehicleMesh.Add(lean, "rotor_rear", rotorR, silver, rearAxle + new Vector3(-0.07f, 0f, 0f));
            // Rotating 90° about z lays a cylinder's axis along x, the axle direction; every
            // disc-like cylinder in this method uses it.
            FrameShape(PrimitiveType.Cylinder, "rotor_hub_front", frontAxle + new Vector3(-0.07f, 0f, 0f), new Vector3(0.12f, 0.004f, 0.12f), frame, new Vector3(0f, 0f, 90f));
            FrameShape(PrimitiveType.Cylinder, "rotor_hub_rear", rearAxle + new Vector3(-0.07f, 0f, 0f), new Vector3(0.105f, 0.004f, 0.105f), frame, new Vector3(0f, 0f, 90f));
            FrameShape(PrimitiveType.Cube, "caliper_front", frontAxle + new Vector3(-0.078f, 0.07f, -0.035f), new Vector3(0.022f, 0.036f, 0.040f), frame);
            FrameShape(PrimitiveType.Cube, "caliper_rear", rearAxle + new Vector3(-0.073f, 0.062f, 0.035f), new Vector3(0.022f, 0.036f, 0.040f), frame);

            // the cockpit: the whole unit lives under one pivot, so the bars, grips, levers,
            // cables, bell and lamp all move together.
            var pivot = new Vector3(0f, 0f, 0.400f);
            // Anything placed on this node must be given relative to pivot, as BarTube, BarShape and
            // the grip and headlight positions do. Rotating this node turns the whole cockpit about
            // pivot.
            var bars = new GameObject("handlebars").transform;
            bars.SetParent(lean, false);
            // With the node at pivot and each child given at its lean-frame position minus pivot,
            // the parts land exactly on their lean-frame positions while the node is unrotated.
            // For example, the stem start (0, 0.937, 0.4) becomes local (0, 0.937, 0).
            bars.localPosition = pivot;
            BarTube("stem", head + new Vector3(0f, 0.012f, 0f), new Vector3(0f, 0.972f, 0.46f), 0.021f, 0.019f, frame);
            BarShape(PrimitiveType.Cylinder, "headset_cap", head + new Vector3(0f, 0.030f, 0f), new Vector3(0.05f, 0.012f, 0.05f), silver);
            foreach (float side in new[] { -1f, 1f })
            {
                BarTube("bar", new Vector3(side * 0.04f, 0.978f, 0.460f), new Vector3(side * 0.34f, 0.99f, 0.405f), 0.0115f, 0.0115f, frame);
                BarTube("grip", new Vector3(side * 0.22f, 0.9865f, 0.4275f), new Vector3(side * 0.37f, 0.992f, 0.4f), 0.0185f, 0.0185f, frame, false);
                BarTube("lever", new Vector3(side * 0.205f, 0.985f, 0.43f), new Vector3(side * 0.2f, 0.965f, 0.52f), 0.007f, 0.005f, silver);
                // Marker does not subtract pivot itself, so this call does. The grip marker is the
                // midpoint of the grip tube: x (0.22+0.37)/2 = 0.295, y (0.9865+0.992)/2 ≈ 0.989,
                // z (0.4275+0.4)/2 ≈ 0.414.
                Marker(bars, side < 0f ? "grip_l" : "grip_r", new Vector3(side * 0.295f, 0.989f, 0.414f) - pivot);
                // the thumb shifter, a small box on the bar.
                BarShape(PrimitiveType.Cube, "shifter", new Vector3(side * 0.15f, 0.97f, 0.445f), new Vector3(0.04f, 0.022f, 0.045f), frame);
                // Each cable runs from near its lever inward to x ±0.03, just beside the head.
                BarTube("cable", new Vector3(side * 0.2f, 0.968f, 0.47f), new Vector3(side * 0.03f, 0.88f, 0.44f), 0.003f, 0.003f, frame, false);
            }
            BarShape(PrimitiveType.Sphere, "bell", new Vector3(-0.1f, 0.995f, 0.45f), new Vector3(0.045f, 0.035f, 0.045f), chrome);
            // headlight: a small housing with a bright lens, and the beam light set into it,
            // switched off to start with.
            BarShape(PrimitiveType.Cube, "lamp_housing", new Vector3(0f, 1.005f, 0.515f), new Vector3(0.06f, 0.046f, 0.05f), frame);
            BarShape(PrimitiveType.Sphere, "lens_head", new Vector3(0f, 1.005f, 0.54f), new Vector3(0.05f, 0.04f, 0.03f), lensHead);
            var beam = new GameObject("headlight").transform;
            beam.SetParent(bars, false);
            // The beam is a child of bars, so it turns with the steering; subtracting pivot keeps
            // its lean-frame position at (0, 1.01, 0.58).
            beam.localPosition = new Vector3(0f, 1.01f, 0.58f) - pivot;
            // Looking along (0, -0.1, 1) aims the spot forward and about 5.7° downward (atan 0.1).
            beam.localRotation = Quaternion.LookRotation(new Vector3(0f, -0.10f, 1f));
            var spot = beam.gameObject.AddComponent<Light>();
            spot.type = LightType.Spot;
            spot.range = 26f;
            spot.spotAngle = 55f;
            spot.intensity = 1.8f;
            spot.color = new Color(1f, 0.96f, 0.85f);
            spot.shadows = LightShadows.None;
            spot.enabled = false;

            // drivetrain: cranks with pedals, a chainring, a sprocket row, the
            // chain itself, and the rear derailleur cage with its two small wheels.
            var crank = new GameObject("cranks").transform;
            crank.SetParent(lean, false);
            crank.localPosition = bb;
            foreach (float side in new[] { -1f, 1f })
            {
                // The right arm (side +1) ends 0.17 below the axle and the left 0.17 above,
                // keeping the two arms 180° apart.
                VehicleKit.Tube(crank, "crank", new Vector3(side * 0.095f, 0f, 0f), new Vector3(side * 0.095f, -side * 0.17f, 0f), 0.014f, 0.011f, chrome, true);
                var pad = VehicleKit.Shape(crank, PrimitiveType.Cube, "pedal", new Vector3(side * 0.175f, -side * 0.17f, 0f), new Vector3(0.10f, 0.022f, 0.095f), frame);
                // Parenting each foot marker to its pedal makes it follow the pedal as the cranks
                // turn.
                Marker(pad, side < 0f ? "foot_l" : "foot_r", new Vector3(0f, 4.0909095f, 0f));
            }
            VehicleKit.Shape(crank, PrimitiveType.Cylinder, "chainring", new Vector3(0.085f, 0f, 0f), new Vector3(0.20f, 0.007f, 0.20f), silver, new Vector3(0f, 0f, 90f));
            VehicleKit.Shape(crank, PrimitiveType.Cylinder, "chainring_inner", new Vector3(0.07f, 0f, 0f), new Vector3(0.13f, 0.007f, 0.13f), frame, new Vector3(0f, 0f, 90f));
            // Five bolts spaced 72° apart on a radius 0.05 circle in the y-z plane; for i = 1, y ≈
            // 0.0155 and z ≈ 0.0476.
            for (int i = 0; i < 5; i++)
            {
                var a = i * 72f * Mathf.Deg2Rad;
                VehicleKit.Shape(crank, PrimitiveType.Cylinder, "ring_bolt", new Vector3(0.093f, Mathf.Cos(a) * 0.05f, Mathf.Sin(a) * 0.05f), new Vector3(0.014f, 0.004f, 0.014f), chrome, new Vector3(0f, 0f, 90f));
            }
            // a five-sprocket cassette stepping onto the drive side of the rear hub.
            var sprockets = rearAxle + new Vector3(0.04f, 0f, 0f);
            for (int i = 0; i < 5; i++)
            {
                // Each step moves 0.009 further out in x and shrinks the diameter by 0.014, from
                // 0.11 at i = 0 to 0.054 at i = 4, alternating silver and frame materials.
                FrameShape(PrimitiveType.Cylinder, "cassette", sprockets + new Vector3(i * 0.009f, 0f, 0f),
                    new Vector3(0.11f - i * 0.014f, 0.004f, 0.11f - i * 0.014f),
                    i % 2 == 0 ? silver : frame, new Vector3(0f, 0f, 90f));
            }
            // Both chain runs start 0.095 above or below the axle height of 0.31, at y 0.405 and
            // 0.215. They end at the top of the cassette and near the lower pulley.
            FrameTube("chain_top", new Vector3(0.085f, 0.405f, -0.02f), sprockets + new Vector3(0.015f, 0.075f, 0f), 0.006f, 0.006f, frame, false);
            FrameTube("chain_low", new Vector3(0.085f, 0.215f, -0.02f), rearAxle + new Vector3(0.05f, -0.16f, -0.05f), 0.006f, 0.006f, frame, false);
            // derailleur cage hanging behind and below the hub, with its two pulleys.
            FrameShape(PrimitiveType.Cube, "derailleur", rearAxle + new Vector3(0.055f, -0.07f, -0.02f), new Vector3(0.03f, WheelWidth, 0.04f), frame);
            // The cage tube's two ends are the centres of the two pulleys placed below.
            FrameTube("derailleur_cage", rearAxle + new Vector3(0.055f, -0.100f, -0.03f), rearAxle + new Vector3(0.055f, -0.19f, -0.05f), 0.006f, 0.006f, silver, false);
            FrameShape(PrimitiveType.Cylinder, "pulley", rearAxle + new Vector3(0.055f, -0.19f, -0.05f), new Vector3(0.04f, 0.006f, 0.04f), silver, new Vector3(0f, 0f, 90f));
            FrameShape(PrimitiveType.Cylinder, "pulley", rearAxle + new Vector3(0.055f, -0.100f, -0.03f), new Vector3(0.03f, 0.006f, 0.03f), silver, new Vector3(0f, 0f, 90f));

            // the water bottle, along the down tube and set off its line along the tube's normal.
            {
                var tubeTop = new Vector3(0f, 0.80f, 0.44f);   // top of the down tube
                var tubeBottom = bb;                           // bottom bracket
                // For these points the difference is (0, -0.49, -0.46), so dir ≈ (0, -0.729,
                // -0.684).
                var dir = (tubeBottom - tubeTop).normalized;
                // (0, -dir.z, dir.y) is perpendicular to dir in the y-z plane; here it is ≈ (0,
                // 0.684, -0.729), up and back from the tube.
                var away = new Vector3(0f, -dir.z, dir.y).normalized;
                // Flipping by the sign of dir.y keeps the offset on the same side of the tube if
                // the two end points ever swap order; with these points the factor is 1.
                away *= dir.y < 0f ? 1f : -1f;
                // The tube's midpoint (0, 0.555, 0.21) pushed 0.043 along away gives about (0,
                // 0.584, 0.179).
                var mid = Vector3.Lerp(tubeTop, tubeBottom, 0.5f) + away * 0.043f;
                // The bottle is 0.19 long and centred on mid; the cap sits at 0.108 toward the
                // tube top, just beyond the bottle's upper end.
                FrameTube("bottle", mid - dir * 0.095f, mid + dir * 0.095f, 0.032f, 0.032f, cream);
                FrameShape(PrimitiveType.Cylinder, "bottle_cap", mid - dir * 0.108f,
                    new Vector3(0.03f, 0.014f, 0.030f), red,
                    dir.y < 0f ? new Vector3(-90f, 0f, 0f) : Vector3.zero);
            }

            // the kickstand, on its own node under the frame.
            var stand = new GameObject("kickstand").transform;
            stand.SetParent(lean, false);
            // Mounting at y RimRadius (0.3) and dropping the leg 0.30 puts its end at y 0, the
            // ground level the tyres rest on.
            stand.localPosition = new Vector3(-0.04f, RimRadius, -0.10f);
            VehicleKit.Tube(stand, "kickstand_leg", Vector3.zero, new Vector3(-0.010f, -0.30f, -0.09f), 0.012f, 0.012f, frame, false);
            VehicleKit.Shape(stand, PrimitiveType.Cube, "kickstand_foot", new Vector3(-0.012f, -0.298f, -0.095f), new Vector3(0.05f, 0.012f, 0.05f), frame);

            // taillight, same lighting trick as the front.
            FrameShape(PrimitiveType.Cube, "lens_tail", new Vector3(0f, 0.97f, -0.205f), new Vector3(0.05f, 0.045f, 0.02f), lensTail);
            var tailBeam = new GameObject("taillight").transform;
            tailBeam.SetParent(lean, false);
            // The point light sits 0.045 behind the tail lens at z -0.205.
            tailBeam.localPosition = new Vector3(0f, 0.97f, -0.25f);
            var dim = tailBeam.gameObject.AddComponent<Light>();
            dim.type = LightType.Point;
            dim.range = 2.5f;
            dim.intensity = 0.4f;
            dim.color = new Color(1f, 0.1f, 0.05f);
            dim.shadows = LightShadows.None;
            dim.enabled = false;

            // the wheels: tyre and rim meshes, tread lugs, spokes and the hub on a spinning node.
            var tread = VehicleMesh.Tyre(WheelRadius, WheelWidth, RimRadius, 32);
            var rim = VehicleMesh.Tyre(WheelRadius - 0.056f, 0.034f, RimRadius - 0.022f, 36);
            for (int i = 0; i < Wheels.Length; i++)
            {
                var wheel = new GameObject("wheel" + i).transform;
                wheel.SetParent(lean, false);
                wheel.localPosition = Wheels[i];
                // Everything that turns goes under spin while the wheel node stays at the axle, so
                // rotating spin about x rolls the wheel. The lug and spoke rings are also rotated
                // about x.
                var spin = new GameObject("spin").transform;
                spin.SetParent(wheel, false);
                VehicleMesh.Add(spin, "tyre", tread, tyre, new Vector3(0f, 0f, 0f));
                VehicleMesh.Add(spin, "rim", rim, silver, new Vector3(0f, 0f, 0f));
                // Forty rows at 9° steps cover the full 360°. Each row holds two lugs at x ±0.02
                // (WheelWidth × 0.2), yawed ±30° in opposite directions.
                for (int row = 0; row < 40; row++)
                {
                    var treadGrid = new GameObject("tread").transform;
                    treadGrid.SetParent(spin, false);
                    treadGrid.localRotation = Quaternion.Euler(row * 9f, 0f, 0f);
                    foreach (float s in new[] { -1f, 1f })
                    {
                        var lug = VehicleKit.Shape(treadGrid, PrimitiveType.Cube, "lug", new Vector3(s * WheelWidth * 0.2f, WheelRadius - 0.001f, 0f), new Vector3(0.030f, 0.011f, 0.022f), tyre);
                        lug.localRotation = Quaternion.Euler(0f, s * 30f, 0f);
                    }
                }
                // Eighteen spokes at 20° steps cover the circle. Even spokes shift to x +0.012 and
                // odd ones to -0.012, each leaning 2.5° the other way, alternating between the two
                // hub flanges at x ±0.028.
                for (int spoke = 0; spoke < 18; spoke++)
                {
                    var ring = new GameObject("spoke").transform;
                    ring.SetParent(spin, false);
                    ring.localRotation = Quaternion.Euler(spoke * 20f, 0f, 0f);
                    float tilt = spoke % 2 == 0 ? 1f : -1f;
                    var wire = VehicleKit.Shape(ring, PrimitiveType.Cube, "spoke_wire", new Vector3(tilt * 0.012f, 0.152f, 0f), new Vector3(0.0045f, 0.26f, 0.0045f), silver);
                    wire.localRotation = Quaternion.Euler(0f, 0f, tilt * -2.5f);
                }
                VehicleKit.Shape(spin, PrimitiveType.Cylinder, "hub", Vector3.zero, new Vector3(0.05f, 0.05f, 0.05f), silver, new Vector3(0f, 0f, 90f));
                VehicleKit.Shape(spin, PrimitiveType.Cylinder, "hub_flange", new Vector3(0.028f, 0f, 0f), new Vector3(0.065f, 0.006f, 0.065f), silver, new Vector3(0f, 0f, 90f));
                VehicleKit.Shape(spin, PrimitiveType.Cylinder, "hub_flange", new Vector3(-0.028f, 0f, 0f), new Vector3(0.065f, 0.006f, 0.065f), silver, new Vector3(0f, 0f, 90f));
            }

            Marker(lean, "seat", SeatPoint);

            // a tube between two points on the lean frame.
            Transform FrameTube(string n, Vector3 a, Vector3 b, float r0, float r1, Material m, bool joints = true)
            {
                // Parents to the lean node captured from Build, so frame parts take lean-frame
                // coordinates unchanged.
                return VehicleKit.Tube(lean, n, a, b, r0, r1, m, joints);
            }

            // a single solid on the lean frame.
            Transform FrameShape(PrimitiveType type, string n, Vector3 at, Vector3 size, Material m, Vector3 euler = default(Vector3))
            {
                // Same parenting as FrameTube; euler defaults to zero rotation.
                return VehicleKit.Shape(lean, type, n, at, size, m, euler);
            }

            // same, for the cockpit: given in lean-frame coordinates, placed relative to the pivot.
            Transform BarTube(string n, Vector3 a, Vector3 b, float r0, float r1, Material m, bool joints = true)
            {
                // Both end points are shifted by -pivot so callers can write cockpit tubes in
                // lean-frame coordinates.
                return VehicleKit.Tube(bars, n, a - pivot, b - pivot, r0, r1, m, joints);
            }

            // The shape counterpart of BarTube: the position is given in lean-frame coordinates
            // and placed under bars relative to the pivot.
            Transform BarShape(PrimitiveType type, string n, Vector3 at, Vector3 size, Material m, Vector3 euler = default(Vector3))
            {
                return VehicleKit.Shape(bars, type, n, at - pivot, size, m, euler);
            }
        }
    }
}
