/*
 * Runs a rideable, networked wheeled vehicle. The owning copy simulates suspension, drive,
 * steering, buoyancy and ramming in FixedUpdate, while every copy animates wheels, lean, lights,
 * paint, dust and sound in Update. To mount, Interact or Mount sends a request RPC. The owner
 * records the rider's user id in the ZDO, answers through the response RPC and hands ownership to
 * the requester, whose copy then attaches the player and receives input through ApplyControlls.
 * Copies that do not own the vehicle forward input through the controls RPC, and the owner shares
 * steering and paint choice back through ZDO keys built from the static Spec's Id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace CyleVel.Shared
{
    internal class GroundVehicle : MonoBehaviour, Interactable, Hoverable, IDoodadController
    {
        /// <summary>
        /// Starts far in the past, so Gear and FixedUpdate treat input as stale until the first
        /// ApplyControlls or RPC_Controls call sets it.
        /// </summary>
        private float _inputAt = -99f;
        /// <summary>
        /// Per-wheel suspension drop below the top of travel, from 0 to Spec.Travel. The array
        /// length of 8 caps how many wheels Awake sets up.
        /// </summary>
        private readonly float[] _drop = new float[8];
        internal static string AttachAnimation = "attach_chair";
        /// <summary>
        /// Shared by every instance and read throughout Awake. When it is null, Awake disables the
        /// component before anything is registered.
        /// </summary>
        internal static VehicleSpec Spec;
        /// <summary>
        /// Static, so the help message appears once per process across all vehicles, not once per
        /// vehicle.
        /// </summary>
        private static bool _helped = false;
        private ZNetView _nview;
        private Rigidbody _body;
        private Transform _seat;
        private Transform _passenger;
        /// <summary>
        /// Cache for Marker. It holds nulls for names with no match, so those names are searched
        /// again on each call.
        /// </summary>
        private readonly Dictionary<string, Transform> _markers = new Dictionary<string, Transform>();
        private Transform _lean;
        private Transform[] _wheel;
        private Transform[] _spin;
        private Vector3[] _mount;
        private string _rpcRequest;
        private string _rpcRelease;
        private string _rpcResponse;
        private string _rpcControls;
        private string _userKey;
        private string _steerKey;
        private WaterVolume _water;
        /// <summary>
        /// Raw stick input in -1..1. _steer below is the rate-limited value that the physics
        /// actually uses.
        /// </summary>
        private float _throttle = 0f;
        private float _steerIn = 0f;
        private float _steer = 0f;
        /// <summary>
        /// Last send time and values, which ApplyControlls uses to decide whether a controls RPC is
        /// due.
        /// </summary>
        private float _sentAt = 0f;
        private float _sentThrottle = 0f;
        private float _sentSteer = 0f;
        private bool _run = false;
        private bool _brake = false;
        private bool _sentRun = false;
        /// <summary>
        /// Recomputed by CalculateValidUser every 0.5 s in FixedUpdate and on each mount request.
        /// It gates all rider-driven behaviour.
        /// </summary>
        private bool _validUser = false;
        private float _userCheckAt = 0f;
        /// <summary>
        /// Time and value of the last steer written to the ZDO, used to limit how often that write
        /// happens.
        /// </summary>
        private float _steerWrittenAt = 0f;
        private float _steerWritten = 0f;
        private Vector3 _lastPos;
        /// <summary>
        /// Velocity smoothed from position changes, so it also works on copies that run no physics.
        /// </summary>
        private Vector3 _velocity;
        private float _spinAngle = 0f;
        private float _steerShown = 0f;
        private float _wheelsOnGround = 0f;
        private float _lastYaw = 0f;
        private float _yawRate = 0f;
        internal static IEnumerable<GroundVehicle> Loaded => All;
        internal float Speed { get; private set; }
        internal float Steer => _steerShown;
        internal Transform Seat => _seat;
        internal Transform PassengerSeat => _passenger;
        /// <summary>
        /// Falls back to the root transform when the model has no "lean" child.
        /// </summary>
        internal Transform PoseFrame => _lean == null ? transform : _lean;
        internal Rigidbody Body => _body;
        /// <summary>
        /// Depth-first lookup by name. A cached entry is reused unless it is missing or its
        /// transform has been destroyed.
        /// </summary>
        internal Transform Marker(string name)
        {
            if (!_markers.TryGetValue(name, out Transform t) || t == null) { _markers[name] = t = FindDeep(transform, name); }
            return t;
        }
        /// <summary>
        /// Finds the player whose user id matches the ZDO's recorded user. It returns null if that
        /// player is too far from the seat.
        /// </summary>
        internal Player RiderNow()
        {
            if (_seat == null || !_nview.IsValid()) { return null; }
            long user = GetUser();
            if (user == 0)
            {
                return null;
            }

            foreach (Player p in Player.GetAllPlayers())
            {
                if (p != null && p.GetZDOID().UserID == user)
                {
                    // The local player must be attached within 1 m of the seat. Any other player
                    // only needs to be within 6 m, so a remote rider standing 5 m away still
                    // counts.
                    bool near = p == Player.m_localPlayer
                        ? p.IsAttached() && Vector3.Distance(p.transform.position, _seat.position) < 1f
                        : Vector3.Distance(p.transform.position, _seat.position) < 6f;
                    return near ? p : null;
                }
            }

            return null;
        }
        /// <summary>
        /// ZDO key that a passenger's own player ZDO carries, set to this vehicle's VehicleId.
        /// </summary>
        internal string PassengerMarkKey => Spec.Id + "_passenger";
        /// <summary>
        /// The local player counts as the passenger only when attached within 0.35 m of the
        /// passenger seat. A remote player counts when their ZDO holds this VehicleId under the
        /// passenger key and they are within 6 m.
        /// </summary>
        internal Player PassengerNow()
        {
            if (_passenger == null || !_nview.IsValid()) { return null; }
            long vid = VehicleId;
            if (vid == 0) { return null; }
            foreach (Player p in Player.GetAllPlayers())
            {
                if (p == null) { continue; }
                if (p == Player.m_localPlayer)
                {
                    if (p.IsAttached() && Vector3.Distance(p.transform.position, _passenger.position) < 0.35f)
                    {
                        return p; // sitting behind, on our own copy
                    }

                    continue;
                }

                ZDO pz = p.GetComponent<ZNetView>()?.GetZDO();
                if (pz != null && pz.GetLong(PassengerMarkKey, 0L) == vid && Vector3.Distance(p.transform.position, _passenger.position) < 6f)
                {
                    return p;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns 0 while the id is unassigned or the view is invalid. PassengerNow treats 0 as no
        /// vehicle.
        /// </summary>
        internal long VehicleId => _nview.IsValid() ? _nview.GetZDO().GetLong(Spec.Id + "_vid", 0L) : 0L;
        /// <summary>
        /// Owner only, and only while unset. Each Range call yields 1 to int.MaxValue - 1, so the
        /// first fills the high 32 bits and the second the low bits, and the result is never 0.
        /// </summary>
        private void EnsureId() { if (_nview.IsOwner() && _nview.GetZDO().GetLong(Spec.Id + "_vid", 0L) == 0L) { _nview.GetZDO().Set(Spec.Id + "_vid", UnityEngine.Random.Range(1, int.MaxValue) * 4294967296L | UnityEngine.Random.Range(1, int.MaxValue)); } }
        internal float Lean { get; private set; }
        internal float WheelsOnGround => _wheelsOnGround;
        /// <summary>
        /// Returns 0 when input is older than 0.5 s or near neutral. It returns 1 or 2 for forward
        /// without or with run, and 3 or 4 for reverse or brake at 1 m/s or less versus above it.
        /// Update reads 3 and up as braking for the lights.
        /// </summary>
        internal int Gear
        {
            get
            {
                if (Time.time - _inputAt > 0.5f)
                {
                    return 0;
                }

                if (_throttle > 0.1f)
                {
                    return _run ? 2 : 1;
                }

                if (_throttle < -0.1f || _brake)
                {
                    return Speed > 1f ? 4 : 3;
                }

                return 0;
            }
        }
        /// <summary>
        /// Null unless the player's current doodad controller is a GroundVehicle.
        /// </summary>
        internal static GroundVehicle Riding(Player p) => p == null ? null : p.GetDoodadController() as GroundVehicle;
        /// <summary>
        /// The order matters. RPCs are registered only after Spec and the network view check out,
        /// which is also what lets OnDestroy unregister them.
        /// </summary>
        private void Awake()
        {
            _nview = GetComponent<ZNetView>();
            _body = GetComponent<Rigidbody>();
            if (Spec is null || _nview == null || _body == null || _nview.GetZDO() is null)
            {
                enabled = false;
                return;
            }
            _rpcRequest = Spec.Id + "_Request";
            _rpcRelease = Spec.Id + "_Release";
            _rpcResponse = Spec.Id + "_Response";
            _rpcControls = Spec.Id + "_Controls";
            _userKey = Spec.Id + "_user";
            _steerKey = Spec.Id + "_steer";
            _nview.Register<long>(_rpcRequest, RPC_Request);
            _nview.Register<long>(_rpcRelease, RPC_Release);
            _nview.Register<bool>(_rpcResponse, RPC_Response);
            _nview.Register<float, float, bool>(_rpcControls, RPC_Controls);
            // Wheel count is the smaller of Spec.Wheels and the _drop capacity. A spec with 10
            // wheels gets 8 simulated ones.
            int n = Mathf.Min(Spec.Wheels.Length, _drop.Length);
            _mount = new Vector3[n];
            _wheel = new Transform[n];
            _spin = new Transform[n];
            for (int i = 0; i < n; i++)
            {
                // Each mount point is the wheel's rest position raised by half the travel, and
                // every wheel starts at half drop.
                _mount[i] = Spec.Wheels[i] + Vector3.up * (Spec.Travel * 0.5f);
                _wheel[i] = FindDeep(transform, "wheel" + i);
                _spin[i] = _wheel[i] != null ? _wheel[i].Find("spin") : null;
                _drop[i] = Spec.Travel * 0.5f;
            }
            _seat = FindDeep(transform, "seat");
            _passenger = FindDeep(transform, "passenger");
            _lean = FindDeep(transform, "lean");
            // Lights are picked by name prefix and lenses by exact name. Arrays found empty simply
            // skip their effects.
            _headLights = GetComponentsInChildren<Light>(true).Where(l => l.name.StartsWith("head")).ToArray();
            _tailLights = GetComponentsInChildren<Light>(true).Where(l => l.name.StartsWith("tail")).ToArray();
            _headLens = GetComponentsInChildren<Renderer>(true).Where(r => r.name == "lens_head").ToArray();
            _tailLens = GetComponentsInChildren<Renderer>(true).Where(r => r.name == "lens_tail").ToArray();
            _block = new MaterialPropertyBlock();
            _paintParts = GetComponentsInChildren<Renderer>(true).Where(r => r.name.StartsWith("paint")).ToArray();
            _bars = FindDeep(transform, "handlebars");
            _cranks = FindDeep(transform, "cranks");
            _kickstand = FindDeep(transform, "kickstand");
            // Pedals are searched only under the cranks. Without cranks the array is empty.
            _pedals = _cranks != null ? _cranks.GetComponentsInChildren<Transform>(true).Where(x => x.name == "pedal").ToArray() : new Transform[0];
            _rpcPaint = Spec.Id + "_Paint";
            _rpcRight = Spec.Id + "_Right";
            _paintKey = Spec.Id + "_paint";
            _nview.Register(_rpcPaint, RPC_Paint);
            _nview.Register(_rpcRight, RPC_Right);
            _contact = new bool[n];
            _foot = new Vector3[n];
            // With the Null graphics device, as in batch mode, _sound and _dust stay null. Every
            // later use goes through ?. or a null check.
            if (SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                _sound = new VehicleSound(transform, Spec);
                _dust = new VehicleDust(transform, n, Spec.DustSize);
            }
            // A missing seat disables the component after its RPCs are registered. All is not
            // joined in that case, and OnDestroy still unregisters the RPCs.
            if (_seat == null)
            {
                enabled = false;
                return;
            }
            Piece piece = GetComponent<Piece>();
            if (piece != null)
            {
                piece.m_canBeRemoved = true;
            }
            _body.mass = Spec.Mass;
            _body.linearDamping = 0.02f;
            _body.angularDamping = 2f;
            // The centre of mass is the average of the wheel positions, lifted 0.05 m. Max(1, …)
            // avoids dividing by zero when there are no wheels.
            Vector3 centre = Vector3.zero;
            foreach (Vector3 w in Spec.Wheels)
            {
                centre += w;
            }
            _body.centerOfMass = centre / Mathf.Max(1, Spec.Wheels.Length) + Vector3.up * 0.05f;
            // Static and computed once for all instances. -1 marks it as not yet built.
            if (_mask < 0)
            {
                _mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain");
            }
            _lastPos = transform.position;
            All.Add(this);
        }
        private void OnDestroy()
        {
            All.Remove(this);
            _sound?.Dispose();
            _dust?.Dispose();
            // _rpcRequest is set only after Awake passed its first guard, so unregistering happens
            // only when registration did.
            if (_nview != null && _nview.GetZDO() is not null && _rpcRequest is not null)
            {
                _nview.Unregister(_rpcPaint);
                _nview.Unregister(_rpcRight);
                _nview.Unregister(_rpcRequest);
                _nview.Unregister(_rpcRelease);
                _nview.Unregister(_rpcResponse);
                _nview.Unregister(_rpcControls);
            }
        }
        /// <summary>
        /// Depth-first and includes t itself. With duplicate names, the first match in child order
        /// wins.
        /// </summary>
        private static Transform FindDeep(Transform t, string name)
        {
            if (t.name == name)
            {
                return t;
            }

            foreach (Transform c in t)
            {
                Transform found = FindDeep(c, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
        public string GetHoverName() => Localization.instance.Localize(Spec is not null ? Spec.RideKey : "");
        /// <summary>
        /// Shows nothing without a seat or local player. Beyond UseRange it shows a greyed "too
        /// far" line; otherwise it shows the use prompt, offering to right the vehicle when it is
        /// flipped.
        /// </summary>
        public string GetHoverText()
        {
            if (_seat == null || Player.m_localPlayer == null)
            {
                return "";
            }

            if (Vector3.Distance(Player.m_localPlayer.transform.position, _seat.position) > Spec.UseRange)
            {
                return Localization.instance.Localize("<color=#888888>$piece_toofar</color>");
            }

            return Localization.instance.Localize("[<color=yellow><b>$KEY_Use</b></color>] " + (IsFlipped() ? Spec.RightKey : Spec.RideKey));
        }
        /// <summary>
        /// The vehicle counts as flipped when its up vector leans more than about 63 degrees from
        /// vertical (up.y below 0.45) and nobody holds the seat.
        /// </summary>
        private bool IsFlipped() => transform.up.y < 0.45f && _nview.IsValid() && GetUser() == 0;
        /// <summary>
        /// Checks ward access on the calling client before asking the owner to advance the paint.
        /// </summary>
        internal void NextPaint(Player player)
        {
            if (!_nview.IsValid() || player == null || Spec.Paints is null || Spec.Paints.Length == 0)
            {
                return;
            }

            if (!PrivateArea.CheckAccess(transform.position, 0f, true, false))
            {
                return;
            }

            _nview.InvokeRPC(_rpcPaint);
        }
        private void RPC_Paint(long sender)
        {
            try
            {
                if (!_nview.IsValid() || !_nview.IsOwner() || Spec.Paints is null || Spec.Paints.Length == 0)
                {
                    return;
                }

                // Cycles the stored paint index. With 3 paints, 2 becomes 0. Update picks the
                // change up on every copy within 0.5 s.
                _nview.GetZDO().Set(_paintKey, (_nview.GetZDO().GetInt(_paintKey, 0) + 1) % Spec.Paints.Length);
            }
            catch (Exception err)
            {
                UnityEngine.Debug.LogWarning("[" + Spec.Id + "] Paint: " + err);
            }
        }
        /// <summary>
        /// Runs only on the owner and only while nobody is recorded as rider.
        /// </summary>
        private void RPC_Right(long sender)
        {
            try
            {
                if (!_nview.IsValid() || !_nview.IsOwner() || GetUser() != 0)
                {
                    return;
                }

                // Lifts the vehicle 0.7 m, keeps only its yaw and zeroes both velocities, setting
                // the body and the transform together so the next physics step starts from the
                // righted pose.
                Vector3 p = transform.position + Vector3.up * 0.7f;
                Quaternion o = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
                _body.linearVelocity = Vector3.zero;
                _body.angularVelocity = Vector3.zero;
                _body.position = p;
                _body.rotation = o;
                transform.SetPositionAndRotation(p, o);
            }
            catch (Exception err)
            {
                UnityEngine.Debug.LogWarning("[" + Spec.Id + "] Right: " + err);
            }
        }
        public float GetHoverOffset() => 0f;
        public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
        /// <summary>
        /// A flipped vehicle is righted instead of mounted. The call returns true even when ward
        /// access blocks the righting.
        /// </summary>
        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if (hold || !_nview.IsValid())
            {
                return false;
            }

            Player player = user as Player;
            if (player == null || player.IsAttached())
            {
                return false;
            }

            if (IsFlipped())
            {
                if (PrivateArea.CheckAccess(transform.position, 0f, true, false))
                {
                    _nview.InvokeRPC(_rpcRight);
                }

                return true;
            }

            Mount(player, false);
            return true;
        }
        /// <summary>
        /// anyDistance skips only the UseRange check. The encumbrance and ward checks still apply.
        /// </summary>
        internal void Mount(Player player, bool anyDistance)
        {
            if (player == null || player.IsAttached() || !_nview.IsValid())
            {
                return;
            }

            if (player.IsEncumbered())
            {
                player.Message(MessageHud.MessageType.Center, Spec.TooHeavyKey);
                return;
            }

            if (!anyDistance && Vector3.Distance(player.transform.position, _seat.position) > Spec.UseRange)
            {
                player.Message(MessageHud.MessageType.Center, Spec.TooFarKey);
                return;
            }

            if (!PrivateArea.CheckAccess(transform.position, 0f, true, false))
            {
                return;
            }

            // Sends the request. RPC_Request decides only on the owner, and its answer comes back
            // through RPC_Response.
            _nview.InvokeRPC(_rpcRequest, player.GetZDOID().UserID);
        }
        /// <summary>
        /// Owner-side arbitration of who may ride.
        /// </summary>
        private void RPC_Request(long sender, long playerId)
        {
            try
            {
                if (!_nview.IsValid() || !_nview.IsOwner())
                {
                    return;
                }

                CalculateValidUser();
                long user = GetUser();
                // Grants the seat when the same player asks again or when the recorded user is not
                // valid, meaning none is set or their character is 12 m or more away.
                if (user == playerId || !_validUser)
                {
                    _nview.GetZDO().Set(_userKey, playerId);
                    _throttle = 0f;
                    _steerIn = 0f;
                    _steer = 0f;
                    _run = false;
                    _brake = false;
                    _nview.InvokeRPC(sender, _rpcResponse, true);
                    // The owner's leftover input is cleared, the grant is sent, and then ownership
                    // moves to the requester, so the rider's copy runs FixedUpdate from then on.
                    _nview.GetZDO().SetOwner(sender);
                }
                else
                {
                    _nview.InvokeRPC(sender, _rpcResponse, false);
                }
            }
            catch (Exception err)
            {
                UnityEngine.Debug.LogWarning("[" + Spec.Id + "] Request: " + err);
            }
        }
        /// <summary>
        /// Only the recorded user can release. Other ids, and non-owners, are ignored.
        /// </summary>
        private void RPC_Release(long sender, long playerId)
        {
            try
            {
                if (!_nview.IsValid() || !_nview.IsOwner() || GetUser() != playerId)
                {
                    return;
                }

                _nview.GetZDO().Set(_userKey, 0L);
                _throttle = 0f;
                _steerIn = 0f;
                _run = false;
                _brake = false;
            }
            catch (Exception err)
            {
                UnityEngine.Debug.LogWarning("[" + Spec.Id + "] Release: " + err);
            }
        }
        /// <summary>
        /// Runs on the requesting client. A grant makes the vehicle the local player's doodad
        /// controller and attaches them to the seat.
        /// </summary>
        private void RPC_Response(long sender, bool granted)
        {
            if (Player.m_localPlayer == null)
            {
                return;
            }

            if (!granted)
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_inuse");
                return;
            }

            Player.m_localPlayer.StartDoodadControl(this);
            Player.m_localPlayer.AttachStart(_seat, null, true, false, false, AttachAnimation, new Vector3(0f, 0.5f, 0f));
            // Shown at most once per process, and only when ShowHelp is absent or returns true.
            if (!_helped && Spec.HelpKey is not null && (Spec.ShowHelp is null || Spec.ShowHelp()))
            {
                _helped = true;
                Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, Spec.HelpKey);
            }
        }
        /// <summary>
        /// Sends the release for this player, then detaches them locally whether or not the owner
        /// accepts.
        /// </summary>
        public void OnUseStop(Player player)
        {
            if (!_nview.IsValid())
            {
                return;
            }

            _nview.InvokeRPC(_rpcRelease, player.GetZDOID().UserID);
            player.AttachStop();
        }
        /// <summary>
        /// Uses Unity's object truthiness, so it becomes false once the component is destroyed.
        /// </summary>
        public bool IsValid() => this;
        public Component GetControlledComponent() => this;
        public Vector3 GetPosition() => _seat != null ? _seat.position : transform.position;
        internal long GetUser() => _nview.IsValid() ? _nview.GetZDO().GetLong(_userKey, 0L) : 0L;
        /// <summary>
        /// A user counts as valid only if the first character ZDO with their user id lies within 12
        /// m of the vehicle.
        /// </summary>
        private void CalculateValidUser()
        {
            _validUser = false;
            long user = GetUser();
            if (user == 0 || ZNet.instance == null)
            {
                return;
            }

            foreach (ZDO zdo in ZNet.instance.GetAllCharacterZDOS())
            {
                if (zdo.m_uid.UserID == user)
                {
                    _validUser = Vector3.Distance(zdo.GetPosition(), transform.position) < 12f;
                    return;
                }
            }
        }
        /// <summary>
        /// Called with the local rider's input. moveDir.z is throttle, moveDir.x is steer and block
        /// is brake, and input time is stamped for the 0.4 s and 0.5 s staleness checks.
        /// </summary>
        public void ApplyControlls(Vector3 moveDir, Vector3 lookDir, bool run, bool autoRun, bool block)
        {
            _inputAt = Time.time;
            _throttle = Mathf.Clamp(moveDir.z, -1f, 1f);
            _steerIn = Mathf.Clamp(moveDir.x, -1f, 1f);
            _run = run;
            _brake = block;
            // Only a non-owner sends. A change in throttle, steer or run goes out at most every
            // 0.08 s, and unchanged input is sent again every 0.2 s, within the 0.4 s after which
            // the owner counts it released. Brake is not part of the message.
            if (_nview.IsValid() && !_nview.IsOwner() && (Time.time - _sentAt > 0.2f || (Time.time - _sentAt > 0.08f && (Mathf.Abs(_throttle - _sentThrottle) > 0.05f || Mathf.Abs(_steerIn - _sentSteer) > 0.05f || _run != _sentRun))))
            {
                _sentAt = Time.time;
                _sentThrottle = _throttle;
                _sentSteer = _steerIn;
                _sentRun = _run;
                _nview.InvokeRPC(_rpcControls, _throttle, _steerIn, _run);
            }
        }
        /// <summary>
        /// Owner side of the forwarded input. Brake is not carried, so the owner keeps whatever
        /// _brake it last had.
        /// </summary>
        private void RPC_Controls(long sender, float throttle, float steer, bool run)
        {
            if (!_nview.IsValid() || !_nview.IsOwner())
            {
                return;
            }

            _inputAt = Time.time;
            _throttle = Mathf.Clamp(throttle, -1f, 1f);
            _steerIn = Mathf.Clamp(steer, -1f, 1f);
            _run = run;
        }
        /// <summary>
        /// Owner-only simulation, in this order: rider check, water, suspension, unsticking, flip
        /// handling, upright torque, then drive, steering and grip only when a wheel touches
        /// ground.
        /// </summary>
        private void FixedUpdate()
        {
            if (!_nview.IsValid() || !_nview.IsOwner())
            {
                return;
            }

            float dt = Time.fixedDeltaTime;
            Transform t = transform;
            if (Time.time >= _userCheckAt)
            {
                _userCheckAt = Time.time + 0.5f;
                CalculateValidUser();
            }

            bool rider = _validUser;
            // Throttle and steer older than 0.4 s count as zero. Run and brake are only gated on a
            // valid rider.
            float throttle = rider && Time.time - _inputAt < 0.4f ? _throttle : 0f;
            float steer = rider && Time.time - _inputAt < 0.4f ? _steerIn : 0f;
            bool run = rider && _run;
            bool brake = rider && _brake;
            Vector3 centre = _body.worldCenterOfMass;
            // sink is how far the water surface sits above the centre of mass. Beyond 0.2 m the
            // vehicle floats and skips all wheel physics for the step.
            float sink = Floating.GetWaterLevel(centre, ref _water) - centre.y;
            if (sink > 0.2f)
            {
                // Upward force is the weight times 1.5·sink, capped at 1.6. At sink 0.5 that is
                // 0.75 of the weight, and from about 1.07 m down it stays at 1.6 of the weight.
                _body.AddForce(Vector3.up * (_body.mass * -Physics.gravity.y * Mathf.Clamp(sink * 1.5f, 0f, 1.6f)));
                _body.linearVelocity *= Mathf.Exp(-1.5f * dt);
                _body.angularVelocity *= Mathf.Exp(-1.0f * dt);
                for (int i = 0; i < _mount.Length; i++) { _drop[i] = Spec.Travel * 0.5f; _contact[i] = false; }
                _wheelsOnGround = 0f;
                return;
            }

            int n = _mount.Length;
            int hits = 0;
            int hitsFront = 0;
            // The spherecast radius is half the wheel radius, never more than 0.18 m.
            float wheelR = Mathf.Min(0.18f, Spec.WheelRadius * 0.5f);
            // The cast starts 0.45 m above each mount and reaches travel plus wheel radius below
            // it.
            float length = 0.45f + Spec.Travel + Spec.WheelRadius;
            // Per-wheel stiffness is set so that n wheels each compressed half the travel hold the
            // weight. For mass 100, n = 2 and Travel 0.2, that gives 981 / (2·0.1) = 4905 N/m.
            float eachStiff = _body.mass * -Physics.gravity.y / (n * Spec.Travel * 0.5f);
            // Critical damping per wheel would be 2·sqrt(k·m/n), so 1.2 gives 0.6 of critical.
            float eachDamp = 1.2f * Mathf.Sqrt(eachStiff * _body.mass / n);
            float eachMax = _body.mass * -Physics.gravity.y * 2.5f;
            Vector3 normals = Vector3.zero;
            for (int i = 0; i < n; i++)
            {
                Vector3 start = t.TransformPoint(_mount[i]) + t.up * 0.45f;
                if (Physics.SphereCast(start, wheelR, -t.up, out RaycastHit ground, length - wheelR, _mask, QueryTriggerInteraction.Ignore))
                {
                    // travelled is the distance from start to the ground along -up, and
                    // compression is the unused part of length. With length 1.0 and ground hit at
                    // 0.7, compression is 0.3.
                    float travelled = ground.distance + wheelR;
                    float compression = Mathf.Clamp(length - travelled, 0f, Spec.Travel + 0.45f);
                    Vector3 contact = start - t.up * (travelled - Spec.WheelRadius);
                    float rate = Vector3.Dot(_body.GetPointVelocity(contact), t.up);
                    // The force is clamped at zero, so a wheel can only push up, and at 2.5 times
                    // the full weight.
                    float force = Mathf.Clamp(eachStiff * compression - eachDamp * rate, 0f, eachMax);
                    _body.AddForceAtPosition(t.up * force, contact);
                    _drop[i] = Mathf.Clamp(Spec.Travel - compression, 0f, Spec.Travel);
                    _contact[i] = true;
                    hits++;
                    // The first Spec.Front wheels are the steering wheels. Only their contact
                    // enables yaw control below.
                    if (i < Spec.Front)
                    {
                        hitsFront++;
                    }

                    normals += ground.normal;
                }
                else
                {
                    _drop[i] = Spec.Travel;
                    _contact[i] = false;
                }
            }
            _wheelsOnGround = hits;

            // Stuck means throttling with speed under 0.3 m/s (0.09 squared). After 1.2 s the body
            // is lifted 0.35 m and pushed forward and up at 1.5 m/s each.
            _stuckFor = rider && throttle > 0.1f && _body.linearVelocity.sqrMagnitude < 0.09f ? _stuckFor + dt : 0f;
            if (_stuckFor > 1.2f)
            {
                _stuckFor = 0f;
                _body.position += Vector3.up * 0.35f;
                _body.linearVelocity = t.forward * 1.5f + Vector3.up * 1.5f;
            }

            // After 0.6 s nearly upside down (up.y below 0.1), the rider is dismounted, but only
            // on a client where the local player is the recorded user.
            _flippedFor = t.up.y < 0.1f && rider ? _flippedFor + dt : 0f;
            if (_flippedFor > 0.6f && Player.m_localPlayer != null && GetUser() == Player.m_localPlayer.GetZDOID().UserID)
            {
                _flippedFor = 0f;
                Player.m_localPlayer.StopDoodadControl();
            }

            Vector3 surface = hits > 0 ? normals.normalized : Vector3.up;
            Vector3 fore = t.forward;
            // Roll is the signed angle about forward between the vehicle's up and the ground
            // normal projected off the forward axis.
            float roll = Vector3.SignedAngle(Vector3.ProjectOnPlane(surface, fore), t.up, fore) * Mathf.Deg2Rad;
            float spinAbout = Vector3.Dot(_body.angularVelocity, fore);
            float uprightStrength = rider ? Spec.Upright : Spec.Upright * 2f;
            // Spin about forward is moved toward -5·roll·strength at up to 14·strength rad/s²,
            // which pulls the body back toward the ground normal. Without a rider the strength
            // doubles.
            _body.angularVelocity += fore * (Mathf.MoveTowards(spinAbout, -roll * 5f * uprightStrength, 14f * uprightStrength * dt) - spinAbout);

            // Airborne steps track air time and the last vertical speed and skip drive and
            // steering entirely.
            if (hits == 0)
            {
                _airTime += dt;
                _airVy = _body.linearVelocity.y;
                return;
            }
            // A landing after more than 0.25 s in the air passes the impact speed to Landed.
            if (_airTime > 0.25f && rider)
            {
                Landed(Mathf.Abs(_airVy));
            }

            _airTime = 0f;

            // f is forward along the ground and s is sideways on it. The current velocity is split
            // into those components.
            Vector3 along = Vector3.ProjectOnPlane(t.forward, surface);
            Vector3 f = along.normalized;
            Vector3 s = Vector3.Cross(surface, f);
            Vector3 current = _body.linearVelocity;
            float vFore = Vector3.Dot(current, f);
            float vSide = Vector3.Dot(current, s);
            // The fraction of wheels on the ground scales both acceleration and grip. One of two
            // wheels gives half.
            float wheelShare = hits / (float)n;

            if (rider && Spec.RamDamage is not null && vFore > 4f)
            {
                Ram(vFore);
            }

            float cruise = Spec.Cruise();
            float top = Spec.Top();
            // Stamina is charged only on the client whose local player is the rider, at Stamina ×
            // (3 when running) × throttle per second.
            if (Spec.Stamina is not null && rider && throttle > 0.1f && Player.m_localPlayer != null && GetUser() == Player.m_localPlayer.GetZDOID().UserID)
            {
                float cost = Spec.Stamina() * (run ? 3f : 1f) * throttle * dt;
                if (Player.m_localPlayer.HaveStamina(cost))
                {
                    Player.m_localPlayer.UseStamina(cost);
                }
                else
                {
                    // When stamina runs out, running stops and cruise is capped at 3 m/s for this
                    // step.
                    run = false;
                    cruise = Mathf.Min(cruise, 3f);
                }
            }

            // With stamina in use, top speed is reachable only while running.
            if (Spec.Stamina is not null && !run) { top = cruise; }
            float want;
            float pull;
            // Chooses a target forward speed and a rate. Unridden it brakes at 12 m/s². On
            // throttle the target is cruise or top times throttle, pulled 1.5 times faster when
            // slowing to it.
            if (!rider)
            {
                want = 0f; pull = 12f;
            }
            else if (throttle > 0.1f)
            {
                want = (run ? top : cruise) * throttle;
                pull = vFore < want ? Spec.Accel() : Spec.Accel() * 1.5f;
            }
            else if (throttle < -0.1f || brake)
            {
                // Above 1 m/s forward, braking targets 0 at twice the acceleration. Otherwise it
                // reverses at Reverse × max(0.3, -throttle), so brake with no throttle backs up at
                // 30 percent.
                want = vFore > 1f ? 0f : -Spec.Reverse() * Mathf.Max(0.3f, -throttle);
                pull = vFore > 0f ? Spec.Accel() * 2f : Spec.Accel() * 0.6f;
            }
            else
            {
                want = 0f; pull = Spec.Coast();
            }
            float forward = Mathf.MoveTowards(vFore, want, pull * dt * wheelShare);
            // Keeps the result within the larger of the current and target speed magnitudes.
            float cap = Mathf.Max(Mathf.Abs(vFore), Mathf.Abs(want));
            forward = Mathf.Clamp(forward, -cap, cap);

            // Steering moves at 9 units/s when easing off or crossing sides and at 5 units/s when
            // turning further.
            float steerRate = Mathf.Abs(steer) < Mathf.Abs(_steer) || steer * _steer < 0f ? 9f : 5f;
            _steer = Mathf.MoveTowards(_steer, steer, steerRate * dt);
            float spunAbout = Vector3.Dot(_body.angularVelocity, surface);
            float spun = spunAbout;
            if (hitsFront > 0)
            {
                float pace = Mathf.Abs(vFore);
                // The turn radius grows from MinRadius toward 2.5·MinRadius as speed nears top. At
                // half of top it is 1.75·MinRadius.
                float radius = Mathf.Lerp(Spec.MinRadius, Spec.MinRadius * 2.5f, Mathf.Clamp01(pace / Mathf.Max(1f, top)));
                // The yaw-rate cap is the least of pace/radius (pace at least 2),
                // LateralAccel/pace and TurnRate. At pace 5 with radius 3.5, LateralAccel 8 and
                // TurnRate 90°, the caps are 1.43, 1.6 and 1.57 rad/s, so it is 1.43.
                float ceiling = Mathf.Min(Mathf.Max(pace, 2f) / radius, Spec.LateralAccel / Mathf.Max(pace, 1f), Spec.TurnRate() * Mathf.Deg2Rad);
                // Steering is mirrored when reversing faster than 0.5 m/s.
                float wantSpin = _steer * ceiling * (vFore < -0.5f ? -1f : 1f);
                spun = Mathf.MoveTowards(spunAbout, wantSpin, 16f * dt);
                _body.angularVelocity += surface * (spun - spunAbout);
            }

            // Sideways speed decays exponentially with grip, and four times faster without a
            // rider.
            float slide = vSide * Mathf.Exp(-Spec.Grip() * dt * wheelShare * (rider ? 1f : 4f));
            Vector3 velocity = current + f * (forward - vFore) + s * (slide - vSide);
            // The new velocity is rotated by this step's yaw change, so travel direction follows
            // the heading.
            _body.linearVelocity = Quaternion.AngleAxis(spun * Mathf.Rad2Deg * dt, surface) * velocity;

            // Shares steer through the ZDO for other copies' visuals, only after a change above
            // 0.02 and at most every 0.15 s.
            if (Mathf.Abs(_steer - _steerWritten) > 0.02f && Time.time - _steerWrittenAt > 0.15f)
            {
                _steerWritten = _steer;
                _steerWrittenAt = Time.time;
                _nview.GetZDO().Set(_steerKey, _steer);
            }
        }
        /// <summary>
        /// Impacts under 2.5 m/s are ignored. At 4 m/s the burst has 10 particles (clamped 6 to 30)
        /// and the thud strength is 4/12.
        /// </summary>
        private void Landed(float speed)
        {
            if (speed < 2.5f)
            {
                return;
            }

            for (int i = 0; i < _wheel.Length; i++)
            {
                _foot[i] = _wheel[i] != null ? _wheel[i].position - transform.up * (Spec.WheelRadius * 0.85f) : transform.position;
            }
            _dust?.Burst(_foot, Mathf.Clamp((int)(speed * 2.5f), 6, 30));
            _sound?.Thud(speed / 12f);
        }
        /// <summary>
        /// Maps each rammed character to the time until which it cannot be rammed again.
        /// </summary>
        private readonly Dictionary<Character, float> _rammed = new Dictionary<Character, float>();
        private void Ram(float along)
        {
            // Only the rider's own client deals ram damage, and only for a positive RamDamage.
            float force = Spec.RamDamage();
            Player rider = Player.m_localPlayer;
            if (force <= 0f || rider == null || GetUser() != rider.GetZDOID().UserID)
            {
                return;
            }

            if (_characterMask < 0) { _characterMask = LayerMask.GetMask("character", "character_net"); }
            Transform t = transform;
            // Collects characters in the ram box, placed and rotated with the vehicle, into the
            // shared 24-slot buffer.
            int hits = Physics.OverlapBoxNonAlloc(t.TransformPoint(Spec.RamCenter), Spec.RamSize * 0.5f, RamHits, t.rotation, _characterMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < hits; i++)
            {
                Character hit = RamHits[i].GetComponentInParent<Character>();
                // Skips players, the dead, the tamed, non-enemies of the rider and anyone still
                // within their 0.8 s cooldown.
                if (hit == null || hit.IsPlayer() || hit.IsDead() || hit.IsTamed() || !BaseAI.IsEnemy(rider, hit) || _rammed.TryGetValue(hit, out float when) && Time.time < when)
                {
                    continue;
                }

                _rammed[hit] = Time.time + 0.8f;
                HitData damage = new HitData();
                // Damage grows with speed above 3 m/s. FixedUpdate calls this only above 4 m/s, so
                // at 8 m/s with force 5 the blunt damage is 25 and the push is 112.
                damage.m_damage.m_blunt = (along - 3f) * force;
                damage.m_pushForce = along * 14f;
                damage.m_point = hit.GetCenterPoint();
                damage.m_dir = Vector3.ProjectOnPlane(hit.transform.position - t.position, Vector3.up).normalized + Vector3.up * 0.25f;
                damage.m_attacker = rider.GetZDOID();
                hit.Damage(damage);
                // Each hit takes 10 percent off the vehicle's speed.
                _body.linearVelocity *= 0.9f;
            }
            // Past 40 entries, destroyed or expired characters are pruned.
            if (_rammed.Count > 40)
            {
                foreach (Character stale in _rammed.Where(kv => kv.Key == null || Time.time > kv.Value).Select(kv => kv.Key).ToList())
                {
                    _rammed.Remove(stale);
                }
            }
        }
        /// <summary>
        /// Unlike RiderNow, this checks distance to the vehicle root with a 12 m limit and does not
        /// require the player to be attached.
        /// </summary>
        internal bool Occupied()
        {
            long user = GetUser();
            if (user == 0)
            {
                return false;
            }

            foreach (Player p in Player.GetAllPlayers())
            {
                if (p != null && p.GetZDOID().UserID == user && Vector3.Distance(p.transform.position, transform.position) < 12f)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Runs on every copy and drives only visuals, lights, paint, dust and sound. EnsureId runs
        /// here because it needs no physics.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f || !_nview.IsValid()) { return; }
            EnsureId();
            Vector3 pos = transform.position;
            // Smoothed with rate 6/s, so a copy without physics still gets a usable velocity.
            _velocity = Vector3.Lerp(_velocity, (pos - _lastPos) / dt, Mathf.Clamp01(dt * 6f));
            _lastPos = pos;
            float alongNow = Vector3.Dot(_velocity, transform.forward);
            Speed = alongNow;
            // The owner shows its own smoothed steer, and other copies show the value shared
            // through the ZDO. The owner shows zero when no valid rider is present.
            float wheelSteer = _nview.IsOwner() ? _steer : _nview.GetZDO().GetFloat(_steerKey, 0f);
            if (!_validUser && _nview.IsOwner()) { wheelSteer = 0f; }
            _steerShown = Mathf.MoveTowards(_steerShown, wheelSteer, 6f * dt);
            // Wheel spin uses angle = distance / radius. At 5 m/s with a 0.35 m radius that is
            // about 818 degrees per second.
            _spinAngle = (_spinAngle + alongNow / Mathf.Max(0.05f, Spec.WheelRadius) * Mathf.Rad2Deg * dt) % 360f;
            for (int i = 0; i < _wheel.Length; i++)
            {
                Transform w = _wheel[i];
                if (w == null) { continue; }
                // Wheel meshes move up and down with the suspension drop. Front wheels also yaw up
                // to 28 degrees at full steer.
                w.localPosition = Spec.Wheels[i] + Vector3.up * (Spec.Travel * 0.5f - _drop[i]);
                w.localRotation = Quaternion.Euler(0f, i < Spec.Front ? _steerShown * 28f : 0f, 0f);
                if (_spin[i] != null)
                {
                    _spin[i].localRotation = Quaternion.Euler(_spinAngle, 0f, 0f);
                }
            }
            float yaw = transform.eulerAngles.y;
            // Yaw rate in rad/s, smoothed at 8/s. DeltaAngle keeps the 359→1 degree wrap from
            // counting as a large turn.
            _yawRate = Mathf.Lerp(_yawRate, Mathf.DeltaAngle(_lastYaw, yaw) * Mathf.Deg2Rad / dt, Mathf.Clamp01(dt * 8f));
            _lastYaw = yaw;
            // Lean is -atan2(speed·yawRate, 22) in degrees, limited to ±32. At 8 m/s turning 0.5
            // rad/s that is about -10.3 degrees.
            Lean = Mathf.Clamp(-Mathf.Atan2(alongNow * _yawRate, 22f) * Mathf.Rad2Deg, -32f, 32f);
            if (_lean != null)
            {
                _lean.localRotation = Quaternion.Slerp(_lean.localRotation, Quaternion.Euler(0f, 0f, Spec.LeansWithTurn ? Lean : 0f), Mathf.Clamp01(dt * 8f));
            }
            bool ridden = GetUser() != 0;
            bool dark = !EnvMan.IsDaylight() || Player.m_localPlayer != null && Player.m_localPlayer.InInterior();
            bool headOn = ridden && dark;
            // Gear uses this copy's own input fields, so braking shows where that input was
            // received.
            bool brakingNow = ridden && Gear >= 3;
            foreach (Light lamp in _headLights) { lamp.enabled = headOn; }
            // Tail lights run at 0.5 when lit for darkness and brighten to 1.6 while braking.
            foreach (Light lamp in _tailLights) { lamp.enabled = ridden && dark || brakingNow; lamp.intensity = brakingNow ? 1.6f : 0.5f; }
            Glow(_headLens, headOn ? 2.2f : 0f, new Color(1f, 0.93f, 0.75f));
            // Tail lens glow is 3.0 when braking, 1.0 in the dark, 0.35 when ridden in daylight
            // and 0 when nobody rides.
            Glow(_tailLens, ridden ? brakingNow ? 3.0f : dark ? 1.0f : 0.35f : 0f, new Color(1f, 0.1f, 0.05f));
            if (_bars != null)
            {
                _bars.localRotation = Quaternion.Euler(0f, _steerShown * 30f, 0f);
            }
            if (_cranks != null)
            {
                // Cranks turn only while ridden forward above 0.8 m/s, so they hold their angle
                // otherwise.
                if (ridden && alongNow > 0.8f)
                {
                    _crankAngle = (_crankAngle + alongNow * 0.9f * Mathf.Rad2Deg * dt) % 360f;
                }
                _cranks.localRotation = Quaternion.Euler(_crankAngle, 0f, 0f);
                foreach (Transform pedal in _pedals)
                {
                    // Pedals counter-rotate against the cranks so they stay level.
                    pedal.localRotation = Quaternion.Euler(-_crankAngle, 0f, 0f);
                }
            }
            if (_kickstand != null)
            {
                _kickstand.localRotation = Quaternion.Slerp(_kickstand.localRotation, Quaternion.Euler(ridden ? 80f : 0f, 0f, 0f), Mathf.Clamp01(dt * 7f));
            }
            // Polls the paint index every 0.5 s. _paintShown starts at -1, so the first poll
            // always applies a colour.
            if (Spec.Paints is not null && Spec.Paints.Length > 0 && Time.time > _paintReadAt)
            {
                _paintReadAt = Time.time + 0.5f;
                int choice = _nview.GetZDO().GetInt(_paintKey, 0) % Spec.Paints.Length;
                if (choice != _paintShown)
                {
                    _paintShown = choice;
                    foreach (Renderer region in _paintParts)
                    {
                        if (region == null)
                        {
                            continue;
                        }

                        // The shared block is reloaded from each renderer first, so other
                        // per-renderer properties are kept when the colour is set.
                        region.GetPropertyBlock(_block);
                        _block.SetColor("_Color", Spec.Paints[choice]);
                        region.SetPropertyBlock(_block);
                    }
                }
            }
            if (_dust is not null)
            {
                for (int i = 0; i < _wheel.Length; i++)
                {
                    _foot[i] = _wheel[i] != null ? _wheel[i].position - transform.up * (Spec.WheelRadius * 0.85f) : transform.position;
                    // Non-owners have no wheel casts, so contact is guessed from vertical speed
                    // under 2 m/s.
                    if (!_nview.IsOwner())
                    {
                        _contact[i] = Mathf.Abs(_velocity.y) < 2f;
                    }
                }
                // Digging dust applies only on the owner while driving slower than 3.5 m/s.
                bool digging = ridden && Gear >= 1 && Mathf.Abs(alongNow) < 3.5f && _nview.IsOwner();
                _dust.Tick(_foot, _contact, Mathf.Clamp01(Mathf.Abs(alongNow) / Mathf.Max(1f, Spec.Top())), Mathf.Abs(_steerShown), digging);
            }
            float onLine = Mathf.Abs(alongNow * _yawRate);
            // Squeal ramps from 0 at half of LateralAccel to 1 at full. With LateralAccel 8, a
            // lateral load of 6 gives 0.5.
            float squeal = Mathf.Clamp01((onLine - 0.5f * Spec.LateralAccel) / (0.5f * Spec.LateralAccel));
            // Non-owners always report being on the ground, since their wheel contact count is
            // never updated.
            _sound?.Tick(ridden, Mathf.Clamp01(Mathf.Abs(alongNow) / Mathf.Max(1f, Spec.Top())), !_nview.IsOwner() || _wheelsOnGround > 0f, squeal);
        }
        /// <summary>
        /// Writes the emission colour through the shared property block and skips destroyed lenses.
        /// </summary>
        private void Glow(Renderer[] lenses, float strength, Color colour)
        {
            foreach (Renderer lens in lenses)
            {
                if (lens == null) { continue; }
                lens.GetPropertyBlock(_block);
                _block.SetColor(EmissionId, colour * strength);
                lens.SetPropertyBlock(_block);
            }
        }
        /// <summary>
        /// Registry behind Loaded. Only vehicles that finished Awake are added, and each removes
        /// itself in OnDestroy.
        /// </summary>
        private static readonly List<GroundVehicle> All = new List<GroundVehicle>();
        private static int _mask = -1;
        private static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");
        private Renderer[] _headLens = new Renderer[0];
        private Renderer[] _tailLens = new Renderer[0];
        private Light[] _headLights = new Light[0];
        private Light[] _tailLights = new Light[0];
        private MaterialPropertyBlock _block;
        private VehicleSound _sound;
        private VehicleDust _dust;
        private Renderer[] _paintParts = new Renderer[0];
        private int _paintShown = -1;
        private Transform _bars;
        private Transform _cranks;
        private Transform _kickstand;
        private Transform[] _pedals = new Transform[0];
        private string _rpcPaint;
        private string _rpcRight;
        private string _paintKey;
        private float _paintReadAt = 0f;
        private float _crankAngle = 0f;
        private float _flippedFor = 0f;
        private float _stuckFor = 0f;
        private float _airTime = 0f;
        private float _airVy = 0f;
        private bool[] _contact = new bool[0];
        private Vector3[] _foot = new Vector3[0];
        /// <summary>
        /// A static buffer shared by all vehicles. Overlaps beyond its 24 slots are not reported.
        /// </summary>
        private static readonly Collider[] RamHits = new Collider[24];
        private static int _characterMask = -1;
    }
}
