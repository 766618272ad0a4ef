/*
 * Begins exactly as TURL does, opening the platform URL.
 */
using UnityEngine;

public class TReview : TURL
{
  public string iOSAppId;

  public override void Begin(System.Action<bool> onComplete)
  {
    base.Begin(onComplete);
  }
}
