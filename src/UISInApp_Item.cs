/*
 * Shows one shop entry for an in-app item and keeps it current. Initialise binds the shop, item
 * and currency, SetRewardPurchasable attaches or clears a task overlay, and LateUpdate rebuilds
 * the title, description, buy label, button state, glow and sale badge every frame, using the
 * bonus item while a bonus runs. The buy label is rewritten only when a numeric key differs from
 * the one held in cost; the key is built from the currency, cost, task counts or remaining time.
 * NotifyUpgrade hands over from a previous entry, which LateUpdate animates out and destroys, and
 * Buy and BuyReward go through the shop.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;
using System;
using UnityEngine.Purchasing;

public class UISInApp_Item : MonoBehaviour, IInterceptUpgrade
{
    public UIShop Shop;
    public UIRewardOverlay RewardOverlayPrefab;
    public Image Icon;
    public Text TXT_Title;
    public Text TXT_Description;
    public Button BTN_Buy;
    public Image ICO_Buy;
    public Text TXT_Buy;
    public PlayableDirector Playable;
    public DLG_IAPFlashy DialogBox;
    public Text TXT_PrereqTitle;
    public Transform GlowTransform;
    public Sprite Sprite_AdCurrency;
    public Sprite Sprite_ReviewCurrency;
    public Sprite Sprite_BioCurrency;
    public Sprite Sprite_CoinCurrency;
    public Sprite Sprite_IAPCurrency;
    public Image ICO_Notification;
    public Image ICO_Sale;
    public Text ICO_SaleText;
    public Text ICO_SaleTimerText;

    private ColorBlock initialColours;
    public RectTransform PanelTransform;
    public RectTransform PrereqTransform;

    /// <summary>
    /// The entry being replaced after NotifyUpgrade. It is non-null only while LateUpdate runs the
    /// handover animation, which destroys it at the end.
    /// </summary>
    private UISInApp_Item previous;
    private float previousTime;

    /// <summary>
    /// Button state is passed to UISInApp.UpdateBuyButton by reference each frame, so whatever it
    /// stores carries over between calls.
    /// </summary>
    private UISInApp.BuyButtonData btnData;

    public Item_IAP Item;
    public string Currency;
    public UIRewardOverlay RewardUI;

    public void Awake()
    {
        // The button's colours are captured before any update, so every UpdateBuyButton call gets
        // these starting colours.
        initialColours = BTN_Buy.colors;
    }

    public void Initialise(UIShop shop, Item_IAP item, string currency)
    {
        this.Shop = shop;
        this.Item = item;
        this.Currency = currency;
        // SetActive has to run after Item is set, because it reads Item.PrereqShortName.
        // UpdateText then forces the next LateUpdate to rewrite the buy label.
        SetActive(true);
        UpdateText();
    }

    public void SetRewardPurchasable(TaskItem task)
    {
        // Any earlier overlay is destroyed first, so at most one exists. Passing null just clears
        // it, and GetTask then returns null.
        if (RewardUI != null)
        {
            Destroy(RewardUI.gameObject);
            RewardUI = null;
        }

        if (task != null)
        {
            RewardUI = UnityExt.Instantiate(RewardOverlayPrefab,
                transform,
                Currency != "task" && Currency != "claim",
                false);

            RewardUI.Initialise(task, this);
        }

        // Task counts feed the buy-label key, so the key is cleared to make the next LateUpdate
        // redraw the label.
        UpdateText();
    }

    private void UpdateText()
    {
        cost = -9999;
    }

    public void NotifyUpgrade(UISInApp_Item _previous)
    {
        Debug.Log("Upgraded from " + _previous + " to " + this);
        previous = _previous;
        previousTime = Time.time;

        // _previous must not be null, since its transform is read here. LateUpdate uses
        // previousTime to run the 0.3 second handover.
        UISInApp.AppendPrevious(previous.transform as RectTransform, transform as RectTransform);
    }

    public TaskItem GetTask()
    {
        return RewardUI != null ? RewardUI.Task : null;
    }

    private Sprite GetIcon(string currency)
    {
        switch (currency)
        {
            // Only the task case depends on state: it gives the attached task's icon, or none when
            // there is no task. Claim, free and unknown currencies get no sprite.
            case "task":
                {
                    TaskItem task = GetTask();
                    return task != null ? task.Icon : null;
                }
            case "bio": return Sprite_BioCurrency;
            case "coin": return Sprite_CoinCurrency;
            case "$": return Sprite_IAPCurrency;
            default: return null;
        }
    }

    /// <summary>
    /// Cache key for the text last written to TXT_Buy. It starts at -9999, and UpdateText puts it
    /// back, so the next frame always writes.
    /// </summary>
    private long cost = -9999;

    public void LateUpdate()
    {
        if (previous != null)
        {
            // s is eased progress over the 0.3 seconds after NotifyUpgrade. Once it reaches 1, the
            // old entry is destroyed and the handover ends.
            float t = Time.time - previousTime;
            float p = Mathf2.Unlerp(0.0f, 0.3f, t);
            float s = Easing.PowerOut(0.0f, 1.0f, 2.0f, Easing.PowerIn(0.0f, 1.0f, 3.0f, p));

            UISInApp.UpdatePrereqPanel(s, previous.transform as RectTransform, previous.PanelTransform, PanelTransform);

            if (s >= 1)
            {
                Destroy(previous.gameObject);
                previous = null;
            }
        }

        if (Item == null)
        {
            return;
        }

        Item_IAP displayItem = Item;
        float bonusFactor = 1.0f;
        int bonusHours = 0;
        // While GetBonusData reports a bonus and a bonus item is set, the name, costs and end time
        // come from that item. The icon and sale text still read Item.
        if (Item.GetBonusData(out bonusFactor, out bonusHours) && Item.Bonus.BonusItem != null)
        {
            displayItem = Item.Bonus.BonusItem;
        }

        PurchaseManager pmgr = Scene.Instance.Purchases;
        Item_IAP.InAppData data = displayItem.Data;
        TaskItem task = GetTask();
        System.DateTime endTime = pmgr.GetItemEndTime(displayItem);
        string currency = Currency;
        bool onSale = false;

        if (TXT_Title != null)
        {
            TXT_Title.text = data.Name;
        }

        if (TXT_Description != null)
        {
            string description = data.Description;

            // A leading {{Action}} becomes the task's call to action, otherwise Purchase for
            // currency $ and Get for the rest. With currency $ and no task, "{{Action}} 500 coins"
            // reads "Purchase 500 coins".
            if (description.StartsWith("{{Action}}"))
            {
                string prefix = task != null && task.CallToAction != null
                    ? task.CallToAction
                    : currency == "$" ? "Purchase" : "Get";

                description = prefix + description.Substring("{{Action}}".Length);
            }
            // A leading SALE is cut off and the rest trimmed, and onSale is set for the badge. For
            // example, "SALE Big Pack" shows "Big Pack".
            if (description.StartsWith("SALE"))
            {
                onSale = true;
                description = description.Substring(4).Trim();
            }

            TXT_Description.text = description;
        }

        if (Icon != null)
        {
            Icon.sprite = Item.Thumbnail;
        }

        // An entry is unlocked if it is a non-consumable already bought, a timed unlock still
        // running, or auto-purchased. Unlocked entries get no price icon and are passed to the
        // button as not purchasable.
        bool unlocked = (displayItem.ProductType == ProductType.NonConsumable && displayItem.PurchaseCount > 0)
            || endTime > DateTime.UtcNow
            || displayItem.AutoPurchased;

        // A finite end time in the future shows a countdown instead of a price, such as 2h 05m,
        // 45m or 30s.
        if (endTime > DateTime.UtcNow && endTime < DateTime.MaxValue)
        {
            TimeSpan left = endTime - DateTime.UtcNow;

            // The key follows the minute part, so the text updates about once a minute. When the
            // minute part is zero, the key follows the rounded total seconds instead and so
            // changes every second.
            int leftMinutes = left.Minutes;
            if (leftMinutes < 1)
            {
                leftMinutes = Mathf.RoundToInt((float)left.TotalSeconds);
            }

            if (Changed(ref cost, -999 - leftMinutes))
            {
                TXT_Buy.text = left.TotalMinutes < 1
                    ? left.TotalSeconds.ToString("00") + "s"
                    : left.TotalHours < 1
                        ? left.Minutes.ToString("00") + "m"
                        : Mathf.Floor((float)left.TotalHours) + "h " + left.Minutes.ToString("00") + "m";
            }
        }
        else
        {
            // Each currency has its own key: free is 0, bio and coin use their costs, and claim is
            // ClaimedCount-3000. Task is CompleteCount*10+ClaimedCount-5000, so 2 completions and
            // 1 claim give -4979. $ uses the price text hash plus the unlocked hash, and any other
            // currency keeps its string's hash.
            long id = currency.GetHashCode();
            switch (currency)
            {
                case "free": id = 0; break;
                case "bio": id = displayItem.BiomassCost; break;
                case "coin": id = displayItem.CoinCost; break;
                case "task": id = task == null ? -1 : (task.CompleteCount * 10) + task.ClaimedCount - 5000; break;
                case "claim": id = task == null ? -1 : task.ClaimedCount - 3000; break;
                case "$": id = displayItem.Data.CostStr.GetHashCode() + unlocked.GetHashCode(); break;
            }

            // Auto-purchased items use the fixed key -2 and always read Complete.
            if (Changed(ref cost, displayItem.AutoPurchased ? -2 : id))
            {
                TXT_Buy.text = displayItem.AutoPurchased ? "Complete"
                    : currency == "claim" ? "Claim"
                    : currency == "task" ? task != null ? task.Name : string.Empty
                    : currency == "coin" ? UIGEarth.StringifyCost(displayItem.CoinCost, true)
                    : currency == "bio" ? UIGEarth.StringifyCost(displayItem.BiomassCost, true)
                    : currency == "$" ? unlocked ? "Unlocked" : data.CostStr
                    : currency == "free" ? "Free"
                    : currency == "done" ? "Unlocked"
                    : "---";
            }
        }

        bool isPurchasable = Shop.CanBuyItem(displayItem, currency);

        UISInApp.UpdateGlow(GlowTransform,
            currency == "claim" || currency == "free");

        UISInApp.UpdateBuyButton(BTN_Buy,
            TXT_Buy,
            ICO_Buy,
            initialColours,
            currency,
            unlocked,
            !unlocked && isPurchasable,
            unlocked ? null : GetIcon(currency),
            ref btnData);

        // Buttons are stepped along z by sibling index: index 3 sits at z = -1.2, and each later
        // entry's button sits further toward negative z.
        var position = BTN_Buy.transform.localPosition;
        position.z = transform.GetSiblingIndex() * -0.4f;
        BTN_Buy.transform.localPosition = position;

        if (ICO_Notification != null)
        {
            ICO_Notification.gameObject.SetActive(Shop.IsItemNoteworthy(this));
        }

        if (ICO_Sale != null)
        {
            // The badge shows only for purchasable entries that are on sale, have a bonus factor
            // above 1, or are marked most popular.
            bool saleVisible = isPurchasable;

            if (saleVisible)
            {
                if (onSale || bonusFactor > 1.0f)
                {
                    Item_IAP.BonusSchedule bSched = Item.Bonus;
                    if (ICO_SaleText != null && ICO_Sale.gameObject.activeSelf)
                    {
                        // A bonus factor of 1.5 with no override text gives +50%. A bonus with no
                        // schedule gives BONUS.
                        ICO_SaleText.text = onSale
                            ? "SALE"
                            : bonusFactor > 1.0f
                                ? (bSched == null ? "BONUS" : !string.IsNullOrEmpty(bSched.SaleTxtOverride) ? bSched.SaleTxtOverride : "+" + ((bonusFactor - 1.0f) * 100).ToString() + "%")
                                : string.Empty;

                        ICO_SaleTimerText.text = string.Format("{0} hours left", bonusHours);
                    }
                }
                else
                {
                    if (displayItem.Awards.MostPopular)
                    {
                        ICO_SaleText.text = "MOST";
                        ICO_SaleTimerText.text = "POPULAR";
                    }
                    else
                    {
                        saleVisible = false;
                    }
                }
            }

            ICO_Sale.gameObject.SetActive(saleVisible);
        }
    }

    public void Buy()
    {
        // The purchase goes through the shop when the item's recommendations are met. Otherwise
        // the shop shows its not-recommended prompt instead.
        if (Item.RecommendationsMet)
        {
            Shop.BuyItem(this, null, this);
        }
        else
        {
            Shop.ShowNotRecommended(this);
        }
    }

    public void BuyReward()
    {
        // Reward purchases always use the free currency and pass null where Buy passes this entry.
        Shop.BuyItem(this, "free", null);
    }

    /// <summary>
    /// Stores value and returns true only when it differs from dest, so callers write text only on
    /// a change.
    /// </summary>
    private static bool Changed(ref long dest, long value)
    {
        if (dest == value)
        {
            return false;
        }

        dest = value;
        return true;
    }

    private static bool Changed(ref int dest, int value)
    {
        if (dest == value)
        {
            return false;
        }

        dest = value;
        return true;
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);

        // The prereq layout is adjusted only when activating an entry that has exactly two
        // children.
        if (active && transform.childCount == 2)
        {
            RectTransform prereqT = PrereqTransform;
            RectTransform panelT = PanelTransform;
            Vector2 offsetMin = panelT.offsetMin;

            // With a prereq name, the panel's left edge moves to UISInApp.PrereqPanelOffset and
            // the prereq label is shown. Without one, the edge returns to 0 and the label is
            // hidden.
            if (!string.IsNullOrEmpty(Item.PrereqShortName))
            {
                offsetMin.x = UISInApp.PrereqPanelOffset;
                TXT_PrereqTitle.text = Item.PrereqShortName;
                prereqT.gameObject.SetActive(true);
            }
            else
            {
                offsetMin.x = 0.0f;
                prereqT.gameObject.SetActive(false);
            }

            panelT.offsetMin = offsetMin;
        }
    }

    public void NotifyIncome(int resourceId, double amount)
    {
        // Resources 0 and 1 open the dialog with a +amount format. Any other id is only logged.
        switch (resourceId)
        {
            case 0:
                if (DialogBox != null)
                {
                    DialogBox.InitialiseAndShow(this, resourceId, amount, "+{0}");
                }
                break;

            case 1:
                if (DialogBox != null)
                {
                    DialogBox.InitialiseAndShow(this, resourceId, amount, "+{0}");
                }
                break;

            default:
                UnityEngine.Debug.LogError("Unable to deliver income " + resourceId + ": " + amount);
                break;
        }
    }

    public void NotifyProductionBonus(string id, float amount)
    {
        if (DialogBox != null)
        {
            // The bonus multiplier is shown as a percentage: an amount of 1.25 gives 25 with the
            // +{0}% format.
            DialogBox.InitialiseAndShow(this, 0, 100.0f * (amount - 1.0f), "+{0}%");
        }
    }
}
