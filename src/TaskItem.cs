using System;
using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// Completions and claims are counted separately; TaskManager saves both.
/// </summary>
public abstract class TaskItem : MonoBehaviour
{
  public string FileID;
  public string Name;
  public Sprite Icon;
  public string CallToAction;
  public DLG_Confirm DLG_CallToAction;
  public CooldownProperties Cooldown;
  [HideInInspector] public int CompleteCount;
  [HideInInspector] public int ClaimedCount;

  /// <summary>
  /// Starts far in the past so the first cooldown check sees enough elapsed minutes.
  /// </summary>
  protected float lastInvokeTime = -1000;
  protected int failedInvokes = -1000;

  /// <summary>
  /// How many times more has this task been completed then claimed
  /// </summary>
  public int UnclaimedCount { get { return CompleteCount - ClaimedCount; } }

  /// <summary>
  /// Ready while completions are unclaimed, or before the first claim if the task itself is ready.
  /// Once claimed with nothing pending, it stays unready.
  /// </summary>
  public virtual bool GetReadyForInvoke() { return UnclaimedCount > 0 || (ClaimedCount == 0 && GetIsReady()); }

  /// <summary>
  /// Returns whether the task is ready to be begun.
  /// </summary>
  public abstract bool GetIsReady();

  public bool GetIsCoolingDown()
  {
    float minutesSinceLast = (Time.time - lastInvokeTime) / 60;
    // True only when CooldownTimeMin minutes have passed since the last NotifyInvoke and
    // failedInvokes has reached CooldownInvokes.
    return minutesSinceLast >= Cooldown.CooldownTimeMin && !(failedInvokes < Cooldown.CooldownInvokes);
  }

  public void NotifyInvoke(bool success)
  {
    lastInvokeTime = Time.time;
    // Success resets the failure count; each failure adds one.
    failedInvokes = success ? 0 : failedInvokes + 1;
  }

  /// <summary>
  /// method for starting a task
  /// </summary>
  /// <param name="onResponse">
  /// the bool param in this action will represent whether the user accepted the CallToAction
  /// </param>
  public void BeginDlg(System.Action<bool> onResponse)
  {
    // Without a dialog the task begins at once. Declining reports false.
    if (DLG_CallToAction != null)
    {
      DLG_CallToAction.Show((result) =>
      {
        if (result)
        {
          Begin(onResponse);
        }
        else if (onResponse != null)
        {
          onResponse(false);
        }
      });
    }
    else
    {
      Begin(onResponse);
    }
  }

  /// <summary>
  /// Begins the task without a completion callback.
  /// </summary>
  public void OpenTask()
  {
    Begin(null);
  }

  /// <summary>
  /// Method for actually beginning a task.
  /// </summary>
  /// <param name="onComplete">
  /// the bool param in this action will represent whether the user accepted the CallToAction
  /// </param>
  public abstract void Begin(System.Action<bool> onComplete);

  [Serializable]
  public struct CooldownProperties
  {
    public float CooldownTimeMin;
    public int CooldownInvokes;
  }
}
