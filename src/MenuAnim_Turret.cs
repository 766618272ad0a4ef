using UnityEngine;

/// <summary>
/// A turret of the menu backdrop: SilhouetteAnim turns its Pivot and fires from its FirePoint.
/// </summary>
public class MenuAnim_Turret : MonoBehaviour
{
  public Transform Pivot;
  public Transform FirePoint;
}
