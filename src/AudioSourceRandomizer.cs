using UnityEngine;
using System.Collections;

/// <summary>
/// Audio source randomizer that allows playback of a set of clips
/// in their own audio sources.
/// </summary>
public class AudioSourceRandomizer : MonoBehaviour {
	/// <summary>
	/// Hidden because Awake overwrites it with the sources found in children.
	/// </summary>
	[HideInInspector]
	/// <summary>
	/// The audio sources.
	/// </summary>
	public AudioSource[] Sources;

	/// <summary>
	/// The pitch from which to randomise the pitch.
	/// </summary>
	public float PitchFrom = 1;

	/// <summary>
	/// The pitch up to which to randomise the pitch.
	/// </summary>
	public float PitchTo = 1;

	/// <summary>
	/// The time from the last play that further plays will be ignored.
	/// </summary>
	public float Cooldown = -1;

	/// <summary>
	/// Get the time since the last play.
	/// </summary>
	public float TimeSinceLastPlay { get { return Time.time - lastPlayTime; } }

	/// <summary>
	/// The time at which the last play happened.
	/// </summary>
	private float lastPlayTime;

	/// <summary>
	/// The id of the last played source, so we can pick the next one.
	/// </summary>
	private int lastPlayId;

	/// <summary>
	/// The volume cache.
	/// </summary>
	private float[] volumeCache;

	/// <summary>
	/// Called when the object is initialised.
	/// </summary>
	public void Awake() {
		// Includes this object and its children, active ones only by default.
		Sources = GetComponentsInChildren<AudioSource>();
	}

	/// <summary>
	/// Plays the random clip.
	/// </summary>
	public void Play() {
		Play(Vector3.zero);
	}

	/// <summary>
	/// Plays the random clip at a relative pitch shift.
	/// </summary>
	public void Play(Vector3 pos, float pitchShift = 0f, float volume = 1f) {
		// A negative Cooldown never blocks. A Cooldown of 0 ignores a second play in the same
		// frame.
		if(TimeSinceLastPlay <= Cooldown) {
			return;
		}

		if(Sources.Length == 0) {
			return;
		}

		AudioSource source = null;
		// Round robin that increments before use. With 3 sources the order is 1, 2, 0, 1... A
		// single source always uses 0.
		source = Sources[lastPlayId = ++lastPlayId % Sources.Length];

		// pitch randomisation
		if(PitchFrom != PitchTo) {
			// Pitch is untouched when PitchFrom equals PitchTo, so pitchShift has no effect then.
			source.pitch = UnityEngine.Random.Range(PitchFrom, PitchTo) + pitchShift;
		}

		// volume scaling
		if(volume != 1f && volumeCache == null) {
			// Authored volumes are captured once, on the first scaled play. Scaling then stays
			// relative to them instead of compounding.
			volumeCache = new float[Sources.Length];

			for(int i = 0; i < Sources.Length; ++i) {
				volumeCache[i] = Sources[i].volume;
			}
		}
		if(volumeCache != null) {
			// Once the cache exists every play sets the volume, so a volume of 1 restores the
			// authored level.
			source.volume = volumeCache[lastPlayId] * volume;
		}

		// play
		source.Play();

		lastPlayTime = Time.time;
	}

	/// <summary>
	/// Plays the random clip after a delay.
	/// </summary>
	/// <param name="delay">Delay.</param>
	public void PlayDelayed(float delay) {
		// A zero or negative delay plays immediately.
		if(delay > 0) {
			StartCoroutine(_PlayDelayed(delay));
		} else {
			Play();
		}
	}

	/// <summary>
	/// Plays the random clip after delay.
	/// </summary>
	/// <returns>The play delayed.</returns>
	/// <param name="delay">Delay.</param>
	private IEnumerator _PlayDelayed(float delay) {
		yield return new WaitForSeconds(delay);
		Play();
	}
}
