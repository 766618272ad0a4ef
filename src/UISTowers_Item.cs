/*
 * Shows one tower-shop row bound to a UISTowers.Item. Each LateUpdate refreshes the icon, the
 * golden styling, the counters, the button states and the prices. Text is rewritten only when a
 * cached value differs. The buy handlers go through Shop.BuyItem and start an icon bounce when a
 * purchase succeeds. An optional overlay offers the ad-rewarded free tower.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;

public class UISTowers_Item : MonoBehaviour {

    #region Variables

    public UISTowers Shop;

    public UIRewardOverlay RewardOverlayPrefab;

    public Image Icon;
    public Text TXT_Title;
    public Text TXT_Description;
    public Text TXT_PurchasedCount;

    public Button BTN_BuyBio;
    private Text TXT_BuyBio;
    public Button BTN_BuyCoin;
    private Text TXT_BuyCoin;
    public Text TXT_BuildCount;
    public Image Notification;

    public Material GoldUIMaterial;
    public Color GoldColour = new Color(1, 0.8f, 0.2f, 1);
    public RectTransform GoldenMarker;
    public Button BTN_GoldToggle;

    public UISTowers.Item Item;

    public UIRewardOverlay RewardUI;
    public TaskItem Task;

    /// <summary>
    /// The -999 starting values make sure the first LateUpdate sees a change and writes every
    /// label.
    /// </summary>
    private int buyCount = -999;
    private int buildCount = -999;
    private long costBio = -999, costCoin = -999;
    /// <summary>
    /// Starting at 0 means the bounce has already died out for rows that have never been bought.
    /// </summary>
    private float buyTime = 0;
    /// <summary>
    /// Passed by ref to the UISInApp button helper, so each row keeps its own button state.
    /// </summary>
    private UISInApp.BuyButtonData buttonData;

    #endregion

    #region Properties

    public TowerType Type { get { return Item.Type; } }

    public void SetValue(UISTowers.Item value) {
        Item = value;
        if (Item != null) {
            // Initial set
            if (TXT_Title != null) { TXT_Title.text = Item.Name; }
            UpdateDescription();
        }
    }

    /// <summary>
    /// Any existing overlay is destroyed first, so passing null only removes it.
    /// </summary>
    public void SetRewardPurchasable(TaskItem task) {
        if (RewardUI != null) {
            GameObject.Destroy(RewardUI.gameObject);
            RewardUI = null;
        }
        if (task != null) {
            RewardUI = RewardOverlayPrefab.Instantiate<UIRewardOverlay>(this.transform, true);
            RewardUI.Initialise(task, this);
            // The new overlay is the last child; this moves it one place back, leaving the
            // previous last child drawn above it.
            RewardUI.transform.SetSiblingIndex(RewardUI.transform.parent.childCount - 2);
        }
    }

    public float TimeSinceBuy { get { return Time.time - buyTime; } }

    #endregion

    #region Unity Methods

    public void OnEnable() {
        if (Item != null) { UpdateDescription(); }
    }

    private void UpdateDescription() {
        if (TXT_Description != null) {
            // Shows "+<income>/s", with " x2" added whenever the type has any golden state.
            TXT_Description.text = "+"+Item.AverageIncomeStr+"/s"+(Type.GoldenState != TowerType.GoldenStates.None ? " x2" : string.Empty);
        }
    }

    public void LateUpdate() {
        Icon.sprite = Item.Thumbnail;
        bool isGolden = Type.GoldenState != TowerType.GoldenStates.None;
        bool isGoldenEnabled = Type.GoldenState == TowerType.GoldenStates.Enabled;
        float beingBought = TimeSinceBuy;
        // A bounce that decays over time: scale = 1 - 0.3*sin(50t)*0.008^t. At t=0.03 this gives
        // about 0.74. By t=1 the swing is only about 0.002.
        Icon.transform.localScale = Vector3.one * (1 - 0.3f * Mathf.Sin(beingBought * 50) * Mathf.Pow(0.008f, beingBought));

        if (Type != null) {
            Icon.material = isGolden ? GoldUIMaterial : null;
        }
        if (GoldenMarker != null) {
            GoldenMarker.gameObject.SetActive(isGoldenEnabled);
        }
        if (BTN_GoldToggle != null && BTN_GoldToggle.interactable != isGolden) {
            BTN_GoldToggle.interactable = isGolden;
        }
        if (TXT_Title != null) {
            TXT_Title.color = isGoldenEnabled ? GoldColour : Color.white;
        }
        if (TXT_Description != null) {
            TXT_Description.color = isGolden ? GoldColour : Color.white;
        }

        // Changed stores the new value in the cache, so the label is formatted only when the count
        // moves.
        if (TXT_PurchasedCount != null && Changed(ref buyCount, Item.BuyCount)) {
            TXT_PurchasedCount.text = string.Format(Scene.Instance.Translations.PurchasedCount, buyCount.ToString());
        }
        if (TXT_BuildCount != null && Changed(ref buildCount, Item.BuildCount)) {
            TXT_BuildCount.text = string.Format(Scene.Instance.Translations.BuiltCount, buildCount.ToString());
        }

        if (BTN_BuyBio != null) {
            SetButtonEnabled(BTN_BuyBio, Shop.CanBuyItem(Item, "bio"));
            if (Changed(ref costBio, Item.CostBio)) {
                // The label is found once, searching inactive children too, and then kept.
                if (TXT_BuyBio == null) { TXT_BuyBio = BTN_BuyBio.GetComponentInChildren<Text>(true); }
                TXT_BuyBio.text = UIGEarth.StringifyCost(costBio);
            }
        }

        if (BTN_BuyCoin != null) {
            SetButtonEnabled(BTN_BuyCoin, Shop.CanBuyItem(Item, "coin"));
            if (Changed(ref costCoin, Item.CostCoin)) {
                if (TXT_BuyCoin == null) { TXT_BuyCoin = BTN_BuyCoin.GetComponentInChildren<Text>(true); }
                TXT_BuyCoin.text = UIGEarth.StringifyCost(costCoin);
            }
        }

        if (Notification != null) {
            Notification.gameObject.SetActive(Shop.IsItemNoteworthy(Item));
        }
    }

    #endregion

    /// <summary>
    /// Types with no golden state cannot toggle. The rest flip between Enabled and Unlocked, and
    /// the game is told about the change.
    /// </summary>
    public void ToggleGolden() {
        if (Type.GoldenState == TowerType.GoldenStates.None) { return; }
        Type.GoldenState = Type.GoldenState == TowerType.GoldenStates.Enabled ? TowerType.GoldenStates.Unlocked : TowerType.GoldenStates.Enabled;
        Shop.Game.UpdateGoldStates(Type);
    }

    private void SetButtonEnabled(Button btn, bool enable) {
        UISInApp.UpdateBuyButtonEnabled(btn, string.Empty, false, enable, ref buttonData);
    }

    public void BuyBio() { if (Shop.BuyItem(this, "bio")) { buyTime = Time.time; } }
    public void BuyCoin() { if (Shop.BuyItem(this, "coin")) { buyTime = Time.time; } }
    /// <summary>
    /// A free reward claim does not start the bounce.
    /// </summary>
    public void BuyReward() { Shop.BuyItem(this, "free"); }
    
    #region Custom Methods

    /// <summary>
    /// Returns true and stores value when it differs from dest. Otherwise it leaves dest unchanged.
    /// </summary>
    private static bool Changed(ref long dest, long value) {
        if (dest == value) {
            return false;
        } else {
            dest = value;
            return true;
        }
    }

    private static bool Changed(ref int dest, int value) {
        if (dest == value) {
            return false;
        } else {
            dest = value;
            return true;
        }
    }

    #endregion

}
