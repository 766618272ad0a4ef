/*
 * By default a transition is expired at once, does nothing per frame, and End simply deactivates
 * it.
 */
using UnityEngine;

public class UITransition : MonoBehaviour {

  public virtual bool Expired { get { return true; } }

  public virtual void NotifyUpdate()
  {

  }

  public virtual void End()
  {
    gameObject.SetActive(false);
  }
}
