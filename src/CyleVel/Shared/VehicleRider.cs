using System.Collections.Generic;
using UnityEngine;

namespace CyleVel.Shared
{
  /// <summary>
  /// Poses whoever is on a vehicle after their animation has been played:
  ///
  /// • Legs are solved to the pegs, with the knees pushed out by a pole so
  ///   the shins go down either side of the bike.
  /// • Feet end up on the pegs, turned to point forward and a little down.
  /// • Hands go to the grips, solved after the spine has been bent.
  /// • Their spine, neck and head lean with the steering and the speed,
  ///   easing in over ~0.25 s rather than snapping.
  ///
  /// The numbers are per vehicle: lean, head, grip, knee, elbow and how much
  /// either foot stands higher than the other.
  /// </summary>
  internal static class VehicleRider
  {
    internal static readonly Dictionary<string, float> Tune = new Dictionary<string, float>
    {
      ["lean"] = 20f, ["head"] = 14f, ["gripBack"] = 0.03f, ["gripDown"] = 0.03f,
      ["kneeOut"] = 0.5f, ["elbowOut"] = 0.7f, ["hipsDown"] = 0f, ["hipsBack"] = 0f,
      ["footUp"] = 0f, ["steerLean"] = 6f, ["toeDown"] = 0.25f, ["rock"] = 0f
    };
    private static bool _tuned;
    internal static bool Enabled = true;

    private sealed class Body
    {
      public Player Player;
      public Transform Root, Hips, Spine1, Spine2, Neck, Head;
      public Transform LArm, LFore, LHand, RArm, RFore, RHand;
      public Transform LLeg, LKnee, LFoot, LToe, RLeg, RKnee, RFoot, RToe;
      public Vector3 LToeAxis, LTopAxis, RToeAxis, RTopAxis;      // The foot's own geometry in foot space.
      public float W;                                             // 0 walking, 1 on a bike.
      public Transform[] Touched;
      /// <summary>
      /// Same order as Touched, one slot per bone.
      /// </summary>
      public Quaternion[] AnimRot, WroteRot;                      // Animation's rotation, and what we left there.
      /// <summary>
      /// The hips are tracked by local position only, not rotation.
      /// </summary>
      public Vector3 AnimHips, WroteHips;
      public bool Wrote;
      public Animator Anim;                                       // Their Animator, so its update mode can be set while riding.
      public AnimatorUpdateMode OldMode;
      public bool ModeSet;
      public int PosedAt;                                         // The frame they were last posed in.
      public float Seed;
    }
    private static readonly Dictionary<Player, Body> Bodies = new Dictionary<Player, Body>();
    private static readonly List<Player> Gone = new List<Player>();
    internal static readonly Dictionary<string, Vector3> Last = new Dictionary<string, Vector3>();
    private static long _markShown;

    /// <summary>First value wins, like everything else this mod takes from the file.</summary>
    internal static void Init(VehicleSpec spec)
    {
      if (_tuned || spec == null || spec.Pose == null) return;
      // Keys not in the defaults are added; a key left out of the file keeps whatever value it
      // already has.
      foreach (var kv in spec.Pose) Tune[kv.Key] = kv.Value;
      _tuned = true;
    }

    /// <summary>
    /// A key that isn't there reads as 0.
    /// </summary>
    internal static float Val(string key) { return Tune.TryGetValue(key, out var v) ? v : 0f; }

    internal static void Reset()
    {
      MarkLocal(true);                                                // Send ourselves ashore before our list of vehicles is thrown away.
      // Once for each rider: otherwise the Animator we switched over stays
      // that way for ever.
      foreach (var b in Bodies.Values) Riding(b, false);
      Bodies.Clear();
      // Lets the next spec be taken, but values set by an earlier one stay unless it sets them
      // again.
      _tuned = false;
    }

    /// <summary>
    /// While riding, the Animator is set to the normal update mode; when the
    /// rider gets off, its old mode is put back exactly.
    /// </summary>
    private static void Riding(Body b, bool on)
    {
      // ModeSet guards the saved mode, so a second call while riding never overwrites it with
      // Normal.
      if (on && !b.ModeSet)
      {
        if (b.Anim == null) b.Anim = b.Player.GetComponentInChildren<Animator>();
        if (b.Anim == null) return;
        b.OldMode = b.Anim.updateMode;
        b.Anim.updateMode = AnimatorUpdateMode.Normal;
        b.ModeSet = true;
      }
      else if (!on && b.ModeSet)
      {
        if (b.Anim != null) b.Anim.updateMode = b.OldMode;
        b.ModeSet = false;
      }
    }

