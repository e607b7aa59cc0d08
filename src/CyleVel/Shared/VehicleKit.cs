using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Audio;

namespace CyleVel.Shared
{
    /// <summary>
    /// Three looping sources per vehicle are fed each frame by Tick, and a one-shot thud plays on
    /// top. The four clips are built once and shared by every vehicle through the static fields.
    /// </summary>
    internal sealed class VehicleSound : System.IDisposable
    {
        private static AudioClip _engineClip;
        private static AudioClip _rollClip;
        private static AudioClip _skidClip;
        private static AudioClip _thudClip;
        /// <summary>
        /// Looked up once by its (float[], int) signature and invoked on each freshly built clip.
        /// </summary>
        private static readonly System.Reflection.MethodInfo SetData =
            typeof(AudioClip).GetMethod("SetData", new[] { typeof(float[]), typeof(int) });
        private static AudioMixerGroup _mixer;
        /// <summary>
        /// Static, so the cap of 20 counts calls to Make across every vehicle, not per vehicle.
        /// </summary>
        private static int _mixerTries;

        private readonly VehicleSpec _spec;
        private readonly GameObject _go;
        private AudioSource _engine;
        private AudioSource _roll;
        private AudioSource _skid;
        private float _rev;
        private int _gear;

        internal VehicleSound(Transform root, VehicleSpec spec)
        {
            _spec = spec;
            _go = new GameObject("Sounds");
            _go.transform.SetParent(root, false);
            _go.transform.localPosition = new Vector3(0f, 0.4f, 0f); // down by the wheels, close to the rider
            // If a clip fails partway, the sources already made stay, and Tick skips any that are
            // still null.
            try
            {
                // Only an engined spec gets the engine source; the rest still roll, skid and thud.
                if (spec.Engine) _engine = Make("Engine", EngineClip());
                _roll = Make("Roll", RollClip());
                _skid = Make("Skid", SkidClip());
            }
            catch (System.Exception e)
            {
                // Silence beats a thrown exception every frame
                Debug.LogWarning("[" + spec.Id + "] no sound: " + e.Message);
            }
        }

        private AudioSource Make(string name, AudioClip clip)
        {
            var source = _go.AddComponent<AudioSource>();
            source.clip = clip;
            source.loop = true;
            source.playOnAwake = false;
            // Starts silent; Run only plays a source once Tick has faded it above the threshold.
            source.volume = 0f;
            source.spatialBlend = 1f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 4f;
            source.maxDistance = 45f;
            source.dopplerLevel = 0.3f;
            // The world SFX mixer - found once off anything that already sits on it.
            // The search is capped so a vehicle without a match cannot loop the Resources scan per source
            if (_mixer == null && _mixerTries++ < 20)
                foreach (var existing in Resources.FindObjectsOfTypeAll<AudioSource>())
                    if (existing != null && existing.outputAudioMixerGroup != null)
                    {
                        _mixer = existing.outputAudioMixerGroup;
                        break;
                    }
            // With no mixer found, the source keeps Unity's default output.
            if (_mixer != null) source.outputAudioMixerGroup = _mixer;
            return source;
        }

        // ---- Feed - called once a frame ----

