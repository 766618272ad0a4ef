/*
 * Tracks one player's progress counters (tower levels, restarts, merges, purchases, opened pods
 * and gifts, active play time) and derives restart-based game values from them. Gameplay code
 * reports events through the Notify methods, which update the counters and send Unity Analytics
 * custom events on restart and level-up. The leaderboard gets the restart count once Google Play
 * Games login succeeds and after each restart while logged in. Serialize reads or writes the same
 * fields in one shared order, with newer fields gated on the stream version.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using System.Linq;

public class GameStats : MonoBehaviour {
  public int MaxCollectionTime;
  public int DailyCoins;
  public bool EnableDragOpenGesture;

  public int ComboTower;
  public int BiomassTowerCount;  // Number of towers bought with biomass
  public int CoinTowerCount;  // Number of towers bought with coins
  public int CoinUpgradeCount;  // Number of free upgrades bought with coins
  public int IAPUpgradeCount;  // Number of free upgrades bought with IAP (non-ads)
  public int GameTowerLevel;
  public int MaxTowerLevel;
  public int RestartCount;

  public int TotalMerges;
  public int TotalPodsOpened;
  public int TotalGiftsOpened;
  public double TotalBiomass;
  public double TotalCoins;
  public DateTime RoundStartTime;
  public TimeSpan FastestRoundRestart;

  public TimeSpan ActiveGameTime;
  public TimeSpan ActiveTimeSinceCheat;

  /// <summary>
  /// Example: GameTowerLevel 12 with RestartCount 3 gives 312.
  /// </summary>
  public int CumulativeTowerLevel { get { return GameTowerLevel + RestartCount * 100; } }
  /// <summary>
  /// Grows by one per restart and stops at 10 once RestartCount reaches 6.
  /// </summary>
  public int RequiredCriticalMass { get { return 4 + Mathf.Min(6, RestartCount); } }
  public int MaximumCriticalMass { get {
      // Matches RequiredCriticalMass below 6 restarts (for example, 5 restarts gives 9). From 6
      // restarts on it jumps to ten million.
      return RestartCount >= 6 ? 10 * 1000 * 1000 : 4 + RestartCount; } }

  public struct AlienStatData {
    public short VisitCount;
    public short BotCount;
  }

  public AlienStatData AlienStats;

  public void Start() {
    // A default value means nothing was loaded into it, so the current round is taken to begin
    // now.
    if (RoundStartTime == default(DateTime))
      RoundStartTime = DateTime.Now;
    GPGames.Instance.WhenLogIn((result) => {
      if (result) PushGPGs();
    });
  }

  public float GetProductionFactor(DateTime time) {
    // Compounds 10% per restart; for example, 2 restarts gives 1.21.
    return Mathf.Pow(1.1f, RestartCount);
  }

  /// <summary>
  /// Handles both directions: each SerializeInline call takes the current value and returns the
  /// value to store. A null gameStats passes zeros and discards the results. Fields are handled in
  /// a fixed order that does not follow the version numbers (12 comes before 7). Reading and
  /// writing must keep this exact sequence.
  /// </summary>
  public static void Serialize(Serializer serializer, GameStats gameStats) {
    var roundTime = new DateTime(serializer.SerializeInline(
        gameStats == null ? 0 : gameStats.RoundStartTime.Ticks));
    if (gameStats != null) gameStats.RoundStartTime = roundTime;
    if (serializer.Version >= 9) {
      var fastestRoundTime = new TimeSpan(serializer.SerializeInline(
        gameStats == null ? 0 : gameStats.FastestRoundRestart.Ticks));
      if (gameStats != null) gameStats.FastestRoundRestart = fastestRoundTime;
    }
    var gtl = serializer.SerializeInline(gameStats == null ? 0 : gameStats.GameTowerLevel);
    var mtl = serializer.SerializeInline(gameStats == null ? 0 : gameStats.MaxTowerLevel);
    var rsc = serializer.SerializeInline(gameStats == null ? 0 : gameStats.RestartCount);
    var tmg = serializer.SerializeInline(gameStats == null ? 0 : gameStats.TotalMerges);
    if (gameStats != null) {
      gameStats.GameTowerLevel = gtl;
      gameStats.MaxTowerLevel = mtl;
      gameStats.RestartCount = rsc;
      gameStats.TotalMerges = tmg;
    }

    if (serializer.Version >= 8) {
      var btc = serializer.SerializeInline(gameStats == null ? 0 : gameStats.BiomassTowerCount);
      // Biomass and coin totals go through the stream as float, so they keep only float precision.
      var tbm = serializer.SerializeInline(gameStats == null ? 0f : (float)gameStats.TotalBiomass);
      var tcn = serializer.SerializeInline(gameStats == null ? 0f : (float)gameStats.TotalCoins);
      var tpo = serializer.SerializeInline(gameStats == null ? 0 : gameStats.TotalPodsOpened);
      if (gameStats != null) {
        gameStats.BiomassTowerCount = btc;
        gameStats.TotalBiomass = tbm;
        gameStats.TotalCoins = tcn;
        gameStats.TotalPodsOpened = tpo;
      }
    }

    if (serializer.Version >= 12) {
      var tgo = serializer.SerializeInline(gameStats == null ? 0 : gameStats.TotalGiftsOpened);
      if (gameStats != null) {
        gameStats.TotalGiftsOpened = tgo;
      }
    }

    if (serializer.Version >= 7) {
      var ctc = serializer.SerializeInline(gameStats == null ? 0 : gameStats.CoinTowerCount);
      var cuc = serializer.SerializeInline(gameStats == null ? 0 : gameStats.CoinUpgradeCount);
      var iuc = serializer.SerializeInline(gameStats == null ? 0 : gameStats.IAPUpgradeCount);
      if (gameStats != null) {
        gameStats.CoinTowerCount = ctc;
        gameStats.CoinUpgradeCount = cuc;
        gameStats.IAPUpgradeCount = iuc;
      }
    }

    if (serializer.Version >= 14) {
      var gt = new TimeSpan(serializer.SerializeInline(
          gameStats == null ? 0 : gameStats.ActiveGameTime.Ticks));
      var tst = new TimeSpan(serializer.SerializeInline(
          gameStats == null ? 0 : gameStats.ActiveTimeSinceCheat.Ticks));
      if (gameStats != null) {
        gameStats.ActiveGameTime = gt;
        gameStats.ActiveTimeSinceCheat = tst;
      }
    }
  }

  public void NotifyRestart() {
    // The count is raised before the event, so "clevel" combines the finished round's level with
    // the new restart count.
    ++RestartCount;
    Analytics.CustomEvent("Restart", new Dictionary<string, object> {
      {"level", GameTowerLevel },
      {"restarts", RestartCount },
      {"clevel", CumulativeTowerLevel },
    });
    GameTowerLevel = 0;

    var restartTimeSpan = DateTime.Now - RoundStartTime;
    // Zero means no restart has been timed yet, so the first restart always sets the record.
    if (restartTimeSpan < FastestRoundRestart || FastestRoundRestart == TimeSpan.Zero) {
      FastestRoundRestart = restartTimeSpan;
    }
    // Starts timing the next round, which the next restart will measure.
    RoundStartTime = DateTime.Now;

    if (GPGames._IsLoggedIn) PushGPGs();
  }

  void PushGPGs() {
    GPGames.Instance.SetLeaderboard("YOUR_LEADERBOARD_ID", this.RestartCount);
  }

  /// <summary>
  /// Notifies the merge.
  /// </summary>
  /// <param name="type">Type.</param>
  /// <param name="towerId">Tower identifier.</param>
  public void NotifyMerge(TowerType type, int towerId) {
    if (type != null) ++type.MergeCount;
    ++TotalMerges;
    // MaxTowerLevel is never reset here, unlike GameTowerLevel, which NotifyRestart clears.
    MaxTowerLevel = Mathf.Max(MaxTowerLevel, towerId);
    // Only a merge that goes past the round's best level fires "Level Up"; equal or lower levels
    // only add to the counts.
    if (towerId > GameTowerLevel) {
      // New level reached
      GameTowerLevel = towerId;
      Analytics.CustomEvent("Level Up", new Dictionary<string, object> {
        {"level", GameTowerLevel },
        {"restarts", RestartCount },
        {"clevel", CumulativeTowerLevel },
      });
    }
  }

  public void NotifyPodOpened() {
    ++TotalPodsOpened;
  }

  public void NotifyGiftOpened() {
    ++TotalGiftsOpened;
  }

  public void NotifyTowerPurchase(TowerType type, string currency) {
    // Any currency other than "bio" or "coin" changes nothing.
    switch (currency) {
      case "bio":
        ++type.BuyCountBio;
        ++BiomassTowerCount;
        break;
      case "coin":
        ++type.BuyCountCoin;
        ++CoinTowerCount;
        break;
    }
  }

  public void NotifyUpgradePurchase(Item_IAP item, string currency) {
    // Only "coin" and "$" are counted; the item argument is not read.
    switch (currency) {
      case "coin":
        ++CoinUpgradeCount;
        break;
      case "$":
        ++IAPUpgradeCount;
        break;
    }
  }

  public void NotifyActiveTime(TimeSpan timeSpan, bool isCheated) {
    // Zero and negative spans are ignored, so neither total can go down.
    if (timeSpan <= TimeSpan.Zero) return;
    ActiveGameTime += timeSpan;
    if (isCheated) {
      ActiveTimeSinceCheat += timeSpan;
    } else {
      // A single non-cheated span clears this total, so it only ever holds time from the current
      // unbroken run of cheated spans.
      ActiveTimeSinceCheat = TimeSpan.Zero;
    }
  }
}