    /// <summary>Every vehicle once, without the wheels.</summary>
    internal static void Late()
    {
      // No graphics device means nothing is drawn, so there is nothing to pose.
      if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null) return;
      MarkLocal();

      Gone.Clear();
      // Destroyed players compare equal to null; they are gathered first because a dictionary
      // can't be changed while it is enumerated.
      foreach (var kv in Bodies) if (kv.Key == null) Gone.Add(kv.Key);
      foreach (var p in Gone) Bodies.Remove(p);
      // Stale riders are dropped and the passenger mark is kept up to date even while posing is
      // off; then nobody is posed, so every body is released below.
      if (Enabled) foreach (var v in GroundVehicle.Loaded)
      {
        if (v == null) continue;
        var rider = v.RiderNow();
        // Placed on the seat before the bones are read, so the pose is solved from there.
        if (rider != null) Seat(rider, v.Seat);
        var riderBody = rider != null ? Prepare(rider) : null;
        if (riderBody != null)
        {
          PoseRider(riderBody, v);
          Remember(riderBody);
          if (rider == Player.m_localPlayer) Snapshot(riderBody, v);
        }

        var pillion = v.PassengerSeat != null ? v.PassengerNow() : null;
        // The same player in both seats is posed once, as the driver.
        if (pillion != null && pillion != rider) Seat(pillion, v.PassengerSeat);
        var pillionBody = pillion != null && pillion != rider ? Prepare(pillion) : null;
        if (pillionBody != null)
        {
          PosePassenger(pillionBody, v, riderBody);                   // Holding on to the one in front, if there is one.
          Remember(pillionBody);
        }
      }

      // Restore only what no longer has a wheel, and only then. Doing it for
      // the seated would make every gesture blink once a frame: each pose is
      // ours only from when it is read to just before it is written again.
      foreach (var kv in Bodies)
        if (kv.Key != null && kv.Value.PosedAt != Time.frameCount) { kv.Value.W = 0f; kv.Value.Wrote = false; Riding(kv.Value, false); }
    }

    /// <summary>Only when it changes: every ZDO.Set lands in the network send queue.</summary>
    internal static void MarkLocal(bool leaving = false)
    {
      var lp = Player.m_localPlayer;
      var nv = lp != null ? lp.GetComponent<ZNetView>() : null;
      if (nv == null || !nv.IsValid() || GroundVehicle.Spec == null) return;
      // 0 stands for "not a passenger", and _markShown also starts at 0, so nothing is sent until
      // we sit behind someone.
      long want = 0;
      if (!leaving)
        foreach (var v in GroundVehicle.Loaded)
          if (v != null && v.PassengerSeat != null && v.PassengerNow() == lp) { want = v.VehicleId; break; }
      if (want == _markShown) return;
      nv.GetZDO().Set(GroundVehicle.Spec.Id + "_passenger", want);
      _markShown = want;
    }

    internal static GroundVehicle PassengerOf(Player p)
    {
      foreach (var v in GroundVehicle.Loaded)
        if (v != null && v.PassengerSeat != null && v.PassengerNow() == p) return v;
      return null;
    }

    /// <summary>The vehicle they are driving, if any.</summary>
    internal static GroundVehicle RidingOf(Player p)
    {
      foreach (var v in GroundVehicle.Loaded) if (v != null && v.RiderNow() == p) return v;
      return null;
    }

    private static void Seat(Player p, Transform seat)
    {
      if (p == Player.m_localPlayer || seat == null) return;          // Our own walks with the body when the boat bobs.
      p.transform.SetPositionAndRotation(seat.position, seat.rotation);
    }

    private static Body Prepare(Player p)
    {
      // A per-body seed keeps the bob of two riders from moving in step.
      if (!Bodies.TryGetValue(p, out var b)) Bodies[p] = b = new Body { Player = p, Seed = UnityEngine.Random.value * 100f };
      if (b.Root == null) Rig(b);
      // An incomplete rig returns null before PosedAt is set, so that body is released at the end
      // of Late.
      if (b.Root == null || b.LHand == null || b.RHand == null || b.LFoot == null || b.RFoot == null) return null;

      // Full weight after 0.25 s: at 60 fps that is 1/15 per frame.
      b.W = Mathf.MoveTowards(b.W, 1f, Time.deltaTime / 0.25f);       // Easing in and out of the pose.
      b.PosedAt = Time.frameCount;                                    // Posed this frame.
      Riding(b, true);
      FromAnimation(b);
      return b;
    }

