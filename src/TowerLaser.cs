using System;
using UnityEngine;

public class TowerLaser : Tower {

    /// <summary>
    /// The shot timer. Its interval follows the type's Interval.
    /// </summary>
    public Repeater Shoot = new Repeater(2);

    private Grunt target;
    private float hitTime;

    public void Update() {
        Shoot.Interval = this.Interval;
        Shoot.Update(TimeSpan.FromSeconds(Time.deltaTime));

        // Without a free grunt of the picked type the timer stays expired and the pick is retried
        // next frame.
        if (Shoot.Expired && Fire()) {
            Shoot.Trigger(0.5f);
        }

        if (target != null) {
            Vector3 dir = target.transform.position - Pivot.position;
            dir -= transform.up * Vector3.Dot(dir, transform.up);
            if (dir != Vector3.zero) {
                Pivot.rotation = Quaternion.Lerp(Pivot.rotation, Quaternion.LookRotation(dir, transform.up), Time.deltaTime * 10f);
            }

            if (Time.time >= hitTime) {
                target.Die(this);
                target = null;
            }
        }
    }

    /// <summary>
    /// Picks a grunt type by chance and aims at the nearest free grunt of it. The grunt dies when
    /// the effect fires, TriggerOffset seconds from now. A tower off the stage (a reveal copy)
    /// fires at nothing.
    /// </summary>
    private bool Fire() {
        Grunt grunt = null;
        if (Stage != null) {
            GruntType type = SelectGruntTarget();
            float best = float.MaxValue;
            for (int i = 0; i < Stage.Entities.Count; i++) {
                Grunt g = Stage.Entities[i] as Grunt;
                if (g == null || g.Type != type || g.Hunter != null) {
                    continue;
                }
                float d = (g.transform.position - transform.position).sqrMagnitude;
                if (d < best) {
                    best = d;
                    grunt = g;
                }
            }
            if (grunt == null) {
                return false;
            }
            grunt.Hunter = this;
        }

        target = grunt;
        hitTime = Time.time + (LaserEffect != null ? LaserEffect.TriggerOffset : 0f);
        if (LaserEffect != null) {
            if (LaserEffect is ITE_Target) {
                ((ITE_Target)LaserEffect).Target = grunt;
            }
            LaserEffect.Trigger(hitTime);
        }
        return true;
    }
}
