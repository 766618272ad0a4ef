/*
 * Keeps, for each planned tower, a time-ordered queue of grunts that are each scheduled to reach a
 * chosen spot at a set time, and moves them along straight paths toward those spots every
 * LateUpdate. Each frame it first lets grunts whose time has passed die against their tower. It
 * then tops up every queue until it covers Duration seconds ahead, and finally places the queued
 * grunts on their paths. Plans are added by CreatePlan and removed by RemovePlan; the grunts of a
 * removed plan move into unallocated, where they curve sideways off the stage and are destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Works well for static towers (AoE-ish things), whereas
/// the original spawner is good for tiny turrets.
/// </summary>
public class SpawnerPlanned : Spawner
{
    /// <summary>
    /// This value cancels out in GetPosition, so the speed along the path is just the grunt's
    /// Speed.
    /// </summary>
    private const float InDuration = 10;

    /// <summary>
    /// Describes a plan to spawn enemies that will
    /// act in a planned fashion in relation to a tower.
    /// </summary>
    [System.Serializable]
    public class Plan
    {
        public TowerPlanned Tower;
        public List<Item> Items = new List<Item>();

        public bool IsValid { get { return Tower != null; } }

        [System.Serializable]
        public struct Item
        {
            public float Time;
            public Vector3 Location;
            public GruntPlanned Grunt;
        }
    }

    /// <summary>
    /// Defines a location relative to the targeted tower from which
    /// all enemies will spawn.
    /// </summary>
    public Vector3 SpawnOffset;

    /// <summary>
    /// The duration of the plan in seconds of active time, from spawned
    /// to purged, that must be prepared beforehand.
    /// </summary>
    public float Duration = 5;

    /// <summary>
    /// The plans of all planned towers.
    /// </summary>
    public List<Plan> Plans = new List<Plan>();

    /// <summary>
    /// Holds grunts from removed plans; Location is where each grunt left its path and is the
    /// origin of its exit curve.
    /// </summary>
    List<Plan.Item> unallocated = new List<Plan.Item>();

    public void OnEnable()
    {
        // On enable, grunts already past their time are destroyed without calling Die, so no tower
        // is credited for them.
        CleanItems(false);
    }

    private void CleanItems(bool die = true)
    {
        for (int i = 0; i < Plans.Count; i++)
        {
            var plan = Plans[i];
            // Items are appended with rising times, so the first item still in the future ends the
            // scan.
            while (plan.Items.Count > 0)
            {
                var item = plan.Items[0];
                if (Time.time < item.Time)
                    break;

                if (die)
                    item.Grunt.Die(plan.Tower);
                else
                    Destroy(item.Grunt.gameObject);

                plan.Items.RemoveAt(0);
            }
        }
    }

    public void LateUpdate()
    {
        CleanItems();

        for (int i = 0; i < Plans.Count; i++)
        {
            Plan plan = Plans[i];
            // Example: with Duration 5, time 100 and an empty queue, lastTime moves to 100 +
            // 5*random (say 102) and then to 107, giving two items; the random first step staggers
            // the schedules of different towers.
            float lastTime = plan.Items.Count > 0 ? plan.Items[plan.Items.Count - 1].Time : Time.time;

            while (Time.time + Duration > lastTime)
            {
                var tower = plan.Tower;
                var targ = tower.SelectGruntTarget();
                float interval = 5;
                lastTime += interval * (plan.Items.Count == 0 ? Random.value : 1);

                // The cast needs every grunt type the tower selects to create a GruntPlanned.
                var isub = (GruntPlanned)targ.Create(Stage);
                isub.transform.rotation = tower.transform.rotation;

                // Example: a spot at z 7 is pulled 60% of the way toward z 17 and ends at 13.
                var tpos = tower.transform.position + Vector3.forward * tower.Range * 2 + SpawnOffset;
                tpos.z = Mathf.Lerp(tpos.z, 17, 0.6f);

                float range = tower.Range;
                // Example: a tower at x 4 with range 3 gives min 1 and max 5.5, so the spawn x
                // stays between 1 and 5.5.
                float min = Mathf.Clamp(tpos.x - range, -5.5f, 5.5f);
                float max = Mathf.Clamp(tpos.x + range, -5.5f, 5.5f);

                /* Pick the best spot, based on the range, that is
                 * the least likely to result in foes being too clumped up.
                 * The more foes that are in close range, the less likely it is.
                 * 
                 * Select the best spot from up to 10 different attempts.
                 */
                var tpos2 = Vector3.zero;
                float tdist = 0;
                for (int j = 0; j < 10; j++)
                {
                    var pos = Vector3.Scale(Random.insideUnitSphere,
                                            new Vector3(1, 0, 0.5f)) *
                              tower.Range;
                    var pos2 = tpos + pos;
                    // pos.x lies in [-Range, Range], so this maps it linearly onto [min, max];
                    // with min 1 and max 5.5 the center is 3.25 and the half-width is 2.25.
                    pos2.x = (min + max) / 2 +
                             pos.x * (max - min) / tower.Range / 2;
                    // This is a squared XZ distance, measured at the new item's arrival time; it
                    // is float.MaxValue when no items exist, so the first attempt is kept.
                    var dist = GetNearestEnemyDistance2(lastTime, pos2);
                    if (dist > tdist)
                    {
                        tdist = dist;
                        tpos2 = pos2;
                    }
                    // A squared distance over 4 means the spot is more than 2 units from every
                    // other grunt, and it is accepted at once; if all ten attempts score zero, the
                    // location stays Vector3.zero.
                    if (dist > 4)
                        break;
                }

                plan.Items.Add(new Plan.Item()
                               {
                    Grunt = isub,
                    Time = lastTime,
                    Location = tpos2
                });
            }

            for (int j = 0; j < plan.Items.Count; j++)
            {
                var item = plan.Items[j];
                var sub = item.Grunt;

                // Sampling 0.1 s back gives the direction of travel, and the grunt is rotated to
                // look opposite to it.
                var pLoc = GetPosition(Time.time - 0.1f, item);
                var pos = GetPosition(Time.time, item);
                sub.transform.position = pos + sub.GetLocalOffset(Time.time);
                sub.transform.rotation = Quaternion.LookRotation(-(pos - pLoc));
            }
        }

        for (int j = 0; j < unallocated.Count; j++)
        {
            var item = unallocated[j];
            var sub = item.Grunt;
            var tPos0 = sub.transform.position -
                        sub.GetLocalOffset(Time.time - Time.deltaTime);
            var location = item.Location;
            var diff = tPos0 - location;
            // When there is no sideways offset yet, the grunt heads toward the nearer side edge.
            var dir = diff.x < -0.001f ? -1 :
                      diff.x > +0.001f ? +1 :
                      tPos0.x < 0 ? -1 : +1;

            /* Apply motion against the X-component, moving
             * tangentially along the arc of a circle, parallel
             * to the Z-axis until it arrives at the furthest
             * reales that are offset from the flat plane. */
            if (diff.x * dir < 4)
            {
                // Recovers the arc angle from the current x offset on a circle of radius 4, then
                // advances it by the arc length Speed*deltaTime. Angle 0 means no offset; angle
                // pi/2 means a full 4-unit x offset with z reduced by 4.
                var diff0 = Mathf.Acos(1 - Mathf.Abs(diff.x) / 4);
                var diff1 = diff0 + (Time.deltaTime * sub.Speed / 4);
                diff -= GetCurveOffset(diff0, dir, 4);
                diff += GetCurveOffset(diff1, dir, 4);
            }
            else
            {
                // Past the quarter circle, the grunt moves straight along x.
                diff.x += dir * Time.deltaTime * sub.Speed;
            }

            var tPos1 = location + diff;
            sub.transform.rotation = Quaternion.LookRotation(
                                         Vector3.Lerp(sub.transform.forward, -(tPos1 - tPos0), Time.deltaTime * 30));
            sub.transform.position = tPos1 + sub.GetLocalOffset(Time.time);

            if (Mathf.Abs(tPos1.x) > 7)
            {
                Destroy(item.Grunt.gameObject);
                // Decrementing j keeps the next item from being skipped after the removal.
                unallocated.RemoveAt(j--);
            }
        }

        base.Update();
    }

    private float GetNearestEnemyDistance2(float time, Vector3 pos)
    {
        float dist = float.MaxValue;
        for (int j = 0; j < Plans.Count; j++)
        {
            var plan = Plans[j];
            for (int k = 0; k < plan.Items.Count; k++)
            {
                var v = GetPosition(time, plan.Items[k]) - pos;
                var d = v.XZ().sqrMagnitude;
                if (d < dist)
                    dist = d;
            }
        }
        return dist;
    }

    private Vector3 GetPosition(float time, Plan.Item item)
    {
        var sub = item.Grunt;
        // The result is Location plus Speed*(item.Time - time) along z, so the grunt reaches
        // Location exactly at item.Time and keeps going past it; example: with Speed 2 and three
        // seconds to go, the z offset is 6.
        var factor = Mathf.Pow(((item.Time - time) / InDuration), 1);
        return item.Location + new Vector3(0, 0, sub.Speed * InDuration) * factor + Vector3.zero;
    }

    private Vector3 GetCurveOffset(float time, float sign, float radius)
    {
        return new Vector3(sign * (1 - Mathf.Cos(time)) * radius, 0,
                           -Mathf.Sin(time) * radius);
    }

    /// <summary>
    /// Inverse of Curve: the radius is the YZ distance from SphereArea, and z becomes the angle
    /// times that radius.
    /// </summary>
    private Vector3 Uncurve(Vector3 pos)
    {
        if (Stage.SphereArea == null)
            return pos;

        pos -= Stage.SphereArea.position;
        float x = pos.YZ().magnitude;
        float f = Mathf.Atan2(pos.z, pos.y);
        pos.y = x;
        pos.z = f * x;
        return Stage.SphereArea.position + pos;
    }

    public Vector3 Curve(Vector3 pos)
    {
        if (Stage.SphereArea == null)
            return pos;

        pos -= Stage.SphereArea.position;
        float abs = Mathf.Abs(pos.y);
        // Treats |y| as a radius and z as an arc length along it, wrapping the point onto a circle
        // in the YZ plane around SphereArea; example: y 10 and z 5 give an angle of 0.5 radians.
        float angle = pos.z / abs;
        pos.y = Mathf.Cos(angle) * abs;
        pos.z = Mathf.Sin(angle) * abs;
        return Stage.SphereArea.position + pos;
    }

    internal Plan CreatePlan(TowerPlanned tower)
    {
        // The new plan starts empty, and the next LateUpdate fills it.
        var plan = new Plan() { Tower = tower };
        Plans.Add(plan);
        return plan;
    }

    internal void RemovePlan(TowerPlanned tower)
    {
        int i;
        // Searches from the end of the list; if the tower has no plan, nothing happens.
        for (i = Plans.Count - 1; i >= 0; i--)
        {
            if (Plans[i].Tower == tower)
                break;
        }

        if (i >= 0)
        {
            var plan = Plans[i];
            for (int j = 0; j < plan.Items.Count; j++)
            {
                var item = plan.Items[j];
                // Item is a struct, so these changes apply to the copy stored in unallocated.
                item.Location = GetPosition(Time.time, item);
                item.Time = Time.time;
                unallocated.Add(item);
            }
            Plans.RemoveAt(i);
        }
    }

    public Plan PortPlan(Plan plan, TowerPlanned tower)
    {
        // Retargets the plan in place; it does not add the plan to Plans.
        plan.Tower = tower;
        return plan;
    }
}