    /// <summary>
    /// The travel the pose leans against: steering, and how fast we go
    /// (top speed = 1), with a little bob from the road. Shared by rider and
    /// pillion so both are on the same road for it.
    /// </summary>
    private static void Ride(Body b, GroundVehicle v, Vector3 up, out float steer, out float fast)
    {
      steer = v.Steer;
      // Speed 10 with a top speed of 20 gives 0.5; a top speed below 1 counts as 1.
      fast = Mathf.Clamp01(Mathf.Abs(v.Speed) / Mathf.Max(1f, GroundVehicle.Spec.Top()));
      float t = Time.time;
      // Perlin gives ±0.025 and the sine ±0.006, so the bob is at most about 3 cm at top speed.
      float bob = ((Mathf.PerlinNoise(t * 3.7f, b.Seed) - 0.5f) * 0.05f + Mathf.Sin(t * 13f + b.Seed) * 0.006f) * fast;
      b.Hips.position += up * (bob * b.W);                            // The road under them, and gone at a standstill.
    }

    // -- Their bones, with the legs still where their animation put them ----

    private static void FromAnimation(Body b)
    {
      if (b.Touched == null)
      {
        b.Touched  = new[] { b.Spine1, b.Spine2, b.Neck, b.Head, b.LArm, b.LFore, b.LHand, b.RArm, b.RFore, b.RHand,
                             b.LLeg, b.LKnee, b.LFoot, b.RLeg, b.RKnee, b.RFoot };
        b.AnimRot  = new Quaternion[b.Touched.Length];
        b.WroteRot = new Quaternion[b.Touched.Length];
        b.Wrote = false;
      }
      for (int i = 0; i < b.Touched.Length; i++)
      {
        var t = b.Touched[i];
        if (t == null) continue;
        // A bone still holding exactly what we wrote was not touched by animation since, so it
        // gets back the animation's rotation before the new turns go on; otherwise the turns would
        // pile up frame after frame. Any other value is fresh from animation and is learned.
        if (b.Wrote && t.localRotation == b.WroteRot[i]) t.localRotation = b.AnimRot[i];  // Back to what animation says now…
        else b.AnimRot[i] = t.localRotation;                                              // …or learn what it says.
      }
      // The hips by position, the same way.
      if (b.Wrote && b.Hips.localPosition == b.WroteHips) b.Hips.localPosition = b.AnimHips;
      else b.AnimHips = b.Hips.localPosition;
    }

    private static void Remember(Body b)
    {
      // Taken after posing, so next frame FromAnimation can tell our values from animation's.
      for (int i = 0; i < b.Touched.Length; i++) if (b.Touched[i] != null) b.WroteRot[i] = b.Touched[i].localRotation;
      b.WroteHips = b.Hips.localPosition;
      b.Wrote = true;
    }

    // -- The rider on the bike ----------------------------------------------

