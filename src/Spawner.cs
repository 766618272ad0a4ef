using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Base of the enemy spawners. It holds the stage and the grunt types it spawns, and steps the
/// timers of its subclass.
/// </summary>
public class Spawner : MonoBehaviour
{
    public Stage Stage;
    public GruntType[] GruntTypes;

    /// <summary>
    /// Advances every Repeater field of the spawner by the frame time. SpawnerTimed checks its
    /// Interval before calling this, so a spawn comes on the frame after the timer expires.
    /// </summary>
    public virtual void Update()
    {
        var dt = TimeSpan.FromSeconds(Time.deltaTime);
        var fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        for (int i = 0; i < fields.Length; ++i)
        {
            if (fields[i].FieldType != typeof(Repeater))
                continue;

            // Repeater is a struct, so the stepped copy is written back.
            var repeater = (Repeater)fields[i].GetValue(this);
            repeater.Update(dt);
            fields[i].SetValue(this, repeater);
        }
    }
}
