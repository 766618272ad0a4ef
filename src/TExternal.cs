using UnityEngine;

/// <summary>
/// Completed from outside; Begin reports success immediately.
/// </summary>
public class TExternal : TaskItem
{
  public override void Begin(System.Action<bool> onComplete)
  {
    //This is an automatically granted action
    if (onComplete != null)
      onComplete(true);
  }

  public override bool GetIsReady()
  {
    return UnclaimedCount > 0;
  }
}