    private static void PoseRider(Body b, GroundVehicle v)
    {
      var frame = v.PoseFrame;
      var gripL = v.Marker("grip_l");
      var gripR = v.Marker("grip_r");
      var footL = v.Marker("foot_l");
      var footR = v.Marker("foot_r");
      if (frame == null || gripL == null || gripR == null) return;

      Vector3 fwd = frame.forward, up = frame.up, right = frame.right;
      float w = b.W;

      // Pelvis first, so the spine, arms and legs are solved from where it
      // ends up; rocking with the difference in height of the pegs.
      Vector3 shift = (-up * Val("hipsDown") - fwd * Val("hipsBack")) * w;
      // Rocks toward the lower peg by the height difference times "rock"; the same value turns it
      // off at 0.
      if (footL != null && footR != null && Val("rock") != 0f)
        shift += right * ((footL.position.y - footR.position.y) * Val("rock")) * w;
      if (shift.sqrMagnitude > 0f) b.Hips.position += shift;

      Ride(b, v, up, out float steer, out float fast);
      Turn(b.Spine1, right, Val("lean") * 0.5f * w);                  // Crouching over it.
      Turn(b.Spine2, right, Val("lean") * 0.5f * w);
      // With the default steerLean of 6, a steer of 1 at top speed sways the spine 7 degrees.
      Turn(b.Spine1, fwd, -steer * (1f + Val("steerLean") * fast) * w);    // Sways toward the corner.
      Turn(b.Neck, right, -Val("head") * 0.6f * w);                   // Both back, so the chin comes up.
      Turn(b.Head, right, -Val("head") * 0.4f * w);
      Turn(b.Neck, up, steer * 10f * w);
      Turn(b.Head, up, steer * 14f * w);                              // …and follows the handlebars round into the corner.

      // Arms to the grips, solved after the spine so they reach where the
      // grips are in this frame.
      foreach (int side in new[] { -1, 1 })
      {
        var grip = side < 0 ? gripL : gripR;
        // By default the hand aims 3 cm behind and 3 cm below the grip marker.
        Vector3 target = grip.position - fwd * Val("gripBack") - up * Val("gripDown");
        Vector3 pole = -up + right * side * Val("elbowOut") - fwd * 0.3f;
        if (side < 0) Reach(b.LArm, b.LFore, b.LHand, target, pole, w);
        else          Reach(b.RArm, b.RFore, b.RHand, target, pole, w);
      }

      // Without both pegs the legs keep their animation.
      if (footL == null || footR == null) return;
      foreach (int side in new[] { -1, 1 })
      {
        var peg = side < 0 ? footL : footR;
        Vector3 ball = peg.position + up * Val("footUp");
        Vector3 knee = fwd + right * side * Val("kneeOut") + up * 0.3f;            // Knees out: shins go down the sides.
        Vector3 toes = fwd - up * Val("toeDown") + right * side * 0.12f;
        if (side < 0) LegAt(b.LLeg, b.LKnee, b.LFoot, b.LToeAxis, b.LTopAxis, ball, knee, toes, up, w);
        else          LegAt(b.RLeg, b.RKnee, b.RFoot, b.RToeAxis, b.RTopAxis, ball, knee, toes, up, w);
      }
    }

    // -- The one behind, holding on to the one in front ----------------------

    private static void PosePassenger(Body b, GroundVehicle v, Body rider)
    {
      var frame = v.PoseFrame;
      if (frame == null) return;
      Vector3 fwd = frame.forward, up = frame.up, right = frame.right;
      float w = b.W;
      Ride(b, v, up, out float steer, out float fast);

      // Leaning in behind, with the arms around the rider's back if there is
      // one, otherwise to their own grips; feet go to their own pegs where
      // the vehicle has them.
      bool coupled = rider != null && rider.Hips != null;
      Turn(b.Spine1, right, (coupled ? 16f : 6f) * w);
      Turn(b.Spine2, right, (coupled ? 14f : 6f) * w);
      Turn(b.Spine1, fwd, -steer * (1f + Val("steerLean") * fast) * w);
      Turn(b.Neck, right, (coupled ? -12f : -6f) * w);                // A little back, out of the way rather than leaning.
      Turn(b.Head, up, (coupled ? 28f : 8f + steer * 12f) * w);       // Looking past the one in front.
      Turn(b.Head, fwd, (coupled ? -8f : 0f) * w);

      foreach (int side in new[] { -1, 1 })
      {
        var grip = v.Marker(side < 0 ? "pgrip_l" : "pgrip_r");

        Vector3 target, pole;
        if (coupled)                                                    // The one in front's back, with a bend in the elbow.
        {
          Vector3 back = rider.Hips.position;
          // 15 cm ahead of the driver's hips, 6 cm out to this side and 13 cm up.
          target = back + fwd * 0.15f + right * side * 0.06f + up * 0.13f;
          pole = right * side - up * 0.35f - fwd * 0.2f;
        }
        else
        {
          // No grip marker: a spot beside the passenger's own hips.
          target = grip != null ? grip.position : b.Hips.position + fwd * 0.3f + right * side * 0.18f;
          pole = right * side * 0.6f - up - fwd * 0.3f;
        }

        if (side < 0) Reach(b.LArm, b.LFore, b.LHand, target, pole, w);
        else          Reach(b.RArm, b.RFore, b.RHand, target, pole, w);

        var peg = v.Marker(side < 0 ? "pfoot_l" : "pfoot_r");
        if (peg == null) continue;
        Vector3 ball = peg.position + up * Val("footUp");
        Vector3 knee = fwd + right * side * Val("kneeOut") + up * 0.3f;
        Vector3 toes = fwd - up * Val("toeDown") + right * side * 0.12f;
        if (side < 0) LegAt(b.LLeg, b.LKnee, b.LFoot, b.LToeAxis, b.LTopAxis, ball, knee, toes, up, w);
        else          LegAt(b.RLeg, b.RKnee, b.RFoot, b.RToeAxis, b.RTopAxis, ball, knee, toes, up, w);
      }
    }

