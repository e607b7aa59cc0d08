// Stand-in for the Unity engine's physics: Rigidbody integration at each fixed step (gravity, forces, torque about the
// centre of mass with a plain inertia, damping, and resting on static colliders), colliders as turned boxes and
// spheres, SphereCast/Raycast against them and OverlapBoxNonAlloc, and the layer names of the game's project.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> All = new List<Rigidbody>();
        private Vector3? _com, _inertia;
        private Vector3 _force, _torque;
        public float mass = 1f;
        public float linearDamping = 0f;
        public float angularDamping = 0.05f;
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public bool detectCollisions = true;
        public float maxAngularVelocity = 50f;
        internal override void OnAdded() => All.Add(this);
        public Vector3 velocity { get => linearVelocity; set => linearVelocity = value; }
        /// <summary>
        /// With no value set, the centre of mass is the object's origin, unlike Unity, which
        /// derives it from the attached colliders.
        /// </summary>
        public Vector3 centerOfMass { get => _com ?? Vector3.zero; set => _com = value; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        /// <summary>
        /// The default inertia is mass × 0.25 on every axis, for example (1, 1, 1) for a mass of 4,
        /// where Unity derives it from the colliders' shapes.
        /// </summary>
        public Vector3 inertiaTensor { get => _inertia ?? Vector3.one * (mass * 0.25f); set => _inertia = value; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public Vector3 GetPointVelocity(Vector3 p) => linearVelocity + Vector3.Cross(angularVelocity, p - worldCenterOfMass);

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: _force += f; break;
                case ForceMode.Acceleration: _force += f * mass; break;
                case ForceMode.Impulse: linearVelocity += f / mass; break;
                default: linearVelocity += f; break;
            }
        }
        public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
        {
            // Torque in ForceMode.Acceleration is added straight to the angular velocity, like
            // VelocityChange, unlike Unity, which applies it as an angular acceleration over the
            // fixed step.
            if (mode == ForceMode.Force) _torque += t;
            else angularVelocity += mode == ForceMode.Impulse ? Spin(t) : t;
        }
        public void AddForceAtPosition(Vector3 f, Vector3 p, ForceMode mode = ForceMode.Force)
        {
            AddForce(f, mode);
            AddTorque(Vector3.Cross(p - worldCenterOfMass, f), mode);
        }

        /// <summary>The change of spin a torque impulse gives, through the inertia in the body's own axes.</summary>
        private Vector3 Spin(Vector3 t)
        {
            var r = transform.rotation; var local = Quaternion.Inverse(r) * t; var i = inertiaTensor;
            return r * new Vector3(local.x / i.x, local.y / i.y, local.z / i.z);
        }

        internal void Step(float dt)
        {
            if (isKinematic || !gameObject.activeInHierarchy) { _force = _torque = Vector3.zero; return; }
            if (useGravity) _force += Physics.gravity * mass;
            linearVelocity += _force / mass * dt;
            angularVelocity += Spin(_torque * dt);
            _force = _torque = Vector3.zero;
            linearVelocity *= 1f / (1f + dt * linearDamping);
            angularVelocity *= 1f / (1f + dt * angularDamping);
            angularVelocity = Vector3.ClampMagnitude(angularVelocity, maxAngularVelocity);
            // Turning about the centre of mass moves the origin too.
            var com = worldCenterOfMass;
            var turn = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity);
            transform.rotation = (turn * transform.rotation).normalized;
            transform.position += com - worldCenterOfMass + linearVelocity * dt;
            if (detectCollisions) Rest(dt);
        }

        /// <summary>Keeps the body's solid boxes out of the static colliders under them.</summary>
        private void Rest(float dt)
        {
            float deepest = 0f;
            foreach (var c in GetComponentsInChildren<Collider>())
            {
                if (!c.enabled || c.isTrigger || c.gameObject.layer == 10) continue;
                foreach (var corner in c.Corners())
                {
                    if (!Physics.Cast(corner + Vector3.up * 2f, 0f, Vector3.down, out var hit, 2.5f, ~0, QueryTriggerInteraction.Ignore, x => x.attachedRigidbody == null))
                        continue;
                    deepest = Math.Max(deepest, hit.point.y - corner.y);
                }
            }
            if (deepest <= 0f) return;
            transform.position += Vector3.up * deepest;
            if (linearVelocity.y < 0f) linearVelocity.y = 0f;
            linearVelocity *= Mathf.Clamp01(1f - 4f * dt);
            angularVelocity *= Mathf.Clamp01(1f - 4f * dt);
        }
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> All = new List<Collider>();
        public bool enabled { get; set; } = true;
        public bool isTrigger;
        internal override void OnAdded() => All.Add(this);
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.one;
        internal virtual bool Round => false;
        internal Vector3 WorldCenter => transform.TransformPoint(LocalCenter);
        internal Vector3 HalfExtents
        {
            get { var s = Vector3.Scale(LocalSize, transform.lossyScale) * 0.5f; return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); }
        }
        internal IEnumerable<Vector3> Corners()
        {
            var c = WorldCenter; var r = transform.rotation; var e = HalfExtents;
            for (int i = 0; i < 8; i++)
                yield return c + r * new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
        }
        public Bounds bounds
        {
            get
            {
                var b = new Bounds(WorldCenter, Vector3.zero);
                foreach (var p in Corners()) b.Encapsulate(p);
                return b;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => Vector3.one * (radius * 2f);
        internal override bool Round => true;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;
        internal override Vector3 LocalCenter => center;
        /// <summary>
        /// Capsules are treated as boxes here, radius × 2 across and the larger of height and
        /// diameter along direction, whereas Unity gives them rounded ends.
        /// </summary>
        internal override Vector3 LocalSize
        {
            get { var s = Vector3.one * (radius * 2f); s[direction] = Math.Max(height, radius * 2f); return s; }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        /// <summary>
        /// A mesh collider stands for the box of its mesh's bounds, convex or not, where Unity
        /// tests the mesh's triangles or its convex hull.
        /// </summary>
        internal override Vector3 LocalCenter => (sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh)?.bounds.center ?? Vector3.zero;
        internal override Vector3 LocalSize => (sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh)?.bounds.size ?? Vector3.zero;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        internal static void Step(float dt)
        {
            Rigidbody.All.RemoveAll(b => b.Destroyed);
            foreach (var body in Rigidbody.All.ToArray()) body.Step(dt);
        }

        private static IEnumerable<Collider> Live(int mask, QueryTriggerInteraction q)
        {
            Collider.All.RemoveAll(c => c.Destroyed);
            return Collider.All.Where(c => c.enabled && c.gameObject.activeInHierarchy && (mask & (1 << c.gameObject.layer)) != 0
                && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, 0f, direction, out hit, maxDistance, layerMask, q, null);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, 0f, direction, out _, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, null);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, radius, direction, out hit, maxDistance, layerMask, q, null);

        /// <summary>The nearest collider a sphere swept along the ray meets; one it starts inside is not a hit.</summary>
        internal static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance, int mask,
            QueryTriggerInteraction q, Func<Collider, bool> where)
        {
            hit = default(RaycastHit);
            var d = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (var c in Live(mask, q))
            {
                if (where != null && !where(c)) continue;
                var r = c.transform.rotation; var inv = Quaternion.Inverse(r);
                var e = c.HalfExtents;
                var o = inv * (origin - c.WorldCenter); var dl = inv * d;
                float t; Vector3 normal;
                if (c.Round)
                {
                    float rad = Math.Max(e.x, Math.Max(e.y, e.z)) + radius;
                    float b = Vector3.Dot(o, dl), k = o.sqrMagnitude - rad * rad, disc = b * b - k;
                    if (k <= 0f || disc < 0f) continue;
                    t = -b - (float)Math.Sqrt(disc);
                    normal = r * (o + dl * t).normalized;
                }
                else
                {
                    float enter = float.NegativeInfinity, exit = float.PositiveInfinity; int axis = -1;
                    bool miss = false;
                    for (int i = 0; i < 3 && !miss; i++)
                    {
                        float ext = e[i] + radius;
                        if (Math.Abs(dl[i]) < 1e-9f) { miss = Math.Abs(o[i]) > ext; continue; }
                        float t1 = (-ext - o[i]) / dl[i], t2 = (ext - o[i]) / dl[i];
                        if (t1 > t2) { var s = t1; t1 = t2; t2 = s; }
                        if (t1 > enter) { enter = t1; axis = i; }
                        exit = Math.Min(exit, t2);
                    }
                    if (miss || axis < 0 || enter > exit || enter < 0f) continue;
                    t = enter;
                    var n = Vector3.zero; n[axis] = dl[axis] > 0f ? -1f : 1f;
                    normal = r * n;
                }
                if (t > best) continue;
                best = t; found = true;
                hit = new RaycastHit { distance = t, normal = normal, point = origin + d * t - normal * radius, collider = c };
            }
            return found;
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation,
            int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            var axes = new[] { orientation * Vector3.right, orientation * Vector3.up, orientation * Vector3.forward };
            var world = new[] { Vector3.right, Vector3.up, Vector3.forward };
            foreach (var c in Live(mask, q))
            {
                if (n >= results.Length) break;
                // Each collider is tested by its world axis-aligned bounds, not its turned box or
                // sphere, so this can report overlaps that Unity would not.
                var b = c.bounds;
                bool apart = false;
                foreach (var l in axes.Concat(world))
                {
                    float r1 = Math.Abs(halfExtents.x * Vector3.Dot(axes[0], l)) + Math.Abs(halfExtents.y * Vector3.Dot(axes[1], l)) + Math.Abs(halfExtents.z * Vector3.Dot(axes[2], l));
                    float r2 = Math.Abs(b.extents.x * l.x) + Math.Abs(b.extents.y * l.y) + Math.Abs(b.extents.z * l.z);
                    if (Math.Abs(Vector3.Dot(center - b.center, l)) > r1 + r2) { apart = true; break; }
                }
                if (!apart) results[n++] = c;
            }
            return n;
        }
    }

    public struct LayerMask
    {
        /// <summary>The game project's layers.</summary>
        private static readonly string[] Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "piece", "character", "piece_nonsolid", "terrain", "static_solid", "Default_small", "character_net", "vehicle",
            "item", "", "", "", "", "", "", "", "", "", "", "", "", "", "", ""
        };
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int NameToLayer(string name) => Array.IndexOf(Names, name) is int i && i >= 0 && name != "" ? i : -1;
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? Names[layer] : "";
        public static int GetMask(params string[] names)
        {
            int m = 0;
            foreach (var n in names) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }
}
