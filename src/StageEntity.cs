using UnityEngine;

/// <summary>
/// Represents an object that can be interacted with on the stage.
/// </summary>
public class StageEntity : MonoBehaviour
{
    [HideInInspector]
    public Stage Stage;

    /// <summary>
    /// Specifies whether or not the entity can be interacted with on
    /// the stage (e.g. a staged item, vs one on the wait list).
    /// </summary>
    public virtual bool CanBeInteractedWith
    {
        get
        {
            return true;
        }
    }

    public void OnDestroy()
    {
        // Stage is null when the entity was never bound, and then nothing is unregistered.
        if (Stage != null)
            Stage.RemoveItem(this);
    }

    public virtual void BindToStage(Stage stage)
    {
        this.Stage = stage;
    }

    /// <summary>
    /// Squared distance from the entity's position to the tap ray. Subclasses override it for
    /// larger shapes.
    /// </summary>
    public virtual float GetDistance2ToRay(Ray mray)
    {
        return mray.DistanceSqrTo(this.transform.position);
    }

    public virtual void NotifyTapped(Ray mray)
    {

    }
}