    /// <summary>
    /// Where the body's bones and the vehicle's markers sit, as seen from the
    /// vehicle's pose frame. Taken for the local rider only.
    /// </summary>
    private static void Snapshot(Body b, GroundVehicle v)
    {
      var frame = v.PoseFrame;
      void Put(string name, Transform t) { if (t != null) Last[name] = frame.InverseTransformPoint(t.position); }
      // Cleared first, so markers the vehicle no longer has don't linger; it only changes while
      // the local player drives.
      Last.Clear();
      Put("Hips", b.Hips); Put("Head", b.Head);
      Put("LeftHand", b.LHand); Put("RightHand", b.RHand);
      Put("LeftKnee", b.LKnee); Put("RightKnee", b.RKnee);
      Put("LeftFoot", b.LFoot); Put("RightFoot", b.RFoot);
      foreach (var name in new[] { "grip_l", "grip_r", "foot_l", "foot_r" })
      {
        var t = v.Marker(name);
        if (t != null) Last["marker " + name] = frame.InverseTransformPoint(t.position);
      }
    }

    // -- Bones --------------------------------------------------------------

    private static void Rig(Body b)
    {
      // While this is missing, Prepare calls Rig again every frame.
      b.Root = b.Player.transform.Find("Visual/Armature");
      if (b.Root == null) return;
      b.Hips = Find(b.Root, "Hips");
      b.Spine1 = Find(b.Root, "Spine1"); b.Spine2 = Find(b.Root, "Spine2");
      b.Neck = Find(b.Root, "Neck"); b.Head = Find(b.Root, "Head");
      b.LArm = Find(b.Root, "LeftArm"); b.LFore = Find(b.Root, "LeftForeArm"); b.LHand = Find(b.Root, "LeftHand");
      b.RArm = Find(b.Root, "RightArm"); b.RFore = Find(b.Root, "RightForeArm"); b.RHand = Find(b.Root, "RightHand");
      b.LLeg = Find(b.Root, "LeftUpLeg"); b.LKnee = Find(b.Root, "LeftLeg"); b.LFoot = Find(b.Root, "LeftFoot");
      b.LToe = Find(b.Root, "LeftToeBase");
      b.RLeg = Find(b.Root, "RightUpLeg"); b.RKnee = Find(b.Root, "RightLeg"); b.RFoot = Find(b.Root, "RightFoot");
      b.RToe = Find(b.Root, "RightToeBase");
      FootAxes(b.Player, b.LFoot, b.LToe, out b.LToeAxis, out b.LTopAxis);
      FootAxes(b.Player, b.RFoot, b.RToe, out b.RToeAxis, out b.RTopAxis);
    }

    /// <summary>A bone on a player, located the same way the rig is.</summary>
    internal static Transform Bone(Player p, string name)
    {
      var root = p.transform.Find("Visual/Armature");
      return root != null ? Find(root, name) : null;
    }

    private static Transform Find(Transform t, string name)
    {
      if (t.name == name) return t;
      // Depth first; the first bone with that exact name wins.
      foreach (Transform c in t) { var f = Find(c, name); if (f != null) return f; }
      return null;
    }

    /// <summary>
    /// Where the toe points and what is up, in the foot's own space. The toe
    /// comes from the toe bone, or the foot's first child, and failing that
    /// the player's forward. Up is the player's up laid square to the toe,
    /// or their back if the toe points straight up.
    /// </summary>
    private static void FootAxes(Player p, Transform foot, Transform toe, out Vector3 toeAxis, out Vector3 topAxis)
    {
      topAxis = toeAxis = Vector3.zero;
      if (foot == null) return;
      var term = toe != null ? toe : (foot.childCount > 0 ? foot.GetChild(0) : null);
      Vector3 world = term != null && (term.position - foot.position).sqrMagnitude > 1e-6f
        ? term.position - foot.position
        : p.transform.forward;                                        // No toe bone: the player's forward.
      // Kept in foot space, so the axes measured once stay true however the foot is later turned.
      toeAxis = foot.InverseTransformDirection(world).normalized;
      topAxis = Vector3.ProjectOnPlane(foot.InverseTransformDirection(p.transform.up), toeAxis);
      // A toe pointing straight along up leaves nothing to project, so the player's back is used
      // instead.
      if (topAxis.sqrMagnitude < 0.0001f) topAxis = Vector3.ProjectOnPlane(foot.InverseTransformDirection(-p.transform.forward), toeAxis);
      topAxis.Normalize();
    }

