/*
 * Central singleton component that owns the player's biomass and coin balances, the ordered array
 * of stages with a parallel array of saved stage metas, and the zoom position between stages.
 * Stage changes store an integer target whose sign doubles as a flag for eased zooming, and
 * UpdateCamera moves a fractional stage id toward it each frame while blending the camera settings
 * of neighbouring stages. Each Update measures wall-clock time since UpdateTime and, through
 * NotifyTimePassed, replays tower shots and pod drops in half-hour chunks to credit income,
 * offering a collection dialog after long absences. The static Serialize both writes and reads a
 * save through GameMeta, and a read ends with LoadFromMeta so stages, gifts and balances are
 * rebuilt after every subsystem is loaded. Scripted routines query state through GetValue and
 * drive dialogue and tap hints through InvokeCommand and GetIsComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// With this attribute Unity also calls Awake and Update in the editor, so stage setup and the time
/// simulation below can run outside play mode too.
/// </summary>
[ExecuteInEditMode]
public class Game : MonoBehaviour, IValueContainer, IExecutionContext
{
    /// <summary>
    /// Current save format. Serialize writes the device name and channel id only when the
    /// serializer's version is at least this value, and GetGameMeta stamps it into snapshots.
    /// </summary>
    public const int SerialVersion = 15;
    /// <summary>
    /// Balances live in animated fields; income and spending write their Value directly, while
    /// Update advances each field by the frame time.
    /// </summary>
    public AnimatedField BioMassField;
    public AnimatedField CoinsField;

    public double BioMass { get => BioMassField.Value; }
    public double Coins { get => CoinsField.Value; }

    public Stage[] Stages;

    /// <summary>
    /// Indexed in parallel with Stages: entry i is the saved tower layout of stage i. Awake sizes
    /// it, LoadFromMeta replaces and pads it, NotifySlotChanged refreshes single entries, and the
    /// offline simulation reads tower shot timings from it.
    /// </summary>
    public StageMeta[] StageMetas;

    /// <summary>
    /// Fractional stage positions: stageId is where the camera currently is (1.5 is halfway between
    /// stages 1 and 2 by size), and oldStageId is where the current eased zoom started.
    /// </summary>
    float oldStageId;
    float stageId;

    /// <summary>
    /// Assigned in the constructor rather than in Awake, so Instance is set as soon as the
    /// component object is created.
    /// </summary>
    static Game instance;
    /// <summary>
    /// Frames seen by Update; it requests one resource on the 8th frame and another on the 16th,
    /// and after that it only counts.
    /// </summary>
    int fcount;

    public TowerReveal TowerRevealPrefab;
    public Reveal_TowerUnlocked UnlockDemoPrefab;
    public Reveal_GiftUnlocked RevealGiftPrefab;
    public IncomeZoomer IncomeAnimator;
    public CoinShowAnim CoinShowAnimator;
    public Transform BioMassPrefab;
    public Transform CoinPrefab;
    public GoldenTurretGift GiftPrefab;
    public Transform[] EarthPivots;

    /// <summary>
    /// Raised by SetStage with the stage shown before and after the change; the two can be the same
    /// object.
    /// </summary>
    public System.Action<Stage, Stage> OnStageChange;

    public WindZoom WindZoom;
    public GameStats Stats;

    public UIGame GameUI;
    public UIStats CommandHub;
    public UISTowers Shop;
    public UIShop Upgrades;
    public UISInApp InAppShop;
    public PurchaseManager Purchases;
    public TaskManager TaskManager;
    public Tutorial Tutorial;
    public Coordinator Coordinator;

    public AsteroidBonus AsteroidBonus;
    public UIArtilleryBar ArtilleryBar;

    public CameraManager CameraManager;

    public DLG_MessageBox MessageBox;
    public DialogBox DLG_NoCollection;
    public DLG_IdleIncome DLG_Collection;
    public DialogBox DLG_100Reward;
    public DLG_ConfirmTxt DLG_CoinPurchase;

    public Shader BoostedShader;
    public Shader GoldenShader;

    public TaskItem MoreTask;
    public TaskItem ReviewTask;
    public TaskItem TwitterTask;
    public TaskItem FacebookTask;
    public TaskItem AdTask_DoubleIncome;

    public Persistence Persistence;

    public AudioSourceRandomizer Sound_ZoomIn;
    public AudioSourceRandomizer Sound_ZoomOut;
    public AudioSourceRandomizer Sound_ZoomSmall;

    /// <summary>
    /// Incremented once per Update; nothing in this class resets it.
    /// </summary>
    public int UpdatesSinceSave;

    public static bool EnableForceTouch { get { return false; } }

    [System.Serializable]
    public class RemoteSettingData
    {
        /// <summary>
        /// Off is an alias of None, both zero. SetActivation compares these by order: any value
        /// from Passive up shows a store action, and only Incentivised attaches a coin reward.
        /// </summary>
        public enum States
        {
            None,
            Passive,
            Incentivised,
            AskAndBuy,
            Off = None,
        };
        public States ReviewNPI;
        public States MoreGamesNPI;
        public States FacebookNPI;
        public States TwitterNPI;
        public States StarterPackNPI;
        /// <summary>
        /// Level thresholds read from the remote keys Walter0 to Walter9; UpdateRareNotifications
        /// counts how many of them the player's combined restart and tower level exceeds.
        /// </summary>
        public int[] WalterLevels = new int[0];
    }
    public RemoteSettingData RemoteSetting;

    public Transform HandPrefab;

    /// <summary>
    /// Returns -1 whenever a stage override is registered. Otherwise it decodes targetStageId,
    /// whose negative form means eased zooming is off: -3 decodes to 2, and the initial -1 decodes
    /// to 0.
    /// </summary>
    public int StageId
    {
        get
        {
            if (stageOverrides.Count > 0)
                return -1;

            return targetStageId < 0 ? -targetStageId - 1 : targetStageId;
        }
    }
    /// <summary>
    /// The most recently registered override wins over the normal stage selection.
    /// </summary>
    public Stage Stage
    {
        get
        {
            if (stageOverrides.Count > 0)
                return stageOverrides[stageOverrides.Count - 1];

            var sid = StageId;
            return sid >= 0 ? Stages[sid] : null;
        }
    }

    public Game()
    {
        instance = this;
    }
    /// <summary>
    /// Stages pushed by RegisterStageOverride. While the list is non-empty they replace the indexed
    /// stage in Stage, make StageId -1 and give UpdateCamera its camera settings.
    /// </summary>
    List<Stage> stageOverrides = new List<Stage>();

    /// <summary>
    /// Integer stage the camera eases toward, stored as -id-1 while easing is disabled (see
    /// SetStageIdLerpEnable). It starts at -1, which is stage 0 with easing off.
    /// </summary>
    int targetStageId = -1;
    /// <summary>
    /// Read cyclically by NotifyGiftOpened at index TotalGiftsOpened modulo its length: a '0' picks
    /// a tower type that is already golden, and any other character picks one that is not yet
    /// golden.
    /// </summary>
    public string GiftPattern = "1101010010";

    public float GetStageSoftId()
    {
        return stageId;
    }
    public float ProductionFactor
    {
        get { return GetProductionFactor(System.DateTime.UtcNow); }
    }

    /// <summary>
    /// Multiplies the stats factor for the given moment by the purchase factor, with a further 1.2
    /// while an advertisement banner is visible; for example, 2 and 1.5 give 3, or 3.6 with the
    /// banner. Taking the time as a parameter lets NotifyTimePassed evaluate past half-hour chunks.
    /// </summary>
    public float GetProductionFactor(DateTime time)
    {
        var factor = Stats.GetProductionFactor(time) * Purchases.GetProductionFactor();

        var sc = Scene.Instance;
        if (sc != null && sc.Advertisements.BannerVisible)
        {
            factor *= 1.2f;
        }

        return factor;
    }

    public UIGEarth EarthUI { get { return GameUI.EarthUI; } }

    public static Game Instance { get { return instance; } }

    /// <summary>
    /// UpdateTime stays at MinValue until a fresh start or a loaded save sets it.
    /// </summary>
    public bool IsLoaded()
    {
        return UpdateTime != System.DateTime.MinValue;
    }

    public DateTime UpdateTime = DateTime.MinValue;
    /// <summary>
    /// True when the device clock reads earlier than the last recorded update, as after the clock
    /// is set back. Update clears it after half an hour of active play, and spending money clears
    /// it at once.
    /// </summary>
    public bool IsTimeCheated
    {
        get { return DateTime.UtcNow < UpdateTime; }
    }

    /// <summary>
    /// Builds StageMetas empty at the stage count and initialises every stage before any stage is
    /// selected.
    /// </summary>
    public void Awake()
    {
        this.StageMetas = new StageMeta[this.Stages.Length];
        for (int i = 0; i < Stages.Length; i++)
        {
            this.Stages[i].Initialise();
        }

        // Picks the first active stage, scanning only up to the second-to-last index. If none is
        // found, targetStageId ends at Length-1 with s null, and SetStage(null) then stores -1,
        // which means stage 0 with easing off.
        Stage s = null;
        this.targetStageId = 0;
        for (; targetStageId < Stages.Length - 1; targetStageId++)
        {
            if (Stages[targetStageId].gameObject.activeSelf)
            {
                s = Stages[targetStageId];
                break;
            }
        }

        // Aligning all three positions before SetStage makes start-up a jump rather than an eased
        // zoom, and no zoom sound plays when the found stage equals the current position.
        this.stageId = this.oldStageId = this.targetStageId;
        this.SetStage(s);
    }

    public void NotifyGameFreshStart()
    {
        this.UpdateTime = System.DateTime.UtcNow;
    }

    /// <summary>
    /// A new game sets UpdateTime to now so no offline time is credited; a load keeps the
    /// UpdateTime restored from the save.
    /// </summary>
    public void NotifyGameStart(bool isLoad)
    {
        if (!isLoad)
            this.NotifyGameFreshStart();

        if (this.Coordinator != null)
            this.Coordinator.NotifyGameStart();
    }

    public void ShowMessage(string title, string msg)
    {
        this.MessageBox.Show(title, msg);
    }

    /// <summary>
    /// Snapshot of the balances and timing without stage metas; Serialize builds the full meta
    /// itself.
    /// </summary>
    public GameMeta GetGameMeta()
    {
        return new GameMeta()
        {
            DeviceName = SystemInfo.deviceModel,
            SerialVersion = Game.SerialVersion,

            ChannelId = Persistence.ChannelId,

            Biomass = BioMassField.Value,
            Coins = CoinsField.Value,
            UpdateTime = UpdateTime,
            PlayTime = Stats.ActiveGameTime,
        };
    }

    public void LoadFromMeta(GameMeta gameMeta)
    {
        this.BioMassField.Value = gameMeta.Biomass;
        this.CoinsField.Value = gameMeta.Coins;
        this.StageMetas = gameMeta.StageMetas;
        this.UpdateTime = gameMeta.UpdateTime;
        // StageMetas is resized to the current stages, so stages the save lacks start empty.
        if (this.StageMetas.Length != this.Stages.Length)
        {
            var resized = new StageMeta[this.Stages.Length];
            this.StageMetas.CopyTo(resized, 0);
            this.StageMetas = resized;
        }

        for (int i = 0; i < gameMeta.StageMetas.Length; i++)
        {
            this.StageMetas[i] = gameMeta.StageMetas[i];
        }

        // Each stage rebuilds its towers from its entry.
        for (int i = 0; i < StageMetas.Length; i++)
        {
            var s = this.Stages[i];
            var m = StageMetas[i];
            s.RestoreMeta(m);
        }

        // Measured against the restored UpdateTime, before Update's simulation moves it forward.
        var timeAway = DateTime.UtcNow - UpdateTime;
        Analytics.CustomEvent("Resume", new Dictionary<string, object> { { "duration_h", timeAway.TotalHours }, { "level", this.Stats.CumulativeTowerLevel } });

        this.BioMassField.Set();
        this.CoinsField.Set();

        // Gift slots depend on restored stats and towers, so they are recomputed last.
        this.UpdateGifts();
    }

    /// <summary>
    /// Clears the towers in every stage's meta and rebuilds each stage from it, then restores the
    /// opening balances: biomass is set to 1000, and 30 coins are added on top of the current coins
    /// (delay -1 means no animated modifier). Unlike RestartGame, it also resets the tutorial and
    /// prunes dialog boxes, and it does not touch gifts.
    /// </summary>
    public void FactoryResetGame()
    {
        for (int i = 0; i < Stages.Length; i++)
        {
            var meta = this.StageMetas[i];
            meta.Towers = new StageMeta.TowerMeta[0];
            this.StageMetas[i] = meta;
            var s = this.Stages[i];
            s.RestoreMeta(meta);
        }

        this.BioMassField.Value = 1000;
        this.BioMassField.Set();

        this.NotifyCoinIncome(30, -1, 0.5f);

        this.Stats.NotifyRestart();
        this.Shop.RequireItems(-1);
        for(int i=0;i<Shop.AllTowerTypes.Length;i++)
        {
            Shop.AllTowerTypes[i].BuyCountBio = 0;
            Shop.AllTowerTypes[i].BuyCountCoin = 0;
        }
        SetStage(0);
        Stages[0].BoxDropper.Drop.SetTimeN(0.8f);

        this.Tutorial.ResetToFactory();
        DialogBox.PruneDLGBoxes();
    }

    /// <summary>
    /// Same reset as FactoryResetGame but keeps the tutorial. The reward dialog shows when
    /// RestartCount equals exactly 100 after Stats.NotifyRestart, and gifts are recomputed for the
    /// new run.
    /// </summary>
    public void RestartGame()
    {
        for (int i = 0; i < Stages.Length; i++)
        {
            var meta = this.StageMetas[i];
            meta.Towers = new StageMeta.TowerMeta[0];
            this.StageMetas[i] = meta;
            var s = this.Stages[i];
            s.RestoreMeta(meta);
        }

        this.BioMassField.Value = 1000;
        this.BioMassField.Set();

        this.NotifyCoinIncome(30, -1, 0.5f);

        this.Stats.NotifyRestart();
        this.Shop.RequireItems(-1);
        for (int i = 0; i < Shop.AllTowerTypes.Length; i++)
        {
            Shop.AllTowerTypes[i].BuyCountBio = 0;
            Shop.AllTowerTypes[i].BuyCountCoin = 0;
        }
        SetStage(0);
        Stages[0].BoxDropper.Drop.SetTimeN(0.8f);

        if (this.Stats.RestartCount == 100)
        {
            this.DLG_100Reward.Show();
        }
        this.UpdateGifts();
    }

    /// <summary>
    /// Highest stage index holding at least one tower, or 0 if none do; for example, towers only in
    /// stages 0 and 1 give 1. Zoom and stage selection are clamped to this value.
    /// </summary>
    public int GetUnlockedStageId()
    {
        int sid;
        for (sid = Stages.Length - 1; sid > 0; sid--)
        {
            if (Stages[sid].Towers.Count > 0)
                break;
        }

        return sid;
    }

    /// <summary>
    /// Maps a fractional stage id to a camera size by interpolating between neighbouring stage
    /// sizes. The index is clamped to Length-2 so isid+1 exists, and the unclamped lerp
    /// extrapolates past the ends; with sizes 1, 4 and 10, an id of 1.5 gives 7.
    /// </summary>
    float GetStageSize(float sid)
    {
        var isid = Mathf.Clamp(Mathf.FloorToInt(sid), 0, this.Stages.Length - 2);
        return Mathf.LerpUnclamped(Stages[isid].Size, Stages[isid + 1].Size, sid - isid);
    }

    /// <summary>
    /// Inverse of GetStageSize: scans down from the second-to-last stage for the first size below
    /// the target and interpolates from there, stopping at 0. With sizes 1, 4 and 10, a size of 7
    /// finds stage 1 (4 &lt; 7) and returns 1 + (7-4)/(10-4) = 1.5. The bracket is correct only
    /// when sizes grow with the index.
    /// </summary>
    float GetStageId(float size)
    {
        int sid;
        for (sid = Stages.Length - 2; sid > 0; sid--)
        {
            if (Stages[sid].Size < size)
                break;
        }

        return sid + Mathf2.UnlerpUnclamped(Stages[sid].Size, Stages[sid + 1].Size, size);
    }
    
    /// <summary>
    /// Advances the eased zoom, then configures the main camera and stage visibility for the
    /// resulting size, and finally updates the wind effect.
    /// </summary>
    public void UpdateCamera()
    {
        var size = GetStageSize(stageId);
        // Easing runs only while targetStageId is non-negative and differs from the start point.
        // Progress is measured in size space, converted back to linear time through the inverse
        // easing curve, advanced at 2 per second (0.1 with Left Shift held), and eased again, so a
        // full transition takes about half a second. The new size is then turned back into a
        // fractional stageId.
        if (targetStageId >= 0 && targetStageId != oldStageId)
        {
            var t = Mathf.InverseLerp(GetStageSize(oldStageId), GetStageSize(targetStageId), GetStageSize(stageId));
            t = Easing.LerpFromPowerInOut(t, 3);
            t = Mathf.MoveTowards(t, 1, Time.deltaTime * (Input.GetKey(KeyCode.LeftShift) ? 0.1f : 2));
            t = Easing.PowerInOut(0, 1, 3, t);
            size = Mathf.Lerp(GetStageSize(oldStageId), GetStageSize(targetStageId), t);
            this.stageId = GetStageId(size);
        }

        this.CameraManager.UpdateCameraEnableds();
        if (this.CameraManager.MainCamera.isActiveAndEnabled)
        {
            // Horizontal spread is approximated as vertical FOV times aspect ratio; above 22 the
            // display is treated as a phone, which keeps stage transition objects visible.
            var effectiveFOV = this.CameraManager.MainCamera.fieldOfView * this.CameraManager.MainCamera.pixelWidth / this.CameraManager.MainCamera.pixelHeight;
            bool isPhoneDisplay = effectiveFOV > 22;

            // With an override registered, only that stage's camera is used and stage visibility
            // is left unchanged.
            var stage = stageOverrides.Count > 0 ? this.Stage : null;
            var cs = new CameraManager.CameraSummation();
            if (stage != null)
            {
                cs = CameraManager.CameraSummation.Aggregate(cs, stage.Camera.Camera, 1);
            }
            else
            {
                // Without overrides, the fractional id is clamped to the unlocked range and
                // rounded so exactly one stage is active. That stage is scaled by its own size
                // over the current size, so it appears to shrink as the view zooms out, and its
                // transition object shows below 0.9 scale or on phones.
                var umsid = GetUnlockedStageId();
                var fsid = Mathf.Clamp(GetStageId(size), 0, umsid);
                var isid = Mathf.RoundToInt(fsid);
                for (int i = 0; i < this.Stages.Length; i++)
                {
                    var s = this.Stages[i];
                    var f = s.Size / size;
                    s.gameObject.SetActive(i == isid);
                    if (i == isid)
                    {
                        s.World.localScale = Vector3.one * f;
                        if (s.Transition != null)
                        {
                            s.Transition.gameObject.SetActive(f < 0.9f || isPhoneDisplay);
                        }
                    }

                    // Camera settings blend with triangular weights around the fractional id: at
                    // 1.25, stage 1 weighs 0.75, stage 2 weighs 0.25 and the rest weigh 0.
                    var w = Mathf.Clamp01(1 - Mathf.Abs(fsid - i));
                    if (w > 0)
                    {
                        cs = CameraManager.CameraSummation.Aggregate(cs, s.Camera.Camera, w);
                    }
                }
            }
            cs.Apply(this.CameraManager.MainCamera);
            this.CameraManager.PushModifications();
            this.CameraManager.SetClearColour(cs.BackgroundColor);

            this.CameraManager.UpdateBounds();
        }

        // The trail lags the head by 0.07 stage, and all wind mesh positions are in stage units
        // times 6.
        var tgsid = GetStageId(size);
        var tgsidTrail = GetStageId(size) + 0.070f;

        // Wind is shown only while easing is enabled, and its scale grows by 0.3 of the base for
        // each whole stage passed: 0.2 at stage 0 and 0.32 at stage 2.
        this.WindZoom.gameObject.SetActive(targetStageId >= 0);
        if (this.WindZoom.gameObject.activeInHierarchy)
        {
            this.WindZoom.transform.localScale = Vector3.one * (1 + Mathf.FloorToInt(this.stageId) * 0.3f) * 0.2f;
            this.WindZoom.UpdateMesh(tgsid * 6, tgsidTrail * 6, (Mathf.Floor(tgsid) + 0.070f) * 6, Mathf.Ceil(tgsid) * 6);
        }
    }

    /// <summary>
    /// Per-frame driver: simulates elapsed time, animates balances, tracks active time and spreads
    /// periodic UI refreshes over different frames.
    /// </summary>
    public void Update()
    {
        UpdatesSinceSave++;

        fcount++;
        if (fcount == 8)
            SR_EarthGlobe.Require();
        if (fcount == 16)
            SR_MenuAnimation.Require();

        var lastUpdateTime = UpdateTime;
        var currentTime = DateTime.UtcNow;
        var timePassed = currentTime - UpdateTime;
        // A gap over 10 s counts as idle time, and the simulation then includes the active stage;
        // shorter gaps exclude it. Gaps over 60 s, once the best tower level is at least 2, open
        // either the collection dialog with the biomass and coins just gained or the
        // empty-collection dialog.
        if (timePassed.TotalSeconds > 10)
        {
            var biomassStart = BioMass;
            var coinsStart = Coins;
            NotifyTimePassed(true);

            if (timePassed.TotalSeconds > 60)
            {
                if (Stats.MaxTowerLevel >= 2)
                {
                    var dBm = (float)(BioMass - biomassStart);
                    var dCoins = (float)(Coins - coinsStart);

                    if (dBm > 0)
                    {

                        // Calendar days come from the DayOfYear difference, floored at 0, so an
                        // absence across a new year counts as 0 days.
                        var daysPassed = Mathf.Max(0, currentTime.DayOfYear - lastUpdateTime.DayOfYear);

                        DLG_Collection.Initialise(dBm, dCoins, daysPassed);
                        DLG_Collection.Show();
                    }
                    else
                    {
                        this.DLG_NoCollection.Show();
                    }
                }
            }
        }
        else
        {
            NotifyTimePassed(false);
        }

        BioMassField.Update(Time.deltaTime);
        CoinsField.Update(Time.deltaTime);
        // Active time is tagged while the clock is behind; after half an hour of such time, the
        // cheat state is cleared by moving UpdateTime to now.
        Stats.NotifyActiveTime(TimeSpan.FromSeconds(Time.deltaTime), IsTimeCheated);
        if (Stats.ActiveTimeSinceCheat > TimeSpan.FromHours(0.5f) && IsTimeCheated)
        {
            ResetTimeCheated();
        }

        // Rare notifications refresh every 130 frames. The four notification icons each refresh
        // every 70 frames at offsets 39, 49, 59 and 69, so no two share a frame.
        if (Time.frameCount % 130 == 4)
        {
            UpdateRareNotifications();
        }

        if (Time.frameCount % 70 == 39)
        {
            this.CommandHub.UpdateNotificationIcon();
        }
        if (Time.frameCount % 70 == 49)
        {
            this.Shop.UpdateNotificationIcon();
        }
        if (Time.frameCount % 70 == 59)
        {
            this.Upgrades.UpdateNotificationIcon();
        }
        if (Time.frameCount % 70 == 69)
        {
            this.InAppShop.UpdateNotificationIcon();
        }
    }

    /// <summary>
    /// Counts towers of the type given by a global tower id (see GetTowerType) across every stage.
    /// </summary>
    public int GetTowerCount(int towerId)
    {
        var type = this.GetTowerType(towerId);
        int count = 0;
        for (int j = 0; j < this.Stages.Length; j++)
        {
            var s = this.Stages[j];
            for (int i = 0; i < s.Towers.Count; i++)
            {
                var tower = s.Towers[i];
                if (tower != null && tower.Type == type)
                    count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Moving UpdateTime to now ends IsTimeCheated and drops any pending offline time.
    /// </summary>
    public void ResetTimeCheated()
    {
        this.UpdateTime = System.DateTime.UtcNow;
    }

    /// <summary>
    /// Credits daily coins and replays elapsed production; idle false skips the active stage.
    /// </summary>
    public void NotifyTimePassed(bool idle)
    {
        var now = System.DateTime.UtcNow;
        // Daily coins use the DayOfYear difference against the old UpdateTime; since UpdateTime is
        // moved to now below, later calls on the same day add 0.
        this.NotifyCoinIncome(Mathf.Max(0, now.DayOfYear - this.UpdateTime.DayOfYear) * this.Stats.DailyCoins);

        var timePassed = now - this.UpdateTime;
        var maxSecondsToCollect = TimeSpan.FromSeconds(Stats.MaxCollectionTime);
        // A clock set back yields a negative span, which is replaced by one frame's time; long
        // absences are capped at MaxCollectionTime.
        if (timePassed < TimeSpan.Zero)
            timePassed = TimeSpan.FromSeconds(Time.deltaTime);

        if (timePassed > maxSecondsToCollect)
            timePassed = maxSecondsToCollect;

        // UpdateTime only moves forward, so a clock set back keeps IsTimeCheated true.
        if (now > this.UpdateTime)
            this.UpdateTime = now;

        // The elapsed span is replayed in game-time seconds ending at Time.time, in half-hour
        // chunks that each use the production factor of that real moment. Any positive span,
        // however short, yields one chunk; a zero span yields none.
        var simA = Time.time - (float)timePassed.TotalSeconds;
        var simB = Time.time;
        for (float t = 0; t < timePassed.TotalHours; t += 0.5f)
        {
            var ts = TimeSpan.FromHours(t);
            var te = TimeSpan.FromHours(t + 0.5f);
            var ss = simA + (float)ts.TotalSeconds;
            var se = simA + (float)te.TotalSeconds;
            se = Mathf.Min(simB, se);

            var factor = this.GetProductionFactor(now - timePassed + ts);

            for (int i = 0; i < Stages.Length; i++)
            {
                var stage = Stages[i];
                if (!idle && stage == this.Stage)
                    // we don't include the active stage here
                    continue;

                // The stage component is disabled during stepping, and its previous enabled state
                // is restored afterwards.
                var e = stage.enabled;
                stage.enabled = false;

                var ps = ss;
                float ne;
                // At most 20 sub-steps per chunk. Each ends at the chunk end or, when the stage
                // has a free slot, at the next pod drop, so drops happen at their own times; time
                // left after the 20th sub-step is not stepped.
                for (int k = 0; k < 20 && ps < se; ps = ne, k++)
                {
                    ne = se;
                    if (stage.BoxDropper != null && stage.GetAvailableSlot() != null)
                    {
                        ne = Mathf.Min(ne, ps + stage.BoxDropper.GetTimeTillDrop());
                    }

                    if (stage.BoxDropper != null)
                        stage.BoxDropper.Step(TimeSpan.FromSeconds(ne - ps));

                    // Stages beyond the meta array simulate no tower shots.
                    var m = i < StageMetas.Length ? StageMetas[i] : default(StageMeta);
                    if (m.Towers != null)
                    {
                        foreach (var tm in m.Towers)
                        {
                            // Entries that test false or have a zero interval are skipped; a zero
                            // interval would divide by zero below.
                            if (!tm || tm.Interval == 0)
                                continue;

                            // Shots are counted as floored multiples of Interval after Offset:
                            // Interval 2, Offset 0.5 and a window of 10 to 15 give floor(4.75) = 4
                            // and floor(7.25) = 7, so three shots.
                            var iss = FloorToLong((ps - tm.Offset) / tm.Interval);
                            var ise = FloorToLong((ne - tm.Offset) / tm.Interval);

                            if (ise < iss)
                            {
                                throw new Exception("Shoot is going backwards with " + ps + " to " + ne + ": " + iss + ">" + ise);
                            }

                            // More than 10 shots, or a tower with no grunt types, is credited with
                            // the average income per shot. Otherwise each shot picks a grunt by
                            // chance and adds its income; both paths are scaled by the chunk's
                            // factor.
                            if (ise - iss > 10 || tm.Type.GruntTypes.Length == 0)
                            {
                                var iInc = (ise - iss) * stage.GetAverageIncomePerShot(tm) * factor;
                                this.NotifyBioMassIncome(iInc);
                            }
                            else
                            {
                                for (; iss < ise; iss++)
                                {
                                    var grunt = Stage.SelectChance(tm.Type.GruntTypes);
                                    if (grunt == null)
                                        Debug.LogError("Unable to find grunt for " + tm);
                                    var iInc = grunt.Income * factor;
                                    this.NotifyBioMassIncome(iInc);
                                }
                            }
                        }
                    }

                    if (ne < ps)
                    {
                        Debug.LogError("Times were negative!");
                        break;
                    }
                }

                stage.enabled = e;
            }
        }
    }

    /// <summary>
    /// Adds income to the balance and the lifetime total. A delay of 0 or more also adds an
    /// animated modifier; the default -1 adds none.
    /// </summary>
    public void NotifyBioMassIncome(double income, float delay=-1, float duration=0.5f)
    {
        this.BioMassField.Value += income;
        Stats.TotalBiomass += income;

        if (delay >= 0)
        {
            BioMassField.CreateModifier(income, delay, duration);
        }
    }

    public void NotifyCoinIncome(double income, float delay = -1, float duration = 0.5f)
    {
        this.CoinsField.Value += income;
        Stats.TotalCoins += income;

        if (delay >= 0)
            CoinsField.CreateModifier(income, delay, duration);
    }

    /// <summary>
    /// Spending lowers only the balance; the lifetime totals are untouched.
    /// </summary>
    public void NotifyBioMassConsume(double cost)
    {
        this.BioMassField.Value -= cost;
    }

    public void NotifyCoinConsume(double cost)
    {
        this.CoinsField.Value -= cost;
    }

    /// <summary>
    /// Grants one coin on exactly the 6th pod. From the 12th pod on, the chance is 1 in 100, or 1
    /// in 50 while the player holds fewer than 2 coins.
    /// </summary>
    public void NotifyPodOpened(TowerBox box)
    {
        Scene.Instance.TimeQuality.Require(0, 0.5f);
        this.Stats.NotifyPodOpened();

        if (Stats.TotalPodsOpened == 6 || (Stats.TotalPodsOpened >= 12 && UnityEngine.Random.Range(0, Coins < 2 ? 50 : 100) == 0))
        {
            NotifyCoinIncome(1, -1, 0.5f);
            NotifyCoin(box.transform.position, 0.1f);
        }
    }

    /// <summary>
    /// Recomputes how many gift pods should exist: three per restart after the first, plus one for
    /// every 6 tower levels up to three, plus one per purchased upgrade. For example, RestartCount
    /// 2, GameTowerLevel 8 and no upgrades give 3 + 2 = 5; with 4 opened, 1 remains.
    /// </summary>
    public void UpdateGifts()
    {
        try
        {
            var totalGiftsEligible = (Stats.RestartCount - 1) * 3 + Mathf.Min((Stats.GameTowerLevel / 6) + 1, 3) + Stats.IAPUpgradeCount;
            var left = Mathf.Max(0, totalGiftsEligible - Stats.TotalGiftsOpened);
            var remainingSlots = left;
            // Only stages 0 to 2 hold gifts. Stages that already show a gift use up a slot first,
            // and the remaining slots go to gift-less stages from the highest unlocked one down.
            var unlockedStageId = Mathf.Min(GetUnlockedStageId(), 2);
            for (int i = unlockedStageId; i >= 0; i--)
            {
                if (Stages[i].Gifts != null && Stages[i].Gifts.Count > 0)
                    remainingSlots--;
            }

            for (int i = unlockedStageId; i >= 0; i--)
            {
                if (remainingSlots <= 0)
                    break;

                if (Stages[i].Gifts != null && Stages[i].Gifts.Count > 0)
                    continue;

                Stages[i].RequireGift();
                remainingSlots--;
            }
        }
        catch
        {

        }
    }

    /// <summary>
    /// The pattern character, read before the count increments, decides whether the gift targets a
    /// not-yet-golden type (weight argument 5) or an already golden one; after 12 gifts, index 2 is
    /// used, which is '0'. With no candidates, any type is chosen. A chosen non-golden type becomes
    /// Unlocked, and tower sheens refresh a second later; isGiven tells the reveal whether the type
    /// was golden before.
    /// </summary>
    public void NotifyGiftOpened(GoldenTurretGift gift)
    {
        var result = GiftPattern[this.Stats.TotalGiftsOpened % GiftPattern.Length] == '0' ? false : true;
        this.Stats.NotifyGiftOpened();

        var candidates = new List<TowerType>();
        for (int i = 0; i < this.Shop.AllTowerTypes.Length; i++)
        {
            bool isGolden = Shop.AllTowerTypes[i].GoldenState != TowerType.GoldenStates.None;

            if (result ? !isGolden : isGolden)
            {
                candidates.Add(Shop.AllTowerTypes[i]);
            }
        }
        var type = candidates.Count == 0 ? this.Shop.AllTowerTypes.SelectRandom(int.MaxValue) : candidates.SelectRandom(result ? 5 : int.MaxValue);

        var isGiven = type.GoldenState != TowerType.GoldenStates.None;

        if (type.GoldenState == TowerType.GoldenStates.None)
        {
            type.GoldenState = TowerType.GoldenStates.Unlocked;
            StartCoroutine(_UpdateGoldStates(type));
        }

        var reveal = this.RevealGiftPrefab.Instantiate(this.RevealGiftPrefab.transform.parent, true);
        reveal.Initialize(gift, type, isGiven);
    }

    /// <summary>
    /// Delays the sheen refresh by one second after the gift reveal is created.
    /// </summary>
    public IEnumerator _UpdateGoldStates(TowerType type)
    {
        yield return new WaitForSeconds(1);
        UpdateGoldStates(type);
    }

    /// <summary>
    /// Refreshes the sheen on every tower of every stage, skipping null stages and towers.
    /// </summary>
    public void UpdateGoldStates(TowerType type)
    {
        for (int i = 0; i < this.Stages.Length; i++)
        {
            var s = this.Stages[i];
            if (s == null)
                continue;

            for (int j = 0; j < s.Towers.Count; j++)
            {
                var tower = s.Towers[j];
                if (tower == null)
                    continue;

                tower.UpdateSheen(false);
            }
        }
    }

    /// <summary>
    /// Spawns a coin under this object at the world position and hands it to the coin animator with
    /// the given delay.
    /// </summary>
    public void NotifyCoin(Vector3 position, float delay = 0)
    {
        var c = this.CoinPrefab.Instantiate(base.transform, true);
        c.transform.position = position;

        this.CoinShowAnimator.AddItem(c, delay);
    }

    /// <summary>
    /// Global tower ids number the tower types of stages 0 to 2 in order: if stage 0 has 5 types,
    /// id 6 is stage 1's second type. Ids beyond them return null.
    /// </summary>
    public TowerType GetTowerType(int towerId)
    {
        for (int i = 0; i < 3; i++)
        {
            var s = this.Stages[i];
            for (int j = 0; j < s.TowerTypes.Length; j++)
            {
                if (towerId-- <= 0)
                {
                    return s.TowerTypes[j];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Inverse of GetTowerType. A tower whose type is not found gets numForeTowers + Level - 1 if
    /// it is a black hole, and -1 otherwise; a null tower also gives -1.
    /// </summary>
    public int GetTowerId(Tower tower)
    {
        int numForeTowers = 0;
        if (tower != null)
        {
            for (int i = 0; i < 3; i++)
            {
                var s = this.Stages[i];
                for (int j = 0; j < s.TowerTypes.Length; j++)
                {
                    var tt = s.TowerTypes[j];
                    if (tt == tower.Type)
                        return numForeTowers;

                    numForeTowers = numForeTowers + 1;
                }
            }

            if (tower is TowerBlackHole)
            {
                return numForeTowers + ((TowerBlackHole)tower).Level - 1;
            }
        }

        return -1;
    }

    /// <summary>
    /// Both flags compare against the records before Stats.NotifyMerge updates them. A black hole
    /// merge jumps to stage 3, starting its spawn animation at level 1 and showing the reward at
    /// 100. A new highest level from an ordinary merge jumps to the tower's stage, and a level
    /// above the best tower level plays the unlock reveal. Next-level merges also refresh gifts.
    /// </summary>
    public void NotifyMerge(Tower tower, TowerSlot slot, bool nextLevel)
    {
        int towerId = GetTowerId(tower);

        bool unlocksNewTower = tower is TowerBlackHole ? towerId > this.Stats.GameTowerLevel : towerId > this.Stats.MaxTowerLevel;
        bool isNewHighscore = towerId > this.Stats.GameTowerLevel;

        this.Stats.NotifyMerge(tower == null ? null : tower.Type, towerId);
        Scene.Instance.TimeQuality.Require(0, 0.5f);

        if (tower is TowerBlackHole)
        {
            this.SetStage(3);
            var bh = (StageBlackHole)this.Stages[3];
            if (bh.Level == 1)
            {
                bh.BeginSpawnAnimation(1);
            }
            if (bh.Level == 100)
            {
                this.DLG_100Reward.Show();
            }
        }
        else if (tower != null)
        {
            if (nextLevel && isNewHighscore)
            {
                var sid = Stages.IndexOf(tower.Stage);
                this.SetStage(sid);
            }
            if (unlocksNewTower)
            {
                var demo = UnlockDemoPrefab.Instantiate(this.UnlockDemoPrefab.transform.parent, true);
                demo.Initialize(tower, 0.5f);
            }
        }

        if (nextLevel)
        {
            UpdateGifts();
        }
    }

    /// <summary>
    /// Reads the notification states from remote settings, defaulting to Passive and, for the
    /// starter pack, Incentivised. Walter levels are read from Walter0 upward until the first
    /// missing key (returned as -1), with at most 10. Each block logs its own failure, so one does
    /// not stop the other.
    /// </summary>
    void RemoteSettings_Updated()
    {
        try
        {
            RemoteSetting.ReviewNPI = (RemoteSettingData.States)RemoteSettings.GetInt("ReviewNPI", 1);
            RemoteSetting.MoreGamesNPI = (RemoteSettingData.States)RemoteSettings.GetInt("MoreGamesNPI", 1);
            RemoteSetting.FacebookNPI = (RemoteSettingData.States)RemoteSettings.GetInt("FacebookNPI", 1);
            RemoteSetting.TwitterNPI = (RemoteSettingData.States)RemoteSettings.GetInt("TwitterNPI", 1);
            RemoteSetting.StarterPackNPI = (RemoteSettingData.States)RemoteSettings.GetInt("StarterPackNPI", 2);
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
        }
        try
        {
            List<int> walts = new List<int>();
            for (int i = 0; i < 10; i++)
            {
                int lvl = RemoteSettings.GetInt("Walter" + i, -1);
                if (lvl == -1) break;
                walts.Add(lvl);
            }
            RemoteSetting.WalterLevels = walts.ToArray();
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// The first call creates RemoteSetting, loads it and subscribes to later updates; the
    /// subscription happens only while RemoteSetting is null.
    /// </summary>
    void UpdateRareNotifications()
    {
        if (this.RemoteSetting == null)
        {
            this.RemoteSetting = new RemoteSettingData();
            RemoteSettings_Updated();
            RemoteSettings.Updated += RemoteSettings_Updated;
        }

        // Store actions are re-evaluated only while the in-app shop is not active.
        if (this.InAppShop == null || !this.InAppShop.IsActive)
        {

            var reviewC = Stats.MaxTowerLevel > 6;
            SetActivation(reviewC, RemoteSetting.ReviewNPI, ReviewTask, InAppShop.StoreAction_Review);

            var moreC = Stats.MaxTowerLevel > 13;
            SetActivation(moreC, RemoteSetting.MoreGamesNPI, MoreTask, InAppShop.StoreAction_MoreGames);

            if (InAppShop.StoreAction_2Coins != null && RemoteSetting != null && RemoteSetting.WalterLevels != null)
            {
                int numOk = 0;
                // Combined progress counts each restart as 100 levels. For example, 1 restart and
                // level 20 give 120, which exceeds a threshold of 50 but not 150, so one step is
                // shown.
                int lvl = Stats.RestartCount * 100 + Stats.GameTowerLevel;
                for (int i = 0; i < RemoteSetting.WalterLevels.Length; i++)
                {
                    if (lvl > RemoteSetting.WalterLevels[i])
                    {
                        numOk++;
                    }
                }
                InAppShop.StoreAction_2Coins.Task.CompleteCount = numOk;
                InAppShop.StoreAction_2Coins.ShowToLevel(numOk);
            }

            var welcomeC = InAppShop.StoreAction_Welcome.Task.GetIsReady() && !InAppShop.StoreAction_Welcome.IsExpired;
            // The welcome action is always evaluated as Passive, so it is shown when ready but
            // never carries coins.
            SetActivation(welcomeC, RemoteSettingData.States.Passive, null, InAppShop.StoreAction_Welcome);

            try
            {
                var fbEnabled = this.Stats.RestartCount >= 1 && this.Stats.GameTowerLevel > 6;
                this.SetActivation(fbEnabled, RemoteSetting.FacebookNPI, FacebookTask, InAppShop.StoreAction_Facebook);

                var tEnabled = this.Stats.RestartCount >= 1 && this.Stats.GameTowerLevel > 12;
                this.SetActivation(tEnabled, RemoteSetting.TwitterNPI, TwitterTask, InAppShop.StoreAction_Twitter);

            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }

            // The spacer is shown when any of these five actions is active.
            try
            {
                if (InAppShop.StoreAction_Spacer != null)
                    InAppShop.StoreAction_Spacer.gameObject.SetActive(
                        (InAppShop.StoreAction_Review != null && InAppShop.StoreAction_Review.gameObject.activeSelf) ||
                        (InAppShop.StoreAction_MoreGames != null && InAppShop.StoreAction_MoreGames.gameObject.activeSelf) ||
                        (InAppShop.StoreAction_2Coins != null && InAppShop.StoreAction_2Coins.gameObject.activeSelf) ||
                        (InAppShop.StoreAction_Welcome != null && InAppShop.StoreAction_Welcome.gameObject.activeSelf) ||
                        (InAppShop.StoreAction_Facebook != null && InAppShop.StoreAction_Facebook.gameObject.activeSelf));
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        if (this.AdTask_DoubleIncome.GetIsReady())
        {
            this.Upgrades.NotifyTaskEnabled(this.AdTask_DoubleIncome, true);
        }

    }

    /// <summary>
    /// When an action exists and the state is Passive or above, the action is configured (5 coins
    /// only for Incentivised) and shown at level 1 if ready, or at level 0 if not, and the task
    /// path is never reached. The task is enabled only when it is ready and the state is
    /// Incentivised, which therefore happens only when action is null.
    /// </summary>
    void SetActivation(bool isReady, RemoteSettingData.States state, TaskItem task, UIStoreAction action)
    {
        if (action != null && state >= RemoteSettingData.States.Passive)
        {
            action.Coins = state == RemoteSettingData.States.Incentivised ? 5 : 0;
            action.ShowToLevel(isReady ? 1 : 0);
            return;
        }


        if (task != null && isReady && state == RemoteSettingData.States.Incentivised)
        {
            InAppShop.NotifyTaskEnabled(task, true);
        }
    }

    public void DropAsteroidBonus()
    {
        Debug.Log("Asteroid field!");
        this.AsteroidBonus.Initialise(this.Stage);
    }

    /// <summary>
    /// Casting truncates toward zero, so negatives go through Math.Floor: -0.5 becomes -1, not 0.
    /// Shot windows before a tower's Offset produce such negatives.
    /// </summary>
    long FloorToLong(double v)
    {
        if (v >= 0)
            return (long)v;

        return (long)Math.Floor(v);
    }

    /// <summary>
    /// Finds the first stage listing the type (k = 1000 ends the outer loop) and spawns there. A
    /// reward that finds no room removes the stage's tower whose type has the lowest index in its
    /// list, then retries once. A failed spawn that is not a reward explains why in a message box.
    /// Success records the slot change, switches to the stage and, for rewards, plays a reveal on
    /// the Earth view.
    /// </summary>
    public Tower SpawnTower(TowerType type, bool isReward)
    {
        Stage ownerStage = null;
        for (int k = 0; k < Stages.Length; k++)
        {
            var s = Stages[k];
            for (int i = 0; i < s.TowerTypes.Length; i++)
            {
                if (s.TowerTypes[i] == type)
                {
                    ownerStage = s;
                    k = 1000;
                    break;
                }
            }
        }
        var spawned = ownerStage.Spawn(type, null, false);

        if (spawned == null && isReward)
        {
            Tower lowest = null;
            int lowestTier = 100;
            for (int i = 0; i < ownerStage.Towers.Count; i++)
            {
                var t = ownerStage.Towers[i];
                var tid = ownerStage.TowerTypes.IndexOf(t.Type);
                if (tid < lowestTier)
                {
                    lowestTier = tid;
                    lowest = t;
                }
            }
            if (lowest != null)
            {
                var slot = ownerStage.GetSlotForTower(lowest);
                if (slot != null)
                    slot.Unbind(lowest);
                lowest.OnDestroy();
                Destroy(lowest.gameObject);
            }

            spawned = ownerStage.Spawn(type, null, false);
        }

        if (spawned == null)
        {
            if (!isReward)
            {
                if (type.TowerPrefab is TowerBlackHole)
                {
                    this.MessageBox.Show("Fuse failed", "Black hole is too unstable!");
                }
                else
                    this.MessageBox.Show("No space", "Fuse some towers to make more space.");
            }
            return spawned;
        }

        ownerStage.NotifySlotChanged(null);

        this.SetStage(Array.IndexOf(Stages, ownerStage));

        if (isReward)
        {
            var earth = this.EarthUI;
            earth.NavigateToSelf();

            TowerReveal tr = TowerRevealPrefab.Instantiate(ownerStage.World, true);
            var slot = ownerStage.GetSlotForTower(spawned);
            tr.Initialise(spawned, slot, 1.0f);
        }

        return spawned;
    }

    /// <summary>
    /// A stage not in the array gives index -1, which SetStage(int) stores as stage 0 with easing
    /// off.
    /// </summary>
    public void SetStage(Stage stage)
    {
        var nsid = Array.IndexOf(Stages, stage);
        SetStage(nsid);
    }

    /// <summary>
    /// oldStageId takes the current fractional position, so the eased zoom starts from wherever the
    /// camera is now. Differences within 0.3 play the small zoom sound, a lower target plays
    /// zoom-in and a higher one plays zoom-out. Listeners receive the stage seen through Stage
    /// before and after the change.
    /// </summary>
    public void SetStage(int nsid)
    {
        Scene.Instance.TimeQuality.Require(0, 0.6f);

        var os = this.Stage;

        oldStageId = stageId;
        targetStageId = nsid;

        if (targetStageId != stageId)
        {
            var sa = Mathf.Abs(targetStageId - stageId) <= 0.3f ? Sound_ZoomSmall :
                        targetStageId < stageId ? Sound_ZoomIn :
                        Sound_ZoomOut;
            if (sa != null)
                sa.Play();
        }

        if (OnStageChange != null)
            OnStageChange(os, this.Stage);
    }

    /// <summary>
    /// Refreshes the stage's meta entry from its current towers; the stage must be in Stages.
    /// </summary>
    public void NotifySlotChanged(Stage stage, TowerSlot towerSlot)
    {
        var si = Array.IndexOf(Stages, stage);
        StageMetas[si] = Stages[si].GetMeta(StageMetas[si]);
    }

    /// <summary>
    /// Pinch zoom: the scale is inverted, so the desired size is the current size divided by it
    /// (size 6 at scale 2 gives 3). The bracketing pair is searched among unlocked stages, and the
    /// resulting fractional id is soft-clamped to the range from 0 to the unlocked stage. Easing is
    /// then disabled so UpdateCamera leaves the manual position alone.
    /// </summary>
    public void ScaleStage(float scale)
    {
        scale = 1 / scale;
        var umsid = GetUnlockedStageId();
        var isid = Mathf.Clamp(Mathf.FloorToInt(stageId), 0, Mathf.Max(umsid - 1, 0));

        var s0 = this.Stages[isid];
        var s1 = this.Stages[isid + 1];

        var size = Mathf.LerpUnclamped(s0.Size, s1.Size, stageId - isid);
        var ds = size * scale;

        for (; isid > 0 && ds < Stages[isid].Size; isid--)
        {
        }

        for (; isid < umsid - 1 && ds > Stages[isid + 1].Size; isid++)
        {
        }

        s0 = this.Stages[isid];
        s1 = this.Stages[isid + 1];
        var sr = isid + ((ds - s0.Size) / (s1.Size - s0.Size));
        stageId = Mathf2.SoftClamp(stageId, sr - stageId, 0, umsid, 10);
        SetStageIdLerpEnable(false);
    }

    /// <summary>
    /// Ends a manual zoom: re-enables easing and, if the position has drifted more than criticalV
    /// past the target, moves the target one stage, clamped to unlocked stages. oldStageId is then
    /// placed 10% beyond the current size, away from the target, so UpdateCamera's progress starts
    /// near 1/11 rather than 0 and the ease does not begin from rest.
    /// </summary>
    public void DeltaStage(float criticalV = 0.010f)
    {
        this.SetStageIdLerpEnable(true);

        var umsid = GetUnlockedStageId();
        var dv = targetStageId;
        if (stageId > dv + criticalV)
        {
            dv += 1;
        }
        else if (stageId < dv - criticalV)
        {
            dv -= 1;
        }

        this.SetStage(Mathf.Clamp(dv, 0, umsid));

        this.oldStageId = this.GetStageId(Mathf.LerpUnclamped(GetStageSize(this.targetStageId), GetStageSize(this.stageId), 1.1f));
    }

    /// <summary>
    /// The sign flip from x to -x - 1 maps 2 to -3 and back, keeping 0 distinct from disabled (-1);
    /// it is applied only when the current state differs from the request.
    /// </summary>
    public void SetStageIdLerpEnable(bool enable)
    {
        if ((this.targetStageId >= 0) != enable)
        {
            this.targetStageId = -this.targetStageId - 1;
        }
    }

    /// <summary>
    /// Sums each stage's estimate from its meta, iterating over the meta array, and adds the active
    /// stage's buffed income on top.
    /// </summary>
    public float EstimateAverageBaseIncome()
    {
        float ave = 0;
        for (int i = 0; i < StageMetas.Length; i++)
        {
            ave += Stages[i].EstimateAverageIncome(this.StageMetas[i]);
        }
        if (Stage != null)
            ave += Stage.GetBaseBuffedIncome();

        return ave;
    }

    /// <summary>
    /// Saves only when settings enable saving; cloud is passed through.
    /// </summary>
    public void SaveGame(bool cloud = false)
    {
        if (Scene.Instance.Settings.GetEnableSaves())
            Persistence.PerformSave(cloud);
    }

    public void NotifyMoneySpend()
    {
        if (IsTimeCheated)
            ResetTimeCheated();
    }

    /// <summary>
    /// One routine handles both directions. When writing, meta is first filled from game; every
    /// field then goes through the serializer in the same order, which must match between write and
    /// read, gated by version. game may be null, in which case stage tower types are not resolved
    /// and the subsystem serializers receive null. Reading with a game ends in LoadFromMeta.
    /// </summary>
    public static void Serialize(Serializer serializer, Game game, ref GameMeta meta)
    {
        meta.DeviceName = serializer.IsWriting ? SystemInfo.deviceModel : null;
        meta.ChannelId = Persistence.ChannelId;
        meta.SerialVersion = serializer.Version;

        if (serializer.IsWriting && game != null)
        {
            meta.Biomass = game.BioMass;
            meta.Coins = game.Coins;
            meta.UpdateTime = game.UpdateTime;
            meta.PlayTime = game.Stats.ActiveGameTime;
            meta.StageMetas = game.StageMetas;
        }

        // Balances are stored as float, so a double balance keeps only about seven significant
        // digits across a save.
        meta.Biomass = serializer.SerializeInline((float)meta.Biomass);
        meta.Coins = serializer.SerializeInline((float)meta.Coins);
        // From version 11 on, UpdateTime is stored here; older versions store it after the stats
        // block.
        if (serializer.Version >= 11)
            serializer.Serialize(ref meta.UpdateTime);

        if (serializer.Version >= 12)
        {
            serializer.Serialize(ref meta.PlayTime);
            if (meta.PlayTime < TimeSpan.Zero)
            {
                meta.PlayTime = TimeSpan.Zero;
            }
        }

        if (serializer.Version >= SerialVersion)
        {
            serializer.Serialize(ref meta.DeviceName);
            serializer.Serialize(ref meta.ChannelId);
        }

        var stages = game != null ? game.Stages : null;
        var metas = meta.StageMetas;
        var numStages = metas != null ? metas.Length : 0;
        // When this call returns true, a fresh array of the serialized length is allocated.
        if (serializer.Serialize(ref numStages))
            metas = new StageMeta[numStages];

        for (int i = 0; i < numStages; i++)
        {
            if (serializer.IsReading)
                metas[i] = default(StageMeta);

            var si = metas[i];
            var stg = stages != null ? stages[i] : null;
            var numTowers = si.Towers != null ? si.Towers.Length : 0;
            // Zero towers are kept as a null array.
            if (serializer.Serialize(ref numTowers))
                si.Towers = numTowers == 0 ? null : new StageMeta.TowerMeta[numTowers];
            for (int j = 0; j < numTowers; j++)
            {
                var tm = si.Towers[j];
                // Each tower is stored as its type's file id followed by its Offset; an empty id
                // stores no offset and leaves that entry empty on read. Types are resolved through
                // the matching stage, so with no game they stay null.
                var fid = tm && tm.Type != null ? tm.Type.FileId : string.Empty;
                serializer.Serialize(ref fid);
                if (!string.IsNullOrEmpty(fid))
                {
                    if (serializer.IsReading)
                    {
                        tm = new StageMeta.TowerMeta();
                        tm.Type = null;
                        if (stg != null)
                            tm.Type = stg.GetTowerType(fid);
                    }

                    serializer.Serialize(ref tm.Offset);
                }
                si.Towers[j] = tm;
            }
            metas[i] = si;
        }

        if (serializer.IsReading)
            meta.StageMetas = metas;

        GameStats.Serialize(serializer, game != null ? game.Stats : null);

        if (serializer.Version < 11)
            serializer.Serialize(ref meta.UpdateTime);
        // Saves of version 13 get UpdateTime clamped to the current clock.
        if (serializer.Version == 13)
        {
            if (meta.UpdateTime > DateTime.UtcNow)
                meta.UpdateTime = DateTime.UtcNow;

        }

        // These subsystems are serialized in a fixed order after the stats; the task manager is
        // included only from version 5.
        UIStats.Serialize(serializer, game != null ? game.CommandHub : null);
        UISTowers.Serialize(serializer, game != null ? game.Shop : null);
        PurchaseManager.Serialize(serializer, game != null ? game.Purchases : null);
        if (serializer.Version >= 5)
            TaskManager.Serialize(serializer, game != null ? game.TaskManager : null);
        Tutorial.Serialize(serializer, game != null ? game.Tutorial : null);

        UIArtilleryBar.Serialize(serializer, game != null ? game.ArtilleryBar : null);

        if (serializer.IsReading && game != null)
            game.LoadFromMeta(meta);
    }

    /// <summary>
    /// Overrides stack, and the last one added is what Stage returns. Remove takes out only the
    /// first match, so a stage added twice needs two removals.
    /// </summary>
    public void RegisterStageOverride(Stage stage, bool enable)
    {
        if (stage == null)
            return;

        if (enable)
            stageOverrides.Add(stage);
        else
            stageOverrides.Remove(stage);
    }

    /// <summary>
    /// Resolves script variables: InAlien and InEarth test which page was shown most recently, and
    /// Alien yields the alien page's stage. Anything else is invalid.
    /// </summary>
    public EvalVariable GetValue(ref TextParser text)
    {
        if (text.Match("InAlien"))
        {
            return GameUI.GetMostRecentPage() is UIGAlien;
        }
        else if (text.Match("InEarth"))
        {
            return GameUI.GetMostRecentPage() is UIGEarth;
        }
        else if (text.Match("Alien"))
        {
            return EvalVariable.Create(GameUI.AlienUI.Stage);
        }
        return EvalVariable.Invalid;
    }

    /// <summary>
    /// Pooled job slot that keeps the speech instance for one running Dialogue instruction.
    /// </summary>
    public struct DialogueJob : RoutineExecution.IJob
    {
        public DialogManager.SpeechInstance Instance;
        bool allocated;
        public bool Allocated { get => allocated; set => allocated = value; }
    }
    readonly List<DialogueJob> dlgJobs = new List<DialogueJob>();

    /// <summary>
    /// Dialogue activation parses the parameters into a speech, takes a pooled job and stores its
    /// index in the instruction so GetIsComplete and deactivation can find it; deactivation ends
    /// the speech and returns the job. Tap points the tutorial hand at an item addressed with an
    /// Alien. prefix, and deactivation stops the hand. Silent activation does nothing, and unknown
    /// commands return false.
    /// </summary>
    public bool InvokeCommand(Instruction instruction, bool activate, bool silent)
    {
        Debug.Log("Executing " + instruction.Command);

        switch (instruction.Command)
        {
            case "Dialogue":
                if (activate)
                {
                    if (silent)
                        return true;

                    var textParams = new TextParser(instruction.Parameters, 0, -1, true, string.Empty);
                    var instance = CreateSpeechInstance(textParams);

                    // The struct is copied out, modified and written back, because elements of a
                    // list of value type cannot be changed in place.
                    instruction.JobId = RoutineExecution.RequireNewJob<DialogueJob>(dlgJobs);
                    var job = dlgJobs[instruction.JobId];
                    job.Instance = instance;
                    dlgJobs[instruction.JobId] = job;

                }
                else if (instruction.JobId >= 0)
                {
                    var job = dlgJobs[instruction.JobId];
                    Tutorial.Dialog.End(job.Instance);

                    RoutineExecution.ReturnJob(dlgJobs, ref instruction.JobId);
                }
                return true;
            case "Tap":
                if (activate)
                {
                    // we shouldn't tap if we are silent!
                    if (silent)
                        return true;

                    var textParams = new TextParser(instruction.Parameters, 0, -1, true, string.Empty);

                    var comp = default(Component);
                    if (textParams.MatchExp("Alien", '.'))
                    {
                        comp = GameUI.AlienUI.Stage.GetItem(ref textParams);
                    }

                    if (comp != null)
                    {
                        Tutorial.GetHand().DoPressAnim(comp);
                    }
                }
                else
                {
                    Tutorial.GetHand().Stop();
                }
                return true;
        }

        return false;
    }

    /// <summary>
    /// The text before ':' names the speaker, up to any '&lt;', and everything after the colon is
    /// the spoken line. An unknown speaker is logged, and the speech still begins with a null
    /// character.
    /// </summary>
    DialogManager.SpeechInstance CreateSpeechInstance(TextParser textparameters)
    {
        var dialog = Tutorial.Dialog;
        var spp = textparameters.CreateSubUntil(":", true);
        var name = spp.TakeUntil("<", true);
        var character = dialog.GetCharacter(name);
        if (character == null)
            Debug.LogError("Unable to find character " + name);
        var text = textparameters.TakeString(int.MaxValue);
        var speechIns = new DialogManager.SpeechInstance(character, text);
        return dialog.BeginSpeech(speechIns);
    }

    /// <summary>
    /// A Dialogue without a job (JobId -1) is complete at once; otherwise it stays active while its
    /// speech instance is active. Other commands complete immediately.
    /// </summary>
    public InstructionProgress GetIsComplete(Instruction instruction, ExecutionModes mode, bool soft)
    {
        switch (instruction.Command)
        {
            case "Dialogue":
                if (instruction.JobId == -1)
                    return InstructionProgress.Complete;
                var job = dlgJobs[instruction.JobId];
                return job.Instance.IsActive ? InstructionProgress.Active : InstructionProgress.Complete;
            default:
                return InstructionProgress.Complete;
        }
    }
}