        internal void Tick(bool ridden, float speedFraction, bool grounded, float slip = 0f)
        {
            float dt = Time.deltaTime;
            if (_engine != null)
            {
                // Four gears over the speed range, each a revving band that climbs toward the next change-up,
                // which drops the pitch back - a stepped ramp. Riderless idles low and still.
                float stage = speedFraction * 4.2f;
                // Example: speedFraction 0.5 gives stage 2.1, gear 2, into 0.1 and a target rev of
                // 0.28. Gear tops out at 3 from speedFraction 0.714, and into reaches 1 at 0.952,
                // so the last band holds flat above that.
                int gear = Mathf.Min(3, (int)stage);
                float into = Mathf.Clamp01(stage - gear);
                // Only up-changes drop the revs, by 0.3 with a floor of 0.1; slowing through a
                // gear leaves them alone.
                if (ridden && gear > _gear) _rev = Mathf.Max(0.1f, _rev - 0.3f); // changing up drops the revs
                // Riderless resets the gear to 0, so remounting at speed counts as a change-up and
                // dips the revs once.
                _gear = ridden ? gear : 0;
                float target = ridden ? 0.2f + 0.8f * into : 0f;
                // Revs climb at 2.4 a second and fall at 1.2, so idle to full takes about 0.42 s
                // and the fall back about 0.83 s.
                _rev = Mathf.MoveTowards(_rev, target, dt * (target > _rev ? 2.4f : 1.2f)); // easy on the throttle
                // Ridden volume runs from 0.14 at idle to 0.54 at full revs, scaled by the spec's
                // EngineVolume when it has one.
                float vol = ridden ? (0.14f + 0.4f * _rev) *
                    (_spec.EngineVolume != null ? _spec.EngineVolume() : 1f) : 0f;
                // Volume moves at most 0.8 a second, so dismounting fades the engine out within
                // about two thirds of a second.
                _engine.volume = Mathf.MoveTowards(_engine.volume, vol, dt * 0.8f);
                // A faint wobble on the held note stops it being a pure single-pitch loop
                _engine.pitch = 0.7f + 1.6f * _rev + Mathf.Sin(Time.time * 6.1f) * 0.015f;
                Run(_engine);
            }
            if (_roll != null)
            {
                // The roll reaches its full 0.3 at speedFraction 0.625 and is silent off the
                // ground.
                float r = grounded ? Mathf.Clamp01(speedFraction * 1.6f) * 0.3f : 0f;
                _roll.volume = Mathf.MoveTowards(_roll.volume, r, dt * 1.2f);
                // Pitch runs from 0.75 standing to 1.45 at full speed.
                _roll.pitch = 0.75f + 0.7f * speedFraction;
                Run(_roll);
            }
            if (_skid != null)
            {
                // The squeal rides the ground's slip reading
                float s = grounded ? slip * 0.35f : 0f;
                // Volume moves 3 a second, so the squeal cuts in and out faster than the other
                // loops.
                _skid.volume = Mathf.MoveTowards(_skid.volume, s, dt * 3f);
                _skid.pitch = 0.9f + 0.3f * speedFraction;
                Run(_skid);
            }
        }

        /// <summary>A knock on landing, as loud as the given strength.</summary>
        internal void Thud(float strength)
        {
            // The thud plays through the roll source, so a vehicle whose sources failed to build
            // gets none; errors here are swallowed.
            if (_roll == null) return;
            try { _roll.PlayOneShot(ThudClip(), Mathf.Clamp01(strength)); } catch (System.Exception) { }
        }

        private static void Run(AudioSource s)
        {
            // Below 0.001 a loop counts as silent and is stopped; a restarted loop begins again
            // from the clip's start.
            if (s.volume > 0.001f && !s.isPlaying) s.Play();
            else if (s.volume <= 0.001f && s.isPlaying) s.Stop();
        }

        public void Dispose()
        {
            // Destroying the child takes its AudioSources with it; the static clips are shared and
            // stay.
            if (_go != null) Object.Destroy(_go);
        }

        // ---- Synthesis - one shared buffer per clip ----

