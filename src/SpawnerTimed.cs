using UnityEngine;

/// <summary>
/// A timed spawner simply spawns enemies at a given time interval.
/// </summary>
public class SpawnerTimed : Spawner
{
    public Repeater Interval = new Repeater(1, 0);

    public override void Update()
    {
        // A non-positive interval disables spawning. At most one grunt is spawned per frame,
        // picked by chance from GruntTypes.
        if (Interval.Interval > 0 && Interval.Expired)
        {
            var type = Stage.SelectChance(GruntTypes);
            type.Create(Stage);
            Interval.Trigger(0.5f);
        }
        Interval.Update(System.TimeSpan.FromSeconds(Time.deltaTime));
        base.Update();
    }
}
