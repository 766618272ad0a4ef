/*
 * Runs the Earth page. Each late update it fades and slides the stage name by the game's
 * fractional stage position, and sets the previous and next buttons from the current and unlocked
 * stage ids. SetStage and DeltaStage call Game.SetStage only when the index really changes. Static
 * helpers shorten amounts with b, m and k suffixes and lay out time spans unit by unit, sharing
 * static buffers. Keys passed to NotifyKonami advance two code sequences, and completing one hands
 * a code item to the purchase manager.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class UIGEarth : UIGamePage
{
    #region General Fields

    public Game Game;
    public Camera GameCamera;

    public UIDropPodPorgress DropPodProgress;
    private CanvasGroup dropPodProgress_CanvasGroup;

    public DLG_MessageBox DLG_CodeDialog;
    
    public Button BTN_StageNext, BTN_StagePrev;
    public Button[] BTN_StageButtons;
    public Button BTN_TabClose;
    
    public Text TXT_StageName;

    #endregion
    #region Logic Fields

    /// <summary>
    /// Matches a key sequence one char at a time. A match moves id on; any other char sets it to 0
    /// without counting as a new start. Progress returns true once, on the final match, and the
    /// next call resets. Example with "121": 1,2,1 succeeds, but 1,1,2,1 does not, because the
    /// second 1 only resets.
    /// </summary>
    [Serializable]
    public struct Konami
    {
        public string Code;
        private int id;
        public Konami(string code)
        {
            Code = code;
            id = 0;
        }

        public bool Progress(char c)
        {
            if (id < Code.Length && Code[id] == c)
                id++;
            else
                id = 0;
            return id >= Code.Length;
        }
        public void Reset()
        {
            id = 0;
        }
    }

    /// <summary>
    /// These are mutable struct fields, so Progress updates each stored id in place.
    /// </summary>
    public Konami Konami1 = new Konami("1234321");
    public Konami Konami2 = new Konami("12124343");

    private RectTransformInfo TXT_StageNameInfo;

    private float oldActiv = -1;

    #endregion

    #region Logic

    public Stage Stage => Game.Stage;

    public void Awake()
    {
        TXT_StageNameInfo = new RectTransformInfo(TXT_StageName.transform.parent as RectTransform);

        dropPodProgress_CanvasGroup = DropPodProgress.GetComponent<CanvasGroup>();

        // Runs UIGamePage.Awake, which this method hides. That sets GameUI, which GetTabActivation
        // reads.
        base.Awake();
    }

    public override void Activate()
    {
        Konami1.Reset();
        Konami2.Reset();

        base.Activate();
    }

    public float GetTabActivation()
    {
        return GameUI.GetTabActivation();
    }

    public void LateUpdate()
    {
        int stageUnlock = Game.GetUnlockedStageId();
        int stageId = Game.StageId;

        float soft = Game.GetStageSoftId();
        // soft is a fractional stage position; the shown stage is its nearest index and mul is the
        // remainder in -.5 to .5. Example: soft 1.3 gives stage 1 and mul .3, so alpha is 1 -
        // .3/.5 = .4 and the name eases toward -50 on x. At mul ±.5 alpha is 0, so the name
        // changes while invisible.
        int stageShow = Mathf.Clamp(Mathf.RoundToInt(soft), 0, Game.Stages.Length - 1);
        float mul = Mathf.Clamp(soft - stageShow, -.5f, .5f);

        TXT_StageName.text = Game.Stages[stageShow].Name;
        if (TXT_StageNameInfo != null)
        {
            TXT_StageNameInfo.Alpha = Mathf.Lerp(1, 0, Mathf.Abs(mul) / .5f);
            TXT_StageNameInfo.Offset = new Vector2(Easing.PowerIn(0, mul > 0 ? -50 : 50, 2, Mathf.Abs(mul) / .5f), 0);
        }
        
        if (BTN_StagePrev != null)
        {
            // Clickability follows the real StageId while visibility follows the shown stage, so
            // mid-swipe a button can show before it works. interactable is written only when it
            // differs.
            if (BTN_StagePrev.interactable != stageId > 0)
                BTN_StagePrev.interactable = stageId > 0;
            BTN_StagePrev.gameObject.SetActive(stageShow > 0);
        }
        if (BTN_StageNext != null)
        {
            if (BTN_StageNext.interactable != stageId < stageUnlock)
                BTN_StageNext.interactable = stageId < stageUnlock;
            // Next stops at the highest unlocked stage, not at the last entry in Game.Stages.
            BTN_StageNext.gameObject.SetActive(stageShow < stageUnlock);
        }
    }

    public void EnableCloudSave()
    {
        global::Game.Instance.Persistence.EnableCloudSave();
    }

    /// <summary>
    /// Takes a raw, unclamped index; passing the current index does nothing.
    /// </summary>
    public void SetStage(int stageId)
    {
        int oldId = Game.Stages.IndexOf(Game.Stage);

        if (oldId != stageId)
            Game.SetStage(Game.Stages[stageId]);
    }
    public void DeltaStage(int delta)
    {
        int oldId = Game.Stages.IndexOf(Game.Stage);
        // Clamps to the whole stage array, not to the unlocked range. Example with five stages at
        // index 4: DeltaStage(1) stays at 4 and sets nothing.
        int newId = Mathf.Clamp(oldId + delta, 0, Game.Stages.Length - 1);

        if (oldId != newId)
            Game.SetStage(Game.Stages[newId]);
    }

    #endregion

    /// <summary>
    /// The base method is not virtual, so this one runs only through a UIGEarth reference, as
    /// UIGame calls it. tabActiv falls toward 0 as a tab covers the game.
    /// </summary>
    public void NotifyActivation(float tabActiv)
    {
        base.NotifyActivation(tabActiv);
        if (dropPodProgress_CanvasGroup != null)
        {
            CanvasGroup cg = dropPodProgress_CanvasGroup;
            cg.alpha = Mathf2.Unlerp(.01f, .35f, tabActiv);
            BoxSpawner dropper = Game.Stages[0].BoxDropper;
            // Shown only while faded in and while stage 0's BoxDropper exists and allows drops,
            // whatever stage is current.
            DropPodProgress.gameObject.SetActive(cg.alpha > 0 && dropper != null && dropper.AllowDrop);

            // Nested in the canvas-group check, so without that group the close button is left
            // alone. It shows once tabActiv is below .99.
            if (BTN_TabClose != null)
            {
                BTN_TabClose.gameObject.SetActive(tabActiv < .99f);
            }
        }
    }

    #region Static Members

    /// <summary>
    /// Static scratch shared by every StringifyTime call: builder is emptied after each result, and
    /// t_include holds one flag per unit.
    /// </summary>
    private static StringBuilder builder = new StringBuilder();
    /// <summary>
    /// Unit lengths in ticks, years down to seconds, in the same order as TimeFormat.Get and
    /// StringFormats. A year is taken as 365 days.
    /// </summary>
    private static long[] t_timeSpans = new long[]
    {
        TimeSpan.TicksPerDay * 365,
        TimeSpan.TicksPerDay,
        TimeSpan.TicksPerHour,
        TimeSpan.TicksPerMinute,
        TimeSpan.TicksPerSecond * 1,
    };
    private static bool[] t_include = new bool[8];

    /// <summary>
    /// The Set methods change this copy and return it, so they chain on a fresh value as the
    /// presets do.
    /// </summary>
    public struct TimeFormat
    {
        public enum ItemVis
        {
            Always, OptionalPlus, Optional, Never
        }
        public enum LabelFormats
        {
            Tiny, Small, Normal
        }

        public ItemVis Seconds, Minutes, Hours, Days, Years;
        public int MaxItems;

        public LabelFormats LabelFormat;
        public string Separator;

        /// <summary>
        /// Shorter constructors give each larger unit the largest visibility passed in; (s, m) uses
        /// m for hours, days and years.
        /// </summary>
        public TimeFormat(ItemVis seconds, ItemVis minutes) : this(seconds, minutes, minutes, minutes, minutes) { }
        public TimeFormat(ItemVis seconds, ItemVis minutes, ItemVis hours) : this(seconds, minutes, hours, hours, hours) { }
        public TimeFormat(ItemVis seconds, ItemVis minutes, ItemVis hours, ItemVis days, ItemVis years)
        {
            LabelFormat = LabelFormats.Normal;
            Separator = " ";

            Seconds = seconds;
            Minutes = minutes;
            Hours = hours;
            Days = days;
            Years = years;
            MaxItems = 3;
        }

        public TimeFormat SetLabel(LabelFormats label, string separator)
        {
            LabelFormat = label; Separator = separator; return this;
        }
        public TimeFormat SetItems(int count)
        {
            MaxItems = count; return this;
        }
        public TimeFormat SetVisibility(ItemVis vis)
        {
            Seconds = vis; Minutes = vis; Hours = vis; Days = vis; Years = vis; return this;
        }
        public ItemVis Get(int i)
        {
            switch (i)
            {
                case (0): return Years;
                case (1): return Days;
                case (2): return Hours;
                case (3): return Minutes;
                case (4): return Seconds;
                default: throw new ArgumentOutOfRangeException("i");
            }
        }

        /// <summary>
        /// TinySecondsPlus, used by the one-argument StringifyTime, caps output at two units; the
        /// others keep the default of three.
        /// </summary>
        public static readonly TimeFormat TinySecondsPlus = new TimeFormat(ItemVis.Always, ItemVis.OptionalPlus).SetLabel(LabelFormats.Tiny, " ").SetItems(2);
        public static readonly TimeFormat SmallSecondsPlus = new TimeFormat(ItemVis.Always, ItemVis.OptionalPlus).SetLabel(LabelFormats.Small, " ");
        public static readonly TimeFormat NormalSecondsPlus = new TimeFormat(ItemVis.Always, ItemVis.OptionalPlus).SetLabel(LabelFormats.Normal, " ");
        public static readonly TimeFormat SmallConcise = new TimeFormat(ItemVis.Optional, ItemVis.Optional).SetLabel(LabelFormats.Small, " ");

        public struct StringFormat
        {
            public string DigitFmt;
            public string Tiny, Short, Normal;
            public StringFormat(string dgtFmt, string tiny, string shrt, string nrm)
            {
                DigitFmt = dgtFmt;
                Tiny = tiny;
                Short = shrt;
                Normal = nrm;
            }
        }

        public static StringFormat[] StringFormats = new StringFormat[]
        {
            new StringFormat("0", "y", " yrs", " years"),
            new StringFormat("0", "d", " days", " days"),
            new StringFormat("0", "h", " hrs", " hours"),
            new StringFormat("00", "m", " min", " minutes"),
            new StringFormat("00", "s", " sec", " seconds"),
        };
    }
    

    #endregion
    #region Static Methods

    /// <summary>
    /// Keeps at most one decimal and about three whole digits per suffix. Examples: 1500 gives
    /// "1.5k", 123456 gives "123k", 2.5e9 gives "2.5b", and 42.37 gives "42.4".
    /// </summary>
    public static string StringifyCostMin(double cost)
    {
        string post = string.Empty;
        if (cost >= 1E11)
            return (cost / 1e9f).ToString("0") + "b" + post;
        if (cost >= 1E9f)
            return (cost / 1e9f).ToString("0.#") + "b" + post;
        if (cost >= 1E8f)
            return (cost / 1e6f).ToString("0") + "m" + post;
        if (cost >= 1E6f)
            return (cost / 1e6f).ToString("0.#") + "m" + post;
        if (cost >= 1E5f)
            return (cost / 1E3f).ToString("0") + "k" + post;
        if (cost >= 1E3f)
            return (cost / 1E3f).ToString("0.#") + "k" + post;
        if (cost >= 1E2f)
            return cost.ToString("0") + post;
        return cost.ToString("0.#") + post;
    }
    /// <summary>
    /// Follows the same steps as StringifyCostMin, except that k starts only at 5000: 4500 prints
    /// "4500" here but "4.5k" there. With fraction false, values below 100 drop the decimal, so
    /// 42.37 gives "42". UIGame.Shortify mirrors these thresholds.
    /// </summary>
    public static string StringifyCost(double cost, bool fraction = true)
    {
        string post = string.Empty;
        if (cost >= 1E11)
            return (cost / 1e9f).ToString("0") + "b" + post;
        if (cost >= 1E9f)
            return (cost / 1e9f).ToString("0.#") + "b" + post;
        if (cost >= 1E8f)
            return (cost / 1e6f).ToString("0") + "m" + post;
        if (cost >= 1E6f)
            return (cost / 1e6f).ToString("0.#") + "m" + post;
        if (cost >= 1E5f)
            return (cost / 1E3f).ToString("0") + "k" + post;
        if (cost >= 5000f)
            return (cost / 1E3f).ToString("0.#") + "k" + post;
        if (cost >= 1E2f || !fraction)
            return cost.ToString("0") + post;
        return cost.ToString("0.#") + post;
    }

    public static string StringifyTime(TimeSpan time)
    {
        return StringifyTime(time, TimeFormat.TinySecondsPlus);
    }

    public static string StringifyTime(TimeSpan time, TimeFormat format)
    {
        if (time == TimeSpan.MaxValue)
            return "--";

        int first = -1;
        TimeSpan left = time;
        // ShouldShow flags each unit against a running copy of the span and may set first.
        for (int i = 0; i < t_timeSpans.Length; i++)
            t_include[i] = ShouldShow(format.Get(i), ref left, t_timeSpans[i], i, ref first);

        // Flagged units at or past first + MaxItems are dropped. Example: first 1 (days) with
        // MaxItems 3 gives last 4, so seconds never print.
        int last = first + format.MaxItems;
        for (int i = 0; i < t_timeSpans.Length; i++)
            if (t_include[i] && last > i)
                StringifyTime_Item(builder, ref time, t_timeSpans[i], format, i);
        
        string txt = builder.ToString();
        builder.Length = 0;
        return txt;
    }

    #endregion

    public void NotifyKonami(char c)
    {
        if (Konami1.Progress(c))
            PurchaseKonami("__KONAMI1");
        if (Konami2.Progress(c))
            PurchaseKonami("__KONAMI2");
        
    }
    /// <summary>
    /// Shows the dialog and records the purchase only when the manager has an item for the code
    /// that is still available.
    /// </summary>
    private void PurchaseKonami(string code)
    {
        PurchaseManager mgr = Scene.Instance.Purchases;
        Item_IAP item = mgr.GetCodeItem(code);
        if (item != null && item.AvailableForPurchase)
        {
            DLG_CodeDialog.Show("Success", "Secret code unlocked!");
            mgr.NotifyPurchase(item, "konami", null);
        }
    }
}