        private static AudioClip EngineClip()
        {
            if (_engineClip != null) return _engineClip;
            const int rate = 44100;
            const int n = 44096;        // a whole multiple of the firing period below, so it tiles
            const float firingHz = 26f;
            var data = new float[n];
            // Fixed seed, so the clip comes out the same on every build.
            var jitter = new System.Random(11);
            // period is (int)(44100 / 26) = 1696 samples, and 26 × 1696 = 44096 = n, so the firing
            // loop fills the buffer exactly and its last write lands on index n - 1. Changing rate
            // or firingHz needs n recomputed, or the last firing writes past the end.
            int period = (int)(rate / firingHz);
            // One combustion per firing: an exhaust note with two harmonic peaks and a noisy 14ms decay
            for (int f = 0; f * period < n; f++)
            {
                // Each combustion varies: amplitude 0.8 to 1.0, base note 88 to 102 Hz.
                float amp = 0.8f + 0.2f * (float)jitter.NextDouble();
                float bottom = 88f + 14f * (float)jitter.NextDouble();
                for (int i = 0; i < period; i++)
                {
                    float t = (float)i / rate;
                    // A 14 ms time constant; by the end of a 1696-sample period (about 38 ms) the
                    // envelope is down to about 0.06.
                    float env = Mathf.Exp(-t / 0.014f);
                    float raw = (float)jitter.NextDouble() * 2f - 1f; // the rasp of the exhaust
                    data[f * period + i] = amp * env *
                        (0.8f * Mathf.Sin(2f * Mathf.PI * bottom * t) +
                         0.3f * Mathf.Sin(2f * Mathf.PI * bottom * 2f * t) + 0.3f * raw);
                }
            }
            // Two low passes leave the low rumble
            float lpA = 0f, lpB = 0f, peak = 0.001f;
            for (int i = 0; i < n; i++)
            {
                data[i] += 0.12f * Mathf.Sin(2f * Mathf.PI * firingHz * i / rate); // the tickover thudding through
                // Two one-pole low passes in series, coefficients 0.25 then 0.3.
                lpA += (data[i] - lpA) * 0.25f;
                lpB += (lpA - lpB) * 0.3f;
                data[i] = lpB;
                peak = Mathf.Max(peak, Mathf.Abs(lpB));
            }
            // peak starts at 0.001 so a silent buffer cannot divide by zero; after this pass the
            // loudest sample sits at 0.8.
            for (int i = 0; i < n; i++) data[i] *= 0.8f / peak;
            _engineClip = AudioClip.Create("dh_vehicle_engine", n, 1, rate, false);
            SetData.Invoke(_engineClip, new object[] { data, 0 });
            return _engineClip;
        }

        private static AudioClip SkidClip()
        {
            if (_skidClip != null) return _skidClip;
            const int n = 44100;
            var data = new float[n];
            var rng = new System.Random(9); // the rubber drag: white noise bandpassed low and growling
            float lpA = 0f, lpB = 0f, peak = 0.001f;
            for (int i = 0; i < n; i++)
            {
                float x = (float)rng.NextDouble() * 2f - 1f;
                lpA += (x - lpA) * 0.5f;  // low pass - knocks off the scrape
                lpB += (x - lpB) * 0.08f; // a slower one - out of it: the bandpass
                // A slow wobble in the amplitude is the gravel crunching under it rather than one flat drone
                data[i] = (lpA - lpB) * (0.75f + 0.25f * Mathf.Sin(i * 0.0031f));
                peak = Mathf.Max(peak, Mathf.Abs(data[i]));
            }
            // Crossfade the seam into itself so the loop does not click
            for (int i = 0; i < 2000; i++)
            {
                float mix = i / 2000f;
                data[i] = data[i] * mix + data[n - 2000 + i] * (1f - mix);
            }
            // The clip keeps samples 0 to n - 2001: 42100 samples, about 1.91 s at 22050 Hz. Its
            // crossfaded start follows on from the last sample kept.
            var tiled = new float[n - 2000];
            System.Array.Copy(data, 0, tiled, 0, tiled.Length);
            for (int i = 0; i < tiled.Length; i++) tiled[i] *= 0.8f / peak;
            _skidClip = AudioClip.Create("dh_vehicle_skid", tiled.Length, 1, 22050, false);
            SetData.Invoke(_skidClip, new object[] { tiled, 0 });
            return _skidClip;
        }

        private static AudioClip ThudClip()
        {
            if (_thudClip != null) return _thudClip;
            const int rate = 22050;
            // 7350 samples; by the end the envelope is exp(-0.333 / 0.07), about 0.009, so the cut
            // is inaudible.
            const int n = rate / 3; // about a third of a second - the tail decays out of it anyway
            var data = new float[n];
            var rng = new System.Random(3);
            float phase = 0f, lowpass = 0f;
            for (int i = 0; i < n; i++)
            {
                float t = (float)i / rate;
                float env = Mathf.Exp(-t / 0.07f); // a short thud - fuller noise would read as an explosion
                // The pitch falls through the first stretch of the knock
                float f = Mathf.Lerp(90f, 40f, Mathf.Clamp01(t / 0.2f));
                // Phase is accumulated per sample rather than taken as sin(2πft), so the falling
                // frequency sweeps without jumps in the waveform.
                phase += 2f * Mathf.PI * f / rate;
                // The body and the scrape along the ground
                lowpass += ((float)rng.NextDouble() * 2f - 1f - lowpass) * 0.25f;
                data[i] = env * (0.9f * Mathf.Sin(phase) + 0.5f * lowpass);
            }
            // Not normalised; Thud's strength is the only scaling applied.
            _thudClip = AudioClip.Create("dh_vehicle_thud", n, 1, rate, false);
            SetData.Invoke(_thudClip, new object[] { data, 0 });
            return _thudClip;
        }

