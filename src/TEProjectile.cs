/*
 * Emits bullets at a fixed Interval from each fire point, or from the object itself when there are
 * none, into a bullet batch and/or a particle system. With a positive Duration it fires for
 * Duration seconds after each Trigger; with Duration 0 it fires continuously from the first
 * Update, delayed by TriggerOffset. oBullet records the last shot index emitted, so each shot is
 * emitted once.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Emits projectiles using a bullets batch over a period of time,
/// defined by the duration, interval.
/// The projectiles speed is also defined by using the speed multiplier.
/// </summary>
public class TEProjectile : TEffect
{
    public Transform[] FirePoints;
    public float Duration = 0.6f;
    public float Interval = 0.1f;

    public BulletBatch BulletBatch;
    public ParticleSystem BulletParticles;

    public float Speed = 20;
    public float Size = 0.15f;

    public float DurationOverride = -1;

    private float triggerTime = InvalidTriggerTime;
    private int oBullet = -1;

    public float TimeSinceTrigger { get { return Time.time - triggerTime; } }
    public bool IsTriggered { get { return this.triggerTime != InvalidTriggerTime; } }
    /// <summary>
    /// A sentinel value meaning not triggered.
    /// </summary>
    private const float InvalidTriggerTime = -1000;

    public override void Trigger(float time)
    {
        if (Duration > 0)
        {
            // A retrigger within 0.5 s keeps the shot counter; otherwise the counter resets to -1
            // so that shot 0 fires again.
            if (Mathf.Abs(triggerTime - time) >= 0.5f)
                oBullet = -1;
            this.triggerTime = time;
        }
        base.Trigger(time);
    }

    public void Update()
    {
        if (IsTriggered && Duration > 0)
        {
            // The trigger is cleared only once the previous frame was already past Duration, so
            // the frame that crosses Duration still emits the final shots.
            if (this.TimeSinceTrigger - Time.deltaTime > this.Duration)
                this.triggerTime = InvalidTriggerTime;
        }

        if (IsTriggered || Duration == 0)
        {
            int num = 0;
            if (Duration > 0)
            {
                float timeSince = Mathf.Min(this.Duration, this.TimeSinceTrigger);
                // Example: with Duration 1 and Interval 0.25, num reaches 4, so shots 0 through 4
                // fire, five in all.
                num = Mathf.FloorToInt(timeSince / Interval);
            }
            else
            {
                if (triggerTime == InvalidTriggerTime)
                    triggerTime = Time.time + TriggerOffset;
                var timeSince = TimeSinceTrigger;
                num = Mathf.FloorToInt(timeSince / Interval);
            }

            // Limits catch-up after a stall to the two newest shots; example: with oBullet 3 and
            // num 10, it becomes 8 and only shots 9 and 10 are emitted.
            if (oBullet < num - 2)
                oBullet = num - 2;

            if (oBullet < num && ShootAudio != null)
                ShootAudio.Play(transform.position);

            for (int i = oBullet + 1; i <= num; i++)
            {
                // Each shot carries its scheduled time rather than the current time, so shots stay
                // evenly spaced across uneven frames.
                float time = triggerTime + i * Interval;
                if (FirePoints.Length == 0)
                {
                    AddItem(transform.position,
                           transform.forward * Speed,
                           this.Size, time);
                    continue;
                }
                for (int j = 0; j < FirePoints.Length; j++)
                {
                    AddItem(FirePoints[j].position,
                            FirePoints[j].forward * Speed,
                            this.Size, time);
                }
            }
            oBullet = Mathf.Max(oBullet, num);
        }
    }

    private void AddItem(Vector3 position, Vector3 velocity, float size, float time)
    {
        if (BulletBatch != null)
            BulletBatch.AddItem(position, velocity, size, time, DurationOverride);
        if (BulletParticles != null)
        {
            // Particle copies use a 0.5 s lifetime and white color.
            BulletParticles.Emit(position, 
                velocity,
                size, 0.5f, Color.white);
        }
       
    }
}
