/*
 * Offers a rewarded advert as a task, using a named placement when PlacementOverride is set and
 * the manager's default rewarded ad otherwise. When no advert starts, the call passes to an
 * optional Fallback task.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class TAdvert : TaskItem
{
  public string PlacementOverride;
  public TaskItem Fallback;

  /// <summary>
  /// Ignores completion and claim counts, so readiness depends only on ad availability.
  /// </summary>
  public override bool GetReadyForInvoke()
  {
    return GetIsReady();
  }

  public override bool GetIsReady()
  {
    AdvertManager manager = Scene.Instance.Advertisements;
    bool retReady = !string.IsNullOrEmpty(PlacementOverride) ? manager.IsPlacementReady(PlacementOverride) : manager.RewardReady;
    // A ready Fallback also counts as ready.
    return retReady || (Fallback != null && Fallback.GetIsReady());
  }

  public override void Begin(System.Action<bool> onComplete)
  {
    Scene.Instance.Game.SaveGame(false); //Ad might crash the game, so make sure the last actions are saved
    AdvertManager manager = Scene.Instance.Advertisements;
    System.Action<bool> rewardCb =
      (adResult) =>
      {
        // Return the ret value
        if (onComplete != null)
          onComplete(adResult);
        //Log ad view
        GameStats stats = Scene.Instance.Game.Stats;
        UnityEngine.Analytics.Analytics.CustomEvent("adview", new Dictionary<string, object>()
      {
        { "result", adResult },
        { "level", stats.GameTowerLevel },
        { "clevel", stats.CumulativeTowerLevel },
      });
      };
    bool advertBegan = false;
    // An advert is attempted only while GetIsCoolingDown returns false.
    if (!GetIsCoolingDown())
    {
      if (!string.IsNullOrEmpty(PlacementOverride))
      {
        if (manager.IsPlacementReady(PlacementOverride) && manager.TryShowPlacement(rewardCb, PlacementOverride))
          advertBegan = true;
      }
      else if (manager.ShowRewardedAd(rewardCb))
        advertBegan = true;
    }
    // Only a failed start is recorded through NotifyInvoke. Without a Fallback, onComplete is
    // never called.
    if (!advertBegan)
    {
      NotifyInvoke(advertBegan);
      if (Fallback != null)
        Fallback.Begin(onComplete);
    }
  }
}