        private static AudioClip RollClip()
        {
            if (_rollClip != null) return _rollClip;
            const int n = 44100; const int tile = 42100; // long enough to loop the crunch without a repeat
            var data = new float[n];
            var rng = new System.Random(5);
            float lpA = 0f, lpB = 0f;
            for (int i = 0; i < n; i++) // lowpassed rumble of the tyres on stone
            {
                lpA += ((float)rng.NextDouble() * 2f - 1f - lpA) * 0.18f;
                lpB += (lpA - lpB) * 0.4f;
                data[i] = lpB;
            }
            for (int i = 0; i < 2000; i++) { float mix = i / 2000f; data[i] = data[i] * mix + data[tile + i] * (1f - mix); }
            float peak = 0.001f;
            for (int i = 0; i < n; i++) peak = Mathf.Max(peak, Mathf.Abs(data[i]));
            for (int i = 0; i < n; i++) data[i] *= 0.8f / peak;
            // 42100 samples at 22050 Hz, about 1.91 s.
            _rollClip = AudioClip.Create("dh_vehicle_roll", tile, 1, 22050, false);
            var tiled = new float[tile];
            // Copies data[0] through data[42099], exactly tile samples; the crossfaded start follows
            // on from data[42099].
            System.Array.Copy(data, 0, tiled, 0, tile);
            SetData.Invoke(_rollClip, new object[] { tiled, 0 });
            return _rollClip;
        }
    }

    /// <summary>Ground-borne particles for the vehicles - they roll on wheels and blow no bubbles.</summary>
    internal sealed class VehicleDust : System.IDisposable
    {
        /// <summary>
        /// One particle system per wheel, or none when the material is missing.
        /// </summary>
        private readonly ParticleSystem[] _puffs;
        private readonly GameObject _root;
        private Color _colour = new Color(0.55f, 0.47f, 0.34f, 0.7f);
        private float _biomeAt;
        private readonly float _size;

