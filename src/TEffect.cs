using UnityEngine;

/// <summary>
/// A TEffect is a "trigger effect" that has some basic 
/// operation when activated. This class is meant to be
/// overridden.
/// </summary>
public class TEffect : MonoBehaviour
{
    /// <summary>
    /// The delay of player notify for triggering this effect.
    /// </summary>
    public float TriggerOffset;
    /// <summary>
    /// The audio to play when shooting.
    /// </summary>
    public AudioSourceRandomizer ShootAudio;

    /// <summary>
    /// Trigger the start of the event. This is generally
    /// based on the animation clip INIT, or a shooting event.
    /// </summary>
    /// <param name="time">The game time of the trigger</param>
    public virtual void Trigger(float time)
    {
    }
}
