// Stand-in for the Unity engine: Animator, Animation and their clips and states (inert), AnimationCurve and Gradient (keyed evaluation).
using System;

namespace UnityEngine
{
    // No controller runs here: every state query answers "no state", so the game takes its own fallbacks.
    public class Animator : Behaviour
    {
        /// <summary>
        /// Unity would start or cross-fade into the named state, or set the trigger; here these
        /// three calls are ignored, whatever name is given.
        /// </summary>
        public void Play(string stateName) { }
        public void CrossFade(string stateName, float normalizedTransitionDuration) { }
        public void SetTrigger(string name) { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
    }

    public struct AnimatorStateInfo
    {
        /// <summary>
        /// Unity answers from the state the controller is in; here IsName is false for every name,
        /// and length, normalizedTime and fullPathHash are always zero.
        /// </summary>
        public bool IsName(string name) { return false; }
        public float length { get { return 0f; } }
        public float normalizedTime { get { return 0f; } }
        public int fullPathHash { get { return 0; } }
    }

    public class Animation : Behaviour
    {
        // Replaced, never edited in place, so a copied component never shares changes.
        private AnimationState[] states = new AnimationState[0];

        /// <summary>
        /// Play() below only checks this for null and nothing is animated, unlike Unity, where Play
        /// starts the default clip.
        /// </summary>
        public AnimationClip clip { get; set; }

        public AnimationState this[string name]
        {
            get
            {
                foreach (var s in states)
                    if (s.name == name)
                        return s;
                return null;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            var a = new AnimationState[states.Length + 1];
            Array.Copy(states, a, states.Length);
            a[states.Length] = new AnimationState(newName, clip);
            states = a;
        }

        public AnimationClip GetClip(string name)
        {
            var s = this[name];
            return s != null ? s.clip : null;
        }

        // Starts the default clip; false when there is none.
        public bool Play() { return (object)clip != null; }
    }

    public class AnimationState
    {
        internal AnimationState(string name, AnimationClip clip)
        {
            this.name = name;
            this.clip = clip;
        }

        public string name { get; }
        public AnimationClip clip { get; }
    }

    public class AnimationClip : Object
    {
        public AnimationClip() { }
    }

    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InTangent;
        [SerializeField] private float m_OutTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time { get { return m_Time; } }
        public float value { get { return m_Value; } }
        public float inTangent { get { return m_InTangent; } }
        public float outTangent { get { return m_OutTangent; } }
    }

    // Serializable with its keys, so Instantiate copies it like Unity does.
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] keys = new Keyframe[0];

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
            Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
        }

        // Cubic Hermite between the keys around time, using their tangents; clamped outside the keys.
        public float Evaluate(float time)
        {
            if (keys.Length == 0)
                return 0f;
            if (time <= keys[0].time)
                return keys[0].value;
            var last = keys[keys.Length - 1];
            if (time >= last.time)
                return last.value;
            int i = 1;
            while (keys[i].time < time)
                i++;
            Keyframe k0 = keys[i - 1], k1 = keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f)
                return k1.value;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
                 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }

        public Color color;
        public float time;
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }

        public float alpha;
        public float time;
    }

    [Serializable]
    public class Gradient
    {
        // Unity's new gradient: opaque white throughout.
        [SerializeField] private GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] private GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        // Linear blend between the keys around time, colour and alpha keyed separately.
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (colorKeys.Length > 0)
            {
                int i = Next(colorKeys.Length, k => colorKeys[k].time, time);
                var a = colorKeys[Math.Max(0, i - 1)];
                var b = colorKeys[Math.Min(colorKeys.Length - 1, i)];
                c = Color.Lerp(a.color, b.color, Fraction(a.time, b.time, time));
            }
            float alpha = 1f;
            if (alphaKeys.Length > 0)
            {
                int i = Next(alphaKeys.Length, k => alphaKeys[k].time, time);
                var a = alphaKeys[Math.Max(0, i - 1)];
                var b = alphaKeys[Math.Min(alphaKeys.Length - 1, i)];
                alpha = Mathf.Lerp(a.alpha, b.alpha, Fraction(a.time, b.time, time));
            }
            c.a = alpha;
            return c;
        }

        // Index of the first key at or after time (Length when there is none).
        private static int Next(int count, Func<int, float> timeOf, float time)
        {
            int i = 0;
            while (i < count && timeOf(i) < time)
                i++;
            return i;
        }

        private static float Fraction(float t0, float t1, float t)
        {
            return t1 > t0 ? Mathf.Clamp01((t - t0) / (t1 - t0)) : 0f;
        }
    }
}
