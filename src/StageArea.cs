/*
 * Outlines Area as a thin wire box in the object's local space, as an editor gizmo.
 */
using UnityEngine;

public class StageArea : MonoBehaviour
{
    public Rect Area;

    public void OnDrawGizmos()
    {
        using (new GizmosExt.GizmosMatrix(transform.localToWorldMatrix))
        {
            Gizmos.DrawWireCube(Area.center.Y(0), Area.size.Y(0.1f));
        }
    }
}
