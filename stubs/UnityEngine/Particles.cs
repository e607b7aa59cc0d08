// Stand-in for the Unity engine's particle system: the modules are views onto the system, as in Unity; a playing
// system emits at its rate and its particles live out their start lifetime. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5 }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

    public class ParticleSystemRenderer : Renderer { }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        private static readonly List<ParticleSystem> All = new List<ParticleSystem>();
        private readonly List<float> _ages = new List<float>();
        private float _due;
        /// <summary>
        /// Loop and PlayOnAwake are only stored. A system never starts by itself here, unlike
        /// Unity, where playOnAwake starts it on activation. Once played, it emits until stopped,
        /// even when not looping, whereas Unity stops a non-looping system after its duration.
        /// </summary>
        internal bool Loop = true, PlayOnAwake = true;
        internal ParticleSystemSimulationSpace Space;
        internal MinMaxCurve Lifetime = new MinMaxCurve(5f), StartSpeed = new MinMaxCurve(5f), StartSize = new MinMaxCurve(1f),
            StartRotation = new MinMaxCurve(0f), Gravity = new MinMaxCurve(0f), Rate = new MinMaxCurve(10f), SizeCurve = new MinMaxCurve(1f);
        internal MinMaxGradient StartColor = new MinMaxGradient(Color.white), ColorCurve = new MinMaxGradient(Color.white);
        internal int MaxParticles = 1000;
        internal ParticleSystemShapeType ShapeType = ParticleSystemShapeType.Cone;
        internal float Angle = 25f, Radius = 1f;
        internal bool ColorEnabled, SizeEnabled;
        internal override void OnAdded() => All.Add(this);

        public bool isPlaying { get; private set; }
        public int particleCount => _ages.Count;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Clear() => _ages.Clear();
        /// <summary>
        /// Every particle gets the middle of the start lifetime, for example 3 for a range of 2 to
        /// 4, where Unity picks each lifetime at random within the range.
        /// </summary>
        public void Emit(int count) { for (int i = 0; i < count && _ages.Count < MaxParticles; i++) _ages.Add(Lifetime.Middle); }

        internal static void StepAll(float dt)
        {
            All.RemoveAll(p => p.Destroyed);
            foreach (var p in All) p.Step(dt);
        }
        private void Step(float dt)
        {
            for (int i = _ages.Count - 1; i >= 0; i--) if ((_ages[i] -= dt) <= 0f) _ages.RemoveAt(i);
            if (!isPlaying || !gameObject.activeInHierarchy) return;
            // Only Rate.constant drives emission, so a rate set as two constants emits at its
            // maximum and one set as a curve emits at its multiplier, without Unity's random or
            // curve-sampled rate.
            _due += Rate.constant * dt;
            int n = (int)_due;
            _due -= n;
            Emit(n);
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constant, constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) : this() { this.constant = constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; constant = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; constant = multiplier; }
            public static implicit operator MinMaxCurve(float f) => new MinMaxCurve(f);
            internal float Middle => mode == ParticleSystemCurveMode.TwoConstants ? (constantMin + constantMax) * 0.5f : constant;
        }

        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;
            public MinMaxGradient(Color color) : this() { this.color = color; }
            public MinMaxGradient(Gradient gradient) : this() { this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
        }

        public struct MainModule
        {
            private readonly ParticleSystem _p;
            internal MainModule(ParticleSystem p) { _p = p; }
            public bool loop { get => _p.Loop; set => _p.Loop = value; }
            public bool playOnAwake { get => _p.PlayOnAwake; set => _p.PlayOnAwake = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => _p.Space; set => _p.Space = value; }
            public MinMaxCurve startLifetime { get => _p.Lifetime; set => _p.Lifetime = value; }
            public MinMaxCurve startSpeed { get => _p.StartSpeed; set => _p.StartSpeed = value; }
            public MinMaxCurve startSize { get => _p.StartSize; set => _p.StartSize = value; }
            public MinMaxCurve startRotation { get => _p.StartRotation; set => _p.StartRotation = value; }
            public MinMaxCurve gravityModifier { get => _p.Gravity; set => _p.Gravity = value; }
            public MinMaxGradient startColor { get => _p.StartColor; set => _p.StartColor = value; }
            public int maxParticles { get => _p.MaxParticles; set => _p.MaxParticles = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _p;
            internal EmissionModule(ParticleSystem p) { _p = p; }
            public MinMaxCurve rateOverTime { get => _p.Rate; set => _p.Rate = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem _p;
            internal ShapeModule(ParticleSystem p) { _p = p; }
            public ParticleSystemShapeType shapeType { get => _p.ShapeType; set => _p.ShapeType = value; }
            public float angle { get => _p.Angle; set => _p.Angle = value; }
            public float radius { get => _p.Radius; set => _p.Radius = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem _p;
            internal ColorOverLifetimeModule(ParticleSystem p) { _p = p; }
            public bool enabled { get => _p.ColorEnabled; set => _p.ColorEnabled = value; }
            public MinMaxGradient color { get => _p.ColorCurve; set => _p.ColorCurve = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem _p;
            internal SizeOverLifetimeModule(ParticleSystem p) { _p = p; }
            public bool enabled { get => _p.SizeEnabled; set => _p.SizeEnabled = value; }
            public MinMaxCurve size { get => _p.SizeCurve; set => _p.SizeCurve = value; }
        }
    }
}
