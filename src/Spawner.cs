using UnityEngine;

/// <summary>
/// Base of the enemy spawners. It holds the stage and the grunt types it spawns.
/// </summary>
public class Spawner : MonoBehaviour
{
    public Stage Stage;
    public GruntType[] GruntTypes;

    public virtual void Update()
    {
    }
}