        internal VehicleDust(Transform vehicle, int wheels, float size)
        {
            _size = size;
            // The material is borrowed from the game's water-hit effect. With no scene, prefab,
            // renderer or material, the array stays empty and Tick and Burst do nothing.
            var water = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab("fx_float_hitwater") : null;
            var mark = water != null ? water.GetComponent<ParticleSystemRenderer>()?.sharedMaterial : null;
            _root = new GameObject("Dust");
            _root.transform.SetParent(vehicle, false);
            _puffs = new ParticleSystem[mark != null ? wheels : 0];
            for (int i = 0; i < _puffs.Length; i++)
            {
                var go = new GameObject("dust" + i);
                go.transform.SetParent(_root.transform, false);
                go.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f); // spray straight down off the rim
                var ps = go.AddComponent<ParticleSystem>();
                // Stopped at once so nothing emits before Tick sets a rate.
                ps.Stop();
                var main = ps.main;
                main.loop = true; main.playOnAwake = false;
                // World space, so the puffs stay where they were thrown while the vehicle drives
                // on.
                main.simulationSpace = ParticleSystemSimulationSpace.World;
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.7f, 1.4f);
                main.startSpeed = new ParticleSystem.MinMaxCurve(0.4f, 1.6f);
                // At size 1, puffs start 0.22 to 0.5 across.
                main.startSize = new ParticleSystem.MinMaxCurve(0.22f * size, 0.5f * size);
                main.startRotation = new ParticleSystem.MinMaxCurve(0f, 6.28f);
                main.gravityModifier = new ParticleSystem.MinMaxCurve(-0.04f); // lifting, not sinking
                main.maxParticles = 70;
                var emission = ps.emission;
                emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
                var shape = ps.shape;
                shape.shapeType = ParticleSystemShapeType.Cone;
                shape.angle = 28f; shape.radius = 0.1f * size;
                var col = ps.colorOverLifetime;
                col.enabled = true;
                var grad = new Gradient();
                // White keys leave the tint to startColor; alpha fades in to 0.6 by 15% of the
                // lifetime and back out to 0.
                grad.SetKeys(
                    new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                    new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.6f, 0.15f), new GradientAlphaKey(0f, 1f) });
                col.color = new ParticleSystem.MinMaxGradient(grad);
                var szl = ps.sizeOverLifetime;
                szl.enabled = true;
                // Each puff grows from 0.7 to 2.3 times its start size as it ages.
                szl.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(new Keyframe(0f, 0.7f), new Keyframe(1f, 2.3f)));
                var pr = go.GetComponent<ParticleSystemRenderer>();
                pr.sharedMaterial = mark;
                pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                pr.receiveShadows = false;
                _puffs[i] = ps;
            }
        }

        private static Color Ground(Vector3 at)
        {
            // Any biome not listed gets the grey default.
            switch (Heightmap.FindBiome(at))
            {
                case Heightmap.Biome.Meadows: return new Color(0.58f, 0.5f, 0.36f, 0.7f);
                case Heightmap.Biome.BlackForest: return new Color(0.42f, 0.36f, 0.28f, 0.7f);
                case Heightmap.Biome.Swamp: return new Color(0.34f, 0.32f, 0.25f, 0.7f);
                case Heightmap.Biome.Mountain:
                case Heightmap.Biome.DeepNorth: return new Color(0.94f, 0.96f, 1f, 0.8f); // a snowy plume
                case Heightmap.Biome.Plains: return new Color(0.76f, 0.63f, 0.4f, 0.7f);
                case Heightmap.Biome.AshLands: return new Color(0.3f, 0.28f, 0.28f, 0.75f);
                default: return new Color(0.55f, 0.55f, 0.58f, 0.6f);
            }
        }

        /// <summary>foot[i] is the contact point of wheel i (its centre dropped to the ground); onGround says
        /// which wheels are actually down.</summary>
        internal void Tick(Vector3[] foot, bool[] onGround, float speedFraction, float turning, bool spinning)
        {
            if (_puffs.Length == 0) return;
            // The biome is sampled at wheel 0's contact point at most every 0.6 s, so foot needs
            // at least one entry whenever there are puffs.
            if (Time.time > _biomeAt) { _biomeAt = Time.time + 0.6f; _colour = Ground(foot[0]); }
            // More speed, harder turning, more dust - and a spinout throws a full wall of it up
            float rate = speedFraction > 0.08f ? (4f + 22f * speedFraction + 28f * turning * speedFraction) * _size : 0f;
            // A spin raises the rate to at least 20 a second at size 1, even standing still.
            if (spinning) rate = Mathf.Max(rate, 20f * _size);
            // onGround is indexed alongside foot, so it must be at least as long as the shorter of
            // foot and the puffs.
            for (int i = 0; i < _puffs.Length && i < foot.Length; i++)
            {
                var ps = _puffs[i];
                ps.transform.position = foot[i];
                var main = ps.main;
                // startColor reaches only new particles; those already in the air keep their old
                // tint.
                main.startColor = new ParticleSystem.MinMaxGradient(_colour);
                var em = ps.emission;
                em.rateOverTime = new ParticleSystem.MinMaxCurve(onGround[i] ? rate : 0f);
                // Never stopped here: a zero rate leaves it playing with nothing emitted.
                if (em.rateOverTime.constant > 0f && !ps.isPlaying) ps.Play();
            }
        }

        /// <summary>
        /// Emits count particles at once from every wheel, whatever onGround says; Emit works
        /// without the system playing.
        /// </summary>
        internal void Burst(Vector3[] foot, int count)
        {
            for (int i = 0; i < _puffs.Length && i < foot.Length; i++)
            {
                var ps = _puffs[i];
                ps.transform.position = foot[i];
                var main = ps.main;
                main.startColor = new ParticleSystem.MinMaxGradient(_colour);
                ps.Emit(count);
            }
        }

        public void Dispose()
        {
            if (_root != null) Object.Destroy(_root);
        }
    }

    /// <summary>A clickable spot - a Hoverable and an Interactable. Paints the machine it stands on.</summary>
    internal class VehiclePaintSpot : MonoBehaviour, Interactable, Hoverable
    {
        public float GetHoverOffset() { return 0f; }

        public string GetHoverName()
        {
            // Spec is read statically off GroundVehicle, not off the vehicle this spot sits on.
            return Localization.instance.Localize(GroundVehicle.Spec != null ? GroundVehicle.Spec.PaintKey : "");
        }

        public string GetHoverText()
        {
            return Localization.instance.Localize("[<color=yellow><b>$KEY_Use</b></color>] " + GetHoverName());
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item) { return false; }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Only a press counts, so holding the key does not cycle colours every frame.
            if (hold) return false;
            var vehicle = GetComponentInParent<GroundVehicle>();
            // A Humanoid that is not a Player reaches NextPaint as null. The use counts as handled
            // even with no vehicle above the spot.
            if (vehicle != null) vehicle.NextPaint(user as Player);
            return true;
        }
    }

    internal static class VehicleKit
    {
        /// <summary>Returns the raft clone with every child and gameplay component removed but the root - the
        /// caller builds its own mesh and collider layout onto it.</summary>
        internal static GameObject CloneBase(ZNetScene scene, Transform holder, string name, out int layer)
        {
            // The out parameter is set before the early return, so a missing raft yields layer 0
            // and null.
            layer = 0;
            var raft = scene.GetPrefab("Raft");
            if (raft == null) return null;
            var sample = raft.transform.Find("ship/colliders/Cube");
            // Boxes take this layer so they collide like the raft's own hull; the root layer
            // serves when that child is absent.
            layer = sample != null ? sample.gameObject.layer : raft.layer;
            var go = Object.Instantiate(raft, holder);
            go.name = name;
            // ToList snapshots the children so destroying them does not disturb the enumeration;
            // DestroyImmediate has them gone before the caller adds its own.
            foreach (Transform child in go.transform.Cast<Transform>().ToList())
                Object.DestroyImmediate(child.gameObject);
            // Everything but the network view, the sync, the rigidbody, the piece and its wear
            foreach (var comp in go.GetComponents<Component>().ToList())
            {
                // Every other component on the raft root is removed.
                if (comp is Transform || comp is ZNetView || comp is ZSyncTransform
                    || comp is Rigidbody || comp is Piece || comp is WearNTear) continue;
                Object.DestroyImmediate(comp);
            }
            var wear = go.GetComponent<WearNTear>();
            if (wear != null)
            {
                // The wear-state objects are cleared, as the children they could point to were
                // destroyed above.
                wear.m_new = wear.m_worn = wear.m_broken = null;
                wear.m_supports = false; wear.m_noRoofWear = false; wear.m_noSupportWear = false;
            }
            var sync = go.GetComponent<ZSyncTransform>();
            if (sync != null) { sync.m_syncPosition = sync.m_syncRotation = sync.m_syncBodyVelocity = true; }
            var rb = go.GetComponent<Rigidbody>();
            // Rigidbody and Piece are dereferenced without a check, so the raft prefab must carry
            // both.
            rb.isKinematic = false; rb.useGravity = true;
            var piece = go.GetComponent<Piece>();
            piece.m_waterPiece = false;        // placed on land,
            piece.m_groundOnly = false;
            piece.m_noInWater = true;          // never in water
            // Removal is allowed here; the Piece patch below still refuses it while the vehicle is
            // occupied.
            piece.m_canBeRemoved = true;
            return go;
        }

        /// <summary>A mesh-less primitive of the raft's layer - the collision the hull is driven by.</summary>
        internal static BoxCollider Box(Transform parent, string name, Vector3 centre, Vector3 size, int layer)
        {
            // The layer is set before parenting; the child has no renderer.
            var child = new GameObject(name) { layer = layer };
            child.transform.SetParent(parent, false);
            var box = child.AddComponent<BoxCollider>();
            box.center = centre;
            box.size = size;
            return box;
        }

        /// <summary>A collider-less primitive - dressing that nothing of the physics collides with.</summary>
        internal static Transform Shape(Transform parent, PrimitiveType type, string name, Vector3 at, Vector3 size,
            Material material, Vector3 euler = default(Vector3))
        {
            var go = GameObject.CreatePrimitive(type);
            go.name = name;
            // DestroyImmediate removes the collider at once rather than at frame end, so it never
            // takes part in a physics step.
            Object.DestroyImmediate(go.GetComponent<Collider>());
            go.transform.SetParent(parent, false);
            go.transform.localPosition = at;
            go.transform.localEulerAngles = euler;
            go.transform.localScale = size;
            if (material != null) go.GetComponent<Renderer>().sharedMaterial = material;
            return go.transform;
        }

        /// <summary>A straight round bar between two points - the handlebars and forks of the bikes, where a
        /// cube would look like a scaffold pole. They are dressing; nothing of the physics collides with them.</summary>
        internal static Transform Bar(Transform parent, string name, Vector3 a, Vector3 b, float thickness, Material material)
        {
            var dif = b - a;
            var bar = Shape(parent, PrimitiveType.Cylinder, name, (a + b) * 0.5f,
                new Vector3(thickness, dif.magnitude * 0.5f, thickness), material);
            // LookRotation aims Z along the bar and the 90° X turn lays the cylinder's Y onto it;
            // a zero-length bar keeps its unrotated pose.
            if (dif.sqrMagnitude > 1e-8f) // a cylinder runs along its local Y
                bar.localRotation = Quaternion.LookRotation(dif.normalized, Vector3.up) * Quaternion.Euler(90f, 0f, 0f);
            return bar;
        }

        /// <summary>A generated tube joining two points with two different thicknesses, pivoted at the first.
        /// The joint spheres match the mesh ends so the seams between separate pieces stay hidden.</summary>
        internal static Transform Tube(Transform parent, string name, Vector3 a, Vector3 b, float r0, float r1, Material material, bool joints = true)
        {
            var dif = b - a;
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = a;
            // Near-vertical tubes switch the up hint to forward, since a look direction parallel
            // to up leaves LookRotation's roll undefined.
            if (dif.sqrMagnitude > 1e-8f)
                go.transform.localRotation = Quaternion.LookRotation(dif.normalized,
                    Mathf.Abs(dif.normalized.y) > 0.95f ? Vector3.forward : Vector3.up);
            go.AddComponent<MeshFilter>().sharedMesh = VehicleMesh.Tube(dif.magnitude, r0, r1, 10);
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            if (joints)
            {
                // The sphere primitive has a diameter of 1, so a scale of 2r gives radius r to
                // match each end. The spheres sit under parent, not under the tube.
                Shape(parent, PrimitiveType.Sphere, name + "_ja", a, Vector3.one * r0 * 2f, material);
                Shape(parent, PrimitiveType.Sphere, name + "_jb", b, Vector3.one * r1 * 2f, material);
            }
            return go.transform;
        }

        /// <summary>One wheel on its hub: a tyre, a rim and a spoke plate across it, all under a "spin" child
        /// that rotates with the tyre. rimFraction sizes the rim and spoke against the tyre so a vehicle that
        /// thins its wheels thins the spoke to match instead of leaving it poking past the hub.</summary>
        internal static Transform Wheel(Transform parent, int index, Vector3 hub, float radius, float width,
            Material tyre, Material rim, float rimFraction = 0.575f)
        {
            var go = new GameObject("wheel" + index);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = hub;
            // Callers rotate spin; the wheel object itself stays at the hub.
            var spin = new GameObject("spin").transform;
            spin.SetParent(go.transform, false);
            // The 90° Z turn lays the cylinder's axis along local X, the axle; with a 2-unit
            // cylinder, a Y scale of width × 0.5 gives the full width.
            Shape(spin, PrimitiveType.Cylinder, "tyre", Vector3.zero,
                new Vector3(radius * 2f, width * 0.5f, radius * 2f), tyre, new Vector3(0f, 0f, 90f));
            // The rim is 1.12 times the tyre width so it shows through both faces; at the default
            // rimFraction its diameter is 1.15 × radius.
            Shape(spin, PrimitiveType.Cylinder, "rim", Vector3.zero,
                new Vector3(radius * 2f * rimFraction, width * 0.56f, radius * 2f * rimFraction), rim, new Vector3(0f, 0f, 90f));
            // A flat plate across the rim shows the wheel turning
            Shape(spin, PrimitiveType.Cube, "spoke", Vector3.zero,
                new Vector3(width * 0.62f, radius * 2f * rimFraction * 0.9f, radius * 0.1f), rim);
            return go.transform;
        }
    }

    // ---- Paint - the materials are shared by every vehicle

    internal static class VehicleLook
    {
        /// <summary>
        /// Keyed by swatch name and rebuilt on each Harvest.
        /// </summary>
        private static readonly Dictionary<string, Material> Made = new Dictionary<string, Material>();
        private static readonly Dictionary<string, Color> Colours = new Dictionary<string, Color>
        {
            { "Tyre", new Color(0.06f, 0.06f, 0.07f) }, { "Chrome", new Color(0.78f, 0.80f, 0.84f) },
            { "Frame", new Color(0.14f, 0.14f, 0.16f) }, { "Seat", new Color(0.12f, 0.08f, 0.05f) },
            { "Red", new Color(0.66f, 0.10f, 0.08f) }, { "Green", new Color(0.18f, 0.50f, 0.25f) },
            { "Blue", new Color(0.20f, 0.35f, 0.70f) }, { "Cream", new Color(0.95f, 0.92f, 0.84f) },
            { "Bronze", new Color(0.66f, 0.43f, 0.20f) }, { "Grey", new Color(0.40f, 0.40f, 0.43f) },
            { "Silver", new Color(0.62f, 0.64f, 0.68f) }, { "LensHead", new Color(0.95f, 0.92f, 0.80f) },
            { "LensTail", new Color(0.60f, 0.05f, 0.04f) }
        };

        /// <summary>
        /// Metals get metallic 0.8 and gloss 0.55; everything else gets 0 and 0.2.
        /// </summary>
        private static readonly HashSet<string> Metals = new HashSet<string> { "Chrome", "Bronze", "Silver" };

        /// <summary>Every swatch is a copy of the cauldron's chain material (or the fallback when it is missing)
        /// recoloured per swatch.</summary>
        internal static void Harvest(ZNetScene scene, Material fallbackBase)
        {
            // Cleared first, so a second Harvest replaces every swatch instead of adding to them.
            Made.Clear();
            Material cauldron = null;
            var piece = scene.GetPrefab("piece_cauldron");
            // Inactive children are searched too; the first material named cauldron_chain wins.
            if (piece != null)
                foreach (var r in piece.GetComponentsInChildren<Renderer>(true))
                    foreach (var m in r.sharedMaterials)
                        if (cauldron == null && m != null && m.name == "cauldron_chain") cauldron = m;
            var basis = cauldron != null ? cauldron : fallbackBase;
            foreach (var kv in Colours)
            {
                var m = new Material(basis) { color = kv.Value };
                // Drops the base texture so the flat swatch colour shows.
                if (m.HasProperty("_MainTex")) m.mainTexture = null;
                var metal = Metals.Contains(kv.Key);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal ? 0.8f : 0f);
                if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", metal ? 0.55f : 0.2f);
                if (m.HasProperty("_MetallicAlphaGloss")) m.SetFloat("_MetallicAlphaGloss", metal ? 0.55f : 0.2f);
                if (m.HasProperty("_ValueNoise")) m.SetFloat("_ValueNoise", 0f);
                // Clear the maps so the copies carry none of the source texture detail
                foreach (var map in new[] { "_BumpMap", "_MetallicGlossMap", "_EmissionMap", "_DetailAlbedoMap",
                    "_DetailNormalMap", "_OcclusionMap" })
                    if (m.HasProperty(map)) m.SetTexture(map, null);
                // Only LensHead and LensTail get the emission keyword.
                if (kv.Key.StartsWith("Lens")) m.EnableKeyword("_EMISSION");
                Made[kv.Key] = m;
            }
        }

        internal static Material Of(string name)
        {
            // An unknown name falls back to the first swatch; before Harvest or after Clear the
            // map is empty and this returns null.
            return Made.TryGetValue(name, out var material) ? material : Made.Values.FirstOrDefault();
        }

        internal static void Clear() { Made.Clear(); }
    }

    /// <summary>A vehicle with its rider standing cannot be dismantled - the hull would come off under them.</summary>
    [HarmonyPatch(typeof(Piece), "CanBeRemoved")]
    internal static class Piece_CanBeRemoved_Vehicle
    {
        private static void Postfix(Piece __instance, ref bool __result)
        {
            // Only ever turns a yes into a no; a removal the game already refused stays refused.
            if (!__result) return;
            var veh = __instance.GetComponent<GroundVehicle>();
            if (veh != null && veh.Occupied()) __result = false;
        }
    }
}
