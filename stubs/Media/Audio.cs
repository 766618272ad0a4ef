// Stand-in for the Unity engine: audio sources, the listener and UnityEngine.Audio mixers (inert, storing what is set).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;

        public void Play() { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, AudioMixerSnapshot> snapshots = new Dictionary<string, AudioMixerSnapshot>();
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        internal AudioMixer() { }

        // Every name finds a snapshot here (the mixer's assets are not authored).
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            AudioMixerSnapshot s;
            if (!snapshots.TryGetValue(name, out s))
                snapshots[name] = s = new AudioMixerSnapshot { name = name };
            return s;
        }

        // Exposed parameters: every name is taken and kept.
        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }

    public class AudioMixerSnapshot : Object
    {
        internal AudioMixerSnapshot() { }

        public void TransitionTo(float timeToReach) { }
    }
}
