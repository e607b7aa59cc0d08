// Stand-in for the Unity engine's Animator and curves: parameters and their values, the update mode, keyframed
// curves and gradients kept as given. No animation plays.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, Fixed = 1, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    public class Animator : Behaviour
    {
        private List<AnimatorControllerParameter> _parameters = new List<AnimatorControllerParameter>();
        private Dictionary<string, object> _values = new Dictionary<string, object>();
        public AnimatorUpdateMode updateMode;
        public float speed = 1f;
        public AnimatorControllerParameter[] parameters => _parameters.ToArray();
        /// <summary>Not Unity's API: the controller's parameters come from an asset there; a host adds them here.</summary>
        public void AddParameter(string name, AnimatorControllerParameterType type) =>
            _parameters.Add(new AnimatorControllerParameter { name = name, type = type });
        public void SetBool(string name, bool value) => _values[name] = value;
        /// <summary>
        /// Unity logs a warning when a parameter does not exist. Here an unknown name silently
        /// gives false, as GetFloat silently gives 0.
        /// </summary>
        public bool GetBool(string name) => _values.TryGetValue(name, out var v) && (bool)v;
        public void SetFloat(string name, float value) => _values[name] = value;
        public float GetFloat(string name) => _values.TryGetValue(name, out var v) ? (float)v : 0f;
        internal override void CopyFrom(Component src, Dictionary<Object, Object> map)
        {
            base.CopyFrom(src, map);
            _parameters = _parameters.Select(p => new AnimatorControllerParameter { name = p.name, type = p.type }).ToList();
            _values = new Dictionary<string, object>(_values);
        }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        /// <summary>
        /// Interpolates linearly between neighbouring keys and holds the end values outside them.
        /// Unity's curves follow each key's tangents, so values between keys differ from Unity's.
        /// </summary>
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0f;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, t));
            return keys[keys.Length - 1].value;
        }
    }

    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] colors, GradientAlphaKey[] alphas) { colorKeys = colors; alphaKeys = alphas; }
    }
}
