using UnityEngine;

/// <summary>
/// An invader walking the stage's path. A tower that kills it is paid through Stage.NotifyDeath; a
/// grunt that reaches the end of the path is gone without pay.
/// </summary>
public class Grunt : StageEntity
{
    [HideInInspector]
    public GruntType Type;
    public float Speed = 2;

    /// <summary>
    /// The tower that has aimed at this grunt, so no other tower takes it.
    /// </summary>
    [HideInInspector]
    public Tower Hunter;

    private float pathProgress;

    /// <summary>
    /// Grunts are never picked up or tapped.
    /// </summary>
    public override bool CanBeInteractedWith
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Where the grunt will be after t more seconds on the path.
    /// </summary>
    public Vector3 GetPositionIn(float t)
    {
        return Stage.GetPath(Stage.IncrementPath(pathProgress, Speed * t));
    }

    public void Update()
    {
        if (Stage == null)
            return;

        pathProgress = Stage.IncrementPath(pathProgress, Speed * Time.deltaTime);
        if (Stage.IsPathFinished(pathProgress))
        {
            // Unregistered at once, so no tower aims at it in the frame before it is destroyed.
            Stage.RemoveItem(this);
            Destroy(gameObject);
            return;
        }

        transform.position = GetPositionIn(0);
        transform.rotation = Quaternion.LookRotation(Stage.Path.GetDirectionAt(pathProgress), Stage.World.up);
    }

    /// <summary>
    /// Killed by killer: the stage pays the income and shows the splat and the pop-up.
    /// </summary>
    public void Die(Tower killer)
    {
        var stage = Stage;
        stage.RemoveItem(this);
        stage.NotifyDeath(killer, this);
        Destroy(gameObject);
    }
}
