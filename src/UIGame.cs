/*
 * Runs the HUD around the game pages on each late update. Resource labels are rebuilt only when
 * their shortened value changes. The game panel eases to the top while a tab is open and back
 * otherwise, and open tabs slide by sibling order while the pages are told the new tab progress.
 * It also shows a load spinner or cloud-save button and advances the Earth/Alien transition unless
 * the menu is showing. Navigation goes through NavigateToPage, which ends any running transition
 * and starts one between two game pages.
 */
using System;
using Stage_Interfaces;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIGame : MonoBehaviour
{

    #region Fields

    public Image IMG_LoadSpinner;
    public Button BTN_CloudSave;

    public Text TXT_BioMass;
    public Color TXT_BioMassDeplColor = Color.red;
    public Text TXT_BioMassInc;
    public Color TXT_BioMassIncBoostColor = Color.yellow;
    public Text TXT_BioMassBonus;
    public Text TXT_Coins;

    private Color TXT_BioMassInitColor;
    private RectTransformInfo rtInfo;

    public RectTransform BlackGuard;

    public AudioSourceRandomizer TabOpenAudio;
    public AudioSourceRandomizer TabCloseAudio;
    public AudioSourceRandomizer TabChangeAudio;

    public RectTransform GameRTForeground;

    public UIMenu MenuUI;
    public UIGEarth EarthUI;
    public UIGAlien AlienUI;

    public GameObject[] GO_Earth;
    public GameObject[] GO_Alien;

    public CoinUIZoomer CoinUIZoomer;
    public UITEarthAlien EarthAlienTransition;
    private UITransition transition;

    #endregion

    #region Logic

    /// <summary>
    /// These start at -999 so the first LateUpdate rewrites every label: Shortify(-999) is -9990,
    /// which no non-negative amount matches.
    /// </summary>
    private long bioMass = -999, coins = -999;
    private float bioMassInc = -999;
    private int bioMassBonus = -999;
    private float oldActiv = -1;

    public GUIManager Manager => EarthUI.Manager;
    public bool IsActive => Manager.Active is UIGamePage;

    public void Awake()
    {
        if (TXT_BioMass != null)
        {
            TXT_BioMassInitColor = TXT_BioMass.color;
        }

        // Wraps the panel holding EarthUI; its stored anchor and offset are the target that
        // LateUpdate eases back to.
        rtInfo = new RectTransformInfo(((RectTransform)EarthUI.transform.parent));
    }
    public void Start()
    {
        UpdateGOUpdates();
    }

    /// <summary>
    /// Maps the panel's live anchorMin.y from the stored value up to 1, so it is 0 at rest and
    /// nears 1 as the panel rises to the top.
    /// </summary>
    public float GetTabActivation()
    {
        return Mathf2.Unlerp(rtInfo.AnchorMin.y, 1, rtInfo.Transform.anchorMin.y);
    }
    /// <summary>
    /// The game counts as hidden when the main camera is off, the menu is at least half active, or
    /// a tab covers 90% or more.
    /// </summary>
    public bool GetIsGameVisible()
    {
        if (!Scene.Instance.CameraManager.MainCamera.isActiveAndEnabled)
            return false;
        if (MenuUI.GetActivation(0.08f, 0.25f) >= 0.5f)
            return false;
        if (GetTabActivation() >= 0.9f)
            return false;
        return true;
    }

    public void LateUpdate()
    {
        Game game = Game.Instance;

        if (TXT_BioMass != null)
        {
            double delta = game.BioMassField.Value;
            long amount = game.BioMassField.ValueD;
            // danger grows as ValueD exceeds Value, and Color.Lerp clamps it at 1. Example: ValueD
            // 1000 and Value 500 give sqrt(500 / 250) ≈ 1.41, which is the full warning colour.
            // ValueD at or under Value keeps the normal colour.
            float danger = (float)Math.Sqrt(Math.Max(0, amount - delta) / (200 + delta * .1f));
            TXT_BioMass.color = Color.Lerp(TXT_BioMassInitColor, TXT_BioMassDeplColor, danger);
        }
        // Labels are rebuilt only when the shortened value changes, not every frame.
        if (TXT_BioMass != null && ChangedShortified(ref bioMass, game.BioMassField.ValueD))
        {
            TXT_BioMass.text = UIGEarth.StringifyCost(bioMass);
        }
        if (TXT_Coins != null && ChangedShortified(ref coins, game.CoinsField.ValueD))
        {
            TXT_Coins.text = UIGEarth.StringifyCost(coins);
        }
        float bmi = game.EstimateAverageBaseIncome() * game.ProductionFactor;
        if (TXT_BioMassInc != null && ChangedShortified(ref bioMassInc, bmi))
        {
            TXT_BioMassInc.text = "+" + UIGEarth.StringifyCostMin(bioMassInc);
            Scene scene = Scene.Instance;
            PurchaseManager purchases = scene != null ? scene.Purchases : null;
            // Uses the boost colour while a production-factor timer is pending or the stage is
            // buffed. The colour is only updated together with the text.
            TXT_BioMassInc.color = (purchases != null && purchases.GetNextProductionFactorTimeout() != DateTime.MaxValue)
                || game.Stage.IsBuffed() ? TXT_BioMassIncBoostColor : TXT_BioMassInitColor;
        }
        // A ProductionFactor of 1.25 gives 25, printed as "+25%"; a factor of 1 or less clears the
        // label.
        int bonus = Mathf.RoundToInt(game.ProductionFactor * 100 - 100);
        if (TXT_BioMassBonus != null && Changed(ref bioMassBonus, bonus))
        {
            TXT_BioMassBonus.text = bioMassBonus > 0 ? "+" + bioMassBonus.ToString("0") + "%" : string.Empty;
        }

        // Determine transition state
        bool menuVisible = MenuUI.IsActive && MenuUI.TimeSinceActivation > 0.2f;

        float tabDist = 0;

        // Update game UI transition

        if (!IsActive && Manager.Active is UITab)
        {
            UITab tab = Manager.Active as UITab;
            if (tab == null)
                tab = Manager.LastActive as UITab;
            UIGamePage page = GetMostRecentPage();
            // Each frame moves the live anchor and offset part of the way toward the collapsed
            // target, with the fraction eased from the time since the page was left. The panel's
            // bottom goes to the top of the parent, offset by the tab's OffsetMax.y.
            float unlerp = Easing.StatefulPowerInOut(page.TimeSinceDeactivation, Time.deltaTime, .4f, 4);

            Vector2 lmin = Vector2.Lerp(rtInfo.Transform.anchorMin, new Vector2(0, 1), unlerp);
            Vector2 lmax = Vector2.Lerp(rtInfo.Transform.offsetMin, new Vector2(0, tab.RTInfo.OffsetMax.y + tabDist), unlerp);
            rtInfo.Transform.anchorMin = lmin;
            rtInfo.Transform.offsetMin = lmax;
        }
        else
        {
            UIGamePage page = GetMostRecentPage();

            // Otherwise it eases back to the values held in rtInfo, timed from the page's
            // activation.
            float unlerp = Easing.StatefulPowerInOut(page.TimeSinceActivation, Time.deltaTime, .4f, 4);
            Vector2 lmin = Vector2.Lerp(rtInfo.Transform.anchorMin, rtInfo.AnchorMin, unlerp);
            Vector2 lmax = Vector2.Lerp(rtInfo.Transform.offsetMin, rtInfo.OffsetMin, unlerp);
            rtInfo.Transform.anchorMin = lmin;
            rtInfo.Transform.offsetMin = lmax;
        }

        GameRTForeground.anchorMin = rtInfo.Transform.anchorMin;
        GameRTForeground.offsetMin = rtInfo.Transform.offsetMin;

        // Update tab animations

        float activ = 1 - GetTabActivation();
        // activ is 1 with the game fully shown and 0 under a tab. Tabs are placed again on each
        // change and on every frame while no game page is active.
        if (activ != oldActiv || !IsActive)
        {
            UITab oldTab = Manager.LastActive as UITab;
            UITab newTab = Manager.Active as UITab;
            // dir is 1 when moving to a later sibling, -1 to an earlier one, and 0 if either side
            // is not a tab.
            int dir = oldTab == null || newTab == null ? 0 : (oldTab.transform.GetSiblingIndex() < newTab.transform.GetSiblingIndex() ? 1 : -1);
            Rect parentRect = ((RectTransform)transform.parent).rect;
            float width = parentRect.width;

            for (int i = 0; i < 2; i++)
            {
                UITab tab2 = i == 0 ? oldTab : newTab;
                if (tab2 != null)
                {
                    Vector2 pos = Vector2.zero;
                    // Both tabs sit at tabDist when activ is 0 and drop below the parent's height
                    // as activ reaches 1. i*2-1 gives -1 for the old tab and 1 for the new one, so
                    // they slide on opposite sides.
                    pos.y = Mathf.Lerp(tabDist, -(parentRect.height + tab2.RTInfo.OffsetMax.y), activ);
                    pos.x = width * dir * (i * 2 - 1) * 1 * Easing.PowerInOut(1, 0, 4, tab2.GetActivation(.2f, .2f));
                    tab2.RTInfo.Offset = pos;
                }
            }
            BlackGuard.gameObject.SetActive(oldTab == null && newTab == null && activ < .999f);
        }
        // Pages are notified only on change; oldActiv starts at -1, so the first frame always
        // notifies.
        if (activ != oldActiv)
        {
            EarthUI.NotifyActivation(activ);
            AlienUI.NotifyActivation(activ);
        }
        oldActiv = activ;

        game.UpdateCamera();

        // The spinner needs loading or login in progress and a mostly visible game. The cloud-save
        // button needs a login, saving not yet allowed, and no spinner.
        bool showLoadSpinner = game.Persistence.IsLoadingOrLoggingIn && activ > 0.5f;
        bool showCloudSave = false;

        showCloudSave = !showLoadSpinner && GPGames.Instance.IsLoggedIn && !game.Persistence.CloudSave.AllowSave;

        if (IMG_LoadSpinner != null)
        {
            IMG_LoadSpinner.gameObject.SetActive(showLoadSpinner);
            if (showLoadSpinner)
            {
                Color col = IMG_LoadSpinner.color;
                // Fades in at 2 alpha per second. The angle eases from 0 to -180 within each
                // second: at Time.time % 1 = .5, cos(π/2) is 0, so the angle is -90.
                IMG_LoadSpinner.color = col.SetA(Mathf.Clamp01(col.a + Time.deltaTime * 2));
                IMG_LoadSpinner.transform.localRotation = Quaternion.AngleAxis((.5f - .5f * Mathf.Cos(Time.time % 1 * 3.1415927f)) * -180, Vector3.forward);
            }
            else
            {
                IMG_LoadSpinner.color = IMG_LoadSpinner.color.SetA(0);
            }
        }
        if (BTN_CloudSave != null)
        {
            BTN_CloudSave.gameObject.SetActive(showCloudSave && activ > 0.5f);
        }

        if (!menuVisible)
        {
            // The transition advances only while the menu is hidden, and it is ended and dropped
            // once Expired.
            if (transition != null)
            {
                transition.NotifyUpdate();
                if (transition.Expired)
                {
                    transition.End();
                    transition = null;
                }
            }
        }
        else
        {
            if (EarthUI.gameObject.activeSelf)
            {
                EarthUI.gameObject.SetActive(false);
            }
            if (AlienUI.gameObject.activeSelf)
            {
                AlienUI.gameObject.SetActive(false);
            }
        }
    }

    #endregion

    #region Page Interfaces

    public void NavigateToTab(UITab tab)
    {
        // Clicking the open tab closes it and returns to the game.
        if (tab.IsActive)
            CloseTab();
        else
        {
            TabChangeAudio.PlayOrNull();
            tab.NavigateToSelf();
        }
    }

    public void CloseTab()
    {
        NavigateToGame();
    }

    #endregion

    #region Grid Interfaces

    public UIGamePage GetMostRecentPage()
    {
        if (EarthUI.TimeSinceActivation < AlienUI.TimeSinceActivation)
            return EarthUI;
        else
            return AlienUI;
    }
    public void NavigateToMenu()
    {
        NavigateToPage(MenuUI);
    }
    public void NavigateToGame()
    {
        // Falls back from the active page to the last active one, then to the most recently
        // activated.
        UIGamePage page = Manager.Active as UIGamePage;
        if (page == null)
            page = Manager.LastActive as UIGamePage;
        if (page == null)
            page = GetMostRecentPage();

        NavigateToPage(page);
    }
    public void NavigateToEarth()
    {
        NavigateToPage(EarthUI);
    }
    public void NavigateToAlien()
    {
        NavigateToPage(AlienUI);
    }

    private void NavigateToPage(UIPage newPage)
    {
        if (transition != null)
        {
            transition.End();
            transition = null;
        }

        // Any running transition is ended first. oldPage is read before NavigateToSelf, so it
        // names the page being left.
        UIPage oldPage = Manager.Active;

        newPage.NavigateToSelf();

        // The Earth/Alien transition plays only between two game pages.
        if (oldPage is UIGamePage && newPage is UIGamePage && EarthAlienTransition != null)
        {
            EarthAlienTransition.Begin(oldPage as UIGamePage, newPage as UIGamePage);
            transition = EarthAlienTransition;
        }

        UpdateGOUpdates();
    }
    private void UpdateGOUpdates()
    {
        UIGamePage newPage = GetMostRecentPage();

        for (int i = 0; i < GO_Earth.Length; i++)
            GO_Earth[i].SetActive(newPage == EarthUI);
        for (int i = 0; i < GO_Alien.Length; i++)
            GO_Alien[i].SetActive(newPage == AlienUI);
    }

    #endregion
    #region Small Interfaces

    /// <summary>
    /// Performs the same collapse as LateUpdate's tab branch, but toward a fixed offset of 2000 and
    /// using the caller's fraction: 1 jumps there and 0 leaves the panel where it is.
    /// </summary>
    public void SetBarActivation(float activation)
    {
        Vector2 lmin = Vector2.Lerp(rtInfo.Transform.anchorMin, new Vector2(0, 1), activation);
        Vector2 lmax = Vector2.Lerp(rtInfo.Transform.offsetMin, new Vector2(0, 2000), activation);
        rtInfo.Transform.anchorMin = lmin;
        rtInfo.Transform.offsetMin = lmax;
    }

    #endregion

    #region Supporting

    private static bool Changed(ref long dest, long value)
    {
        if (dest == value)
            return false;
        dest = value;
        return true;
    }
    private static bool Changed(ref int dest, int value)
    {
        if (dest == value)
            return false;
        dest = value;
        return true;
    }

    /// <summary>
    /// Rounds to the step StringifyCost prints in each range, so values that look alike compare
    /// equal. The result counts tenths in every range, so no two ranges meet: 123456 gives 1230000,
    /// 1.23e9 gives 1.2e10, and below 100, where the step is 0.1, 42.37 gives 424.
    /// </summary>
    private static long Shortify(float cost)
    {
        float mod = 10;
        if (cost >= 1E11f)
            mod = 1e9f;
        else if (cost >= 1E9f)
            mod = 1E8f;
        else if (cost >= 1E8f)
            mod = 1E6f;
        else if (cost >= 1E6f)
            mod = 1E5f;
        else if (cost >= 1E5f)
            mod = 1E3f;
        else if (cost >= 5000f)
            mod = 100;
        else if (cost >= 1E2f)
            mod = 1;
        else
            mod = .1f;
        return (long)(Math.Round(cost / mod) * mod * 10);
    }
    private static bool ChangedShortified(ref long dest, long value)
    {
        // Compares the shortened forms but stores the raw value, so dest keeps the value the label
        // was last built from.
        long a = Shortify(dest), b = Shortify(value);
        if (a == b)
            return false;
        dest = value;
        return true;
    }
    private static bool ChangedShortified(ref float dest, float value)
    {
        long a = Shortify(dest), b = Shortify(value);
        if (a == b)
            return false;
        dest = value;
        return true;
    }

    #endregion
}
