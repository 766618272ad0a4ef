/*
 * Animates a TowerBox dropping into its TowerSlot. Initialise detaches the box and locks the slot.
 * Update then slides the box onto the slot from 24 times the tilted direction (0.3, 1, 0) over
 * Duration seconds, stepping phase from 0 to 3 to trigger the land animation, slam and sound, then
 * stop the flames and smoke. At the end OnDestroy rebinds the box and unlocks the slot, nulling
 * Box so any later call does nothing.
 */
using UnityEngine;

public class BoxDropIn : MonoBehaviour
{
    public ParticleSystem FlameParticles;
    public ParticleSystem SmokeParticles;
    public AudioSourceRandomizer Sound_Fall;
    public AudioSourceRandomizer Sound_Land;

    [HideInInspector]
    public TowerSlot Slot;
    [HideInInspector]
    public TowerBox Box;

    private int phase = 0;
    private float startTime;

    float Duration = 0.5f;

    public float TimeSinceStart { get { return Time.time - startTime; } }

    public void Initialise(TowerSlot slot)
    {
        Slot = slot;
        Box = Slot.Tower as TowerBox;
        Slot.Unbind(Box);
        Slot.Lock();
        phase = 0;
        startTime = Time.time;
        transform.localRotation = Box.transform.localRotation;
        // Places the box at its start offset right away instead of waiting for the first frame's
        // Update.
        Update();

        var anim = Box.GetComponentInChildren<Animation>();
        anim.clip = anim.GetClip("Fall");
        anim.Play();

        if (Sound_Fall != null)
        {
            Sound_Fall.Play(transform.position);
        }
    }

    public void Update()
    {
        var landpoint = Duration - 0.03f;
        var flamepoint = Duration - 0.03f;
        var smokepoint = Duration;

        if (Box != null)
        {
            Box.transform.position = Slot.transform.position + transform.TransformDirection(new Vector3(0.3f, 1, 0)) * Easing.PowerIn(24, 0, 1, Mathf2.Unlerp(0, Duration, TimeSinceStart)) + Vector3.zero;
            transform.position = Box.transform.position;

            // The phase checks run in sequence within one call, so a frame that jumps past
            // Duration fires landing, flame stop and smoke stop together. With Duration 0.5,
            // landing and flame stop both happen at 0.47 s.
            if (TimeSinceStart >= landpoint && phase == 0)
            {
                phase = 1;

                var anim = Box.GetComponentInChildren<Animation>();
                anim.clip = anim.GetClip("Land");
                anim.Play();

                Slot.NotifySlam(Sound_Land == null);

                if (Sound_Land != null)
                {
                    Sound_Land.Play(transform.position);
                }
            }

            if (TimeSinceStart >= flamepoint && phase == 1)
            {
                phase = 2;
                var emission = FlameParticles.emission;
                emission.enabled = false;
            }
            if (TimeSinceStart >= smokepoint && phase == 2)
            {
                phase = 3;
                var emission = SmokeParticles.emission;
                emission.enabled = false;
            }

            if (TimeSinceStart >= Duration)
            {
                // Rebinds the box now; the object lingers 0.5 s before Destroy, and the engine's
                // OnDestroy call then finds Box null.
                OnDestroy();

                Destroy(gameObject, 0.5f);
            }
        }
    }

    public void OnDisable()
    {
        // Disabling mid-drop destroys the object, and OnDestroy still rebinds the box and unlocks
        // the slot.
        if (Slot != null)
        {
            Destroy(gameObject);
        }
    }


    public void OnDestroy()
    {
        // Bind box
        if (Box != null)
        {
            var boxAnim = Box.GetComponentInChildren<Animation>();
            if (boxAnim != null)
            {
                boxAnim.clip = boxAnim.GetClip("Land");
            }

            Slot.Unlock();

            Slot.Bind(Box, true);
            Box.transform.localPosition = Vector3.zero;
            Box = null;
        }
    }
}