    private static void Turn(Transform bone, Vector3 axis, float degrees)
    {
      // The turn is about a world axis and goes before the bone's rotation, so turns on one bone
      // compound in the order given and carry every child bone along.
      if (bone != null && degrees != 0f) bone.rotation = Quaternion.AngleAxis(degrees, axis) * bone.rotation;
    }

    /// <summary>A whole leg: knee, then that foot.</summary>
    private static void LegAt(Transform hip, Transform knee, Transform foot, Vector3 toeAxis, Vector3 topAxis,
      Vector3 target, Vector3 pole, Vector3 toes, Vector3 up, float w)
    {
      Reach(hip, knee, foot, target, pole, w);
      if (w <= 0f || toeAxis == Vector3.zero) return;                 // They keep the angle they animated with.
      Vector3 top = Vector3.ProjectOnPlane(up, toes);
      if (top.sqrMagnitude < 0.0001f || toes.sqrMagnitude < 1e-6f) return;
      // Turns the foot's own toe and top onto the wanted toe and up.
      var want = Quaternion.LookRotation(toes.normalized, top.normalized)
               * Quaternion.Inverse(Quaternion.LookRotation(toeAxis, topAxis));
      foot.rotation = w >= 1f ? want : Quaternion.Slerp(foot.rotation, want, w);
    }

    /// <summary>
    /// Swings a bone by whatever turn takes it the shortest way onto the
    /// direction its child should lie in.
    /// </summary>
    private static void Aim(Transform bone, Transform child, Vector3 direction)
    {
      Vector3 now = child.position - bone.position;
      if (now.sqrMagnitude < 1e-6f || direction.sqrMagnitude < 1e-6f) return;
      bone.rotation = Quaternion.FromToRotation(now.normalized, direction.normalized) * bone.rotation;
    }

    /// <summary>
    /// Two bones and an end: the reach is clamped to what the bones can span,
    /// the elbow (or knee) is placed on the side of the pole, the upper bone
    /// is aimed at it and the lower bone at the target. Below full weight the
    /// result is blended with what was there before.
    /// </summary>
    private static void Reach(Transform upper, Transform lower, Transform end, Vector3 target, Vector3 pole, float weight)
    {
      if (upper == null || lower == null || end == null || weight <= 0f) return;

      Quaternion keepUpper = upper.rotation, keepLower = lower.rotation;
      Vector3 shoulder = upper.position;
      float d1 = Vector3.Distance(upper.position, lower.position);
      float d2 = Vector3.Distance(lower.position, end.position);
      Vector3 dir = target - shoulder;
      // Kept between 8 cm and 3 mm short of full stretch, so the triangle always closes and the
      // limb never locks straight.
      float dist = Mathf.Clamp(dir.magnitude, 0.08f, d1 + d2 - 0.003f);
      Vector3 u = dir.normalized;

      // Where the elbow ends up, and the shoulder towards it.
      float along = (d1 * d1 - d2 * d2 + dist * dist) / (2f * dist);
      float across = Mathf.Sqrt(Mathf.Max(0f, d1 * d1 - along * along));
      Vector3 pl = Vector3.ProjectOnPlane(pole, u);
      // A pole lying along the reach gives no side, so the bend falls back to world down.
      if (pl.sqrMagnitude < 1e-6f) pl = Vector3.down;
      Vector3 elbow = shoulder + u * along + pl.normalized * across;

      // Upper first: aiming it moves the lower bone, and the lower aim has to start from where it
      // now is.
      Aim(upper, lower, elbow - shoulder);
      Aim(lower, end, shoulder + u * dist - lower.position);
      if (weight >= 1f) return;
      upper.rotation = Quaternion.Slerp(keepUpper, upper.rotation, weight);
      lower.rotation = Quaternion.Slerp(keepLower, lower.rotation, weight);
    }
  }
}
