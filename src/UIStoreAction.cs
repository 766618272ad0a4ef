/*
 * A store row that pays coins, optionally tied to a task and a countdown. hideTime holds the row's
 * state: -2 before any show or hide, -1 while visible, and otherwise the time hiding began. For
 * 0.3 seconds after hiding begins, Update shrinks the row's layout height, then disables the
 * object. Invoke pays out unclaimed rewards or starts the task dialog, and the RemoteString fields
 * refresh their text on each remote settings update.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIStoreAction : MonoBehaviour
{
    public TaskItem Task;
    public int Coins;
    public float Timer;
    public RemoteString ButtonCue;

    public RemoteString Description;

    public Text TXT_Timer;
    public Text TXT_Reward;
    public Text TXT_ButtonCue;

    [Serializable]
    public struct RemoteString
    {
        public string Key;
        public Text TextItem;

        public void Update()
        {
            // Without a key and a target, or when the remote value is empty, the text already in
            // the scene stays as it is.
            if (string.IsNullOrEmpty(Key) || TextItem == null)
            {
                return;
            }

            string val = RemoteSettings.GetString(Key, string.Empty);
            if (string.IsNullOrEmpty(val))
            {
                return;
            }

            // Escaped sequences become real ones, so a remote value A\nB breaks onto two lines.
            val = val.Replace("\\n", "\n").Replace("\\t", "\t");
            TextItem.text = val;
        }
    }

    private string buttonCueTxt;
    private UnityEngine.UI.LayoutElement element;

    private float hideTime = -2.0f;

    /// <summary>
    /// A row counts as visible when its object is active and it is not hiding. The initial -2
    /// counts as not visible.
    /// </summary>
    public bool IsActive { get { return gameObject.activeSelf && hideTime == -1.0f; } }
    public float TimeSinceHide { get { return Time.time - hideTime; } }

    public TimeSpan RemainingTime
    {
        get
        {
            // Without a timer the row never expires.
            if (Timer <= 0)
            {
                return TimeSpan.MaxValue;
            }

            GameStats stats = Game.Instance.Stats;
            // Timer 600 with 4 minutes since the round start leaves 6 minutes. After any restart,
            // elapsed is TimeSpan.MaxValue, so the result is far below zero and the row is
            // expired.
            TimeSpan elapsed = stats.RestartCount == 0 ? DateTime.Now - stats.RoundStartTime : TimeSpan.MaxValue;
            return TimeSpan.FromSeconds(Timer) - elapsed;
        }
    }
    public bool IsExpired { get { return RemainingTime <= TimeSpan.Zero; } }

    public void Awake()
    {
        // Remote text is applied at once and again on every settings update; OnDestroy
        // unsubscribes.
        RemoteSettings.Updated += RemoteSettings_Updated;
        RemoteSettings_Updated();

        element = GetComponent<LayoutElement>();

        if (TXT_ButtonCue != null)
        {
            // The scene's cue text is kept so it can be restored when nothing is claimable.
            buttonCueTxt = TXT_ButtonCue.text;
        }
    }

    public void OnDestroy()
    {
        RemoteSettings.Updated -= RemoteSettings_Updated;
    }

    public void OnEnable()
    {
        UpdateLabel();
    }

    public void OnDisable()
    {
        // Being disabled while not visible marks the row visible, so enabling it again shows it.
        if (hideTime != -1.0f)
        {
            hideTime = -1.0f;
            gameObject.SetActive(false);
        }
    }

    private void RemoteSettings_Updated()
    {
        ButtonCue.Update();
        Description.Update();
    }

    public void Invoke()
    {
        if (IsClaimable())
        {
            int coins = GetRewardCoins();

            // Single-coin rewards use different NotifyCoinIncome timing values from larger
            // rewards.
            if (coins > 1)
            {
                Game.Instance.NotifyCoinIncome(coins, 1.2f, 0.3f);
            }
            else
            {
                Game.Instance.NotifyCoinIncome(coins, 1.45f, 0.1f);
            }

            CoinUIZoomer coinZoom = Game.Instance.GameUI.CoinUIZoomer;
            if (coinZoom != null)
            {
                coinZoom.AddInstance(
                    TXT_ButtonCue.transform,
                    Game.Instance.GameUI.TXT_Coins.transform,
                    0.0f,
                    1.5f,
                    coins);
            }

            if (Task != null)
            {
                // Only one claim is counted per payout, even though the payout covers every
                // unclaimed repeat.
                ++Task.ClaimedCount;
            }

            SetActive(false);
        }
        else if (Task != null && Task.UnclaimedCount <= 0)
        {
            // With nothing to claim, the task dialog runs. A positive response counts a
            // completion, and the row then hides unless that completion made it claimable.
            Task.BeginDlg((bool response) =>
            {
                UnityEngine.Debug.Log("Did task, response: " + response);
                if (response)
                {
                    ++Task.CompleteCount;

                    if (!IsClaimable())
                    {
                        SetActive(false);
                    }
                    else
                    {
                        UpdateLabel();
                    }
                }
            });
        }
    }

    public void Update()
    {
        if (IsActive && Timer > 0)
        {
            TimeSpan remainingTime = RemainingTime;
            // Timed rows hide themselves once the countdown reaches zero.
            SetActive(remainingTime > TimeSpan.Zero);

            TXT_Timer.text = UIGEarth.StringifyTime(remainingTime, UIGEarth.TimeFormat.SmallSecondsPlus);
        }

        if (!IsActive)
        {
            float t = TimeSinceHide;
            if (t > 0.3f)
            {
                gameObject.SetActive(false);
            }
            else if (element != null)
            {
                // The preferred height eases from flexibleHeight down to 0 over 0.3 seconds, so
                // the layout closes the gap gradually.
                element.preferredHeight = Mathf.Lerp(
                    0.0f,
                    element.flexibleHeight,
                    Easing.PowerInOut(1.0f, 0.0f, 3.0f, Mathf.InverseLerp(0.0f, 0.3f, t)));
            }
        }
        else
        {
            if (element != null)
            {
                element.preferredHeight = element.flexibleHeight;
            }
        }
    }

    public void ShowToLevel(int level)
    {
        // Task must be set. Coin rows are measured by claims and other rows by completions, so
        // level 3 with 2 claims keeps a coin row shown.
        int taskLevel = Coins > 0 ? Task.ClaimedCount : Task.CompleteCount;
        SetActive(taskLevel < level);
    }

    public void SetActive(bool enabled)
    {
        if (enabled == IsActive)
        {
            return;
        }

        // hideTime is stamped only when hiding an active object, which then stays active for the
        // 0.3 second shrink. Hiding an inactive row leaves it off.
        hideTime = !enabled && gameObject.activeSelf
            ? Time.time
            : -1.0f;

        gameObject.SetActive(enabled || TimeSinceHide < 0.3f);
    }

    private int GetRewardCoins()
    {
        // Coins 50 with 3 unclaimed repeats pays 150. With no task, or none unclaimed, it pays
        // Coins once.
        int repeats = Task != null ? Task.UnclaimedCount : 1;
        return Coins * Mathf.Max(1, repeats);
    }

    private bool IsClaimable()
    {
        // A row is claimable when Coins is above 0 and, if it has a task, at least one repeat is
        // unclaimed.
        return (Task == null || Task.UnclaimedCount > 0) && Coins > 0;
    }

    private void UpdateLabel()
    {
        int coins = GetRewardCoins();

        if (TXT_Reward != null)
        {
            TXT_Reward.gameObject.SetActive(coins > 0);
            TXT_Reward.text = "+" + coins + " coins!";
        }

        if (TXT_ButtonCue != null)
        {
            // Claimable rows read CLAIM when a reward label exists, and otherwise the amount, such
            // as 150 COINS. Rows that are not claimable restore the scene's cue text.
            TXT_ButtonCue.text = !IsClaimable()
                ? buttonCueTxt
                : TXT_Reward != null ? "CLAIM" : coins + " COINS";
        }
    }
}
