/*
 * Runs a shop tab that keeps one visual per shown item, in the same order as Items, and dispatches
 * purchases by a currency string. RefreshList rebuilds the visuals from Items, reusing
 * StaticInstances or cloning the prefabs. It also links tasks in the TaskPurchaseBridge to reward
 * items, which NotifyTaskEnabled picks at random. BuyItem checks CanBuyItem, then charges coins or
 * biomass, claims or starts a task, or passes premium items to the purchase manager, and
 * refreshes. The badge compares a hash of noteworthy slots with the value stored on Deactivate;
 * computing it refreshes the list, which can re-enter NotifyTaskEnabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class UIShop : UITab {
    public Item_IAP[] Items;
    public UISInApp_Item[] StaticInstances;

    public AudioSourceRandomizer Sound_PurchaseDefault;
    public UISInApp_Item ItemPrefab;
    public UISInApp_Item ItemPremiumPrefab;
    public RectTransform ItemListParent;

    public DLG_MessageBox DLG_NotRecommended;

    /// <summary>
    /// Shown visuals in Items order; a visual's index here is its slot in the notification hash.
    /// </summary>
    protected List<UISInApp_Item> visuals = new List<UISInApp_Item>();

    /// <summary>
    /// Clearing a flag removes that currency from GetCurrency and CanBuyItem. The Rewards flag is
    /// checked only in CanBuyItem.
    /// </summary>
    public bool EnableCurrency_Bio = true;
    public bool EnableCurrency_Coin = true;
    public bool EnableCurrency_Rewards = true;
    public bool EnableCurrency_IAP = true;

    public Game Game { get { return Scene.Instance.Game; } }

    //Notification
    public int LastNotificationHash;

    #region ITask disablement

    /// <summary>
    /// Holds task, item and visual triples. NotifyTaskEnabled gives an item only to a task when no
    /// other pair holds it.
    /// </summary>
    private TaskPurchaseBridge<Item_IAP, UISInApp_Item> taskPurchasables = new TaskPurchaseBridge<Item_IAP, UISInApp_Item>();

    #endregion

    /// <summary>
    /// Visuals dropped during one RefreshList pass are kept here until the pass ends. A later item
    /// whose prerequisite was dropped can take that visual over. The list is cleared at the end of
    /// every pass.
    /// </summary>
    private List<UISInApp_Item> toRemove = new List<UISInApp_Item>();

    public void Awake() {
        // Templates are hidden so they never show in the list; only their clones and static
        // instances appear.
        if (ItemPrefab != null) ItemPrefab.gameObject.SetActive(false);
        if (ItemPremiumPrefab != null) ItemPremiumPrefab.gameObject.SetActive(false);

        base.Awake();
    }

    public override void Activate() {
        // Opening the tab rebuilds the list, and UpdateNotificationIcon keeps the badge off while
        // the tab is active.
        base.Activate();
        RefreshList();
    }

    public override void Deactivate() {
        // Stores the hash of what the player saw on leaving in LastNotificationHash. The badge
        // appears later only for a different non-zero hash.
        LastNotificationHash = GetNotificationHash();
        base.Deactivate();
    }

    /// <summary>
    /// Gets whether the task purchasable's item is currently valid (ad purchasable and not already active).
    /// </summary>
    /// <param name="i">Item.</param>
    private bool IsValidRewardPurchasable(Item_IAP i) {
        var pm = Scene.Instance.Purchases;
        return i.AdPurchasable && !pm.IsItemActive(i);
    }

    public void NotifyTaskEnabled(TaskItem task, bool enable) {
        // Null when the task has no pair yet.
        TaskPurchaseBridge<Item_IAP, UISInApp_Item>.TaskPurchasable tpi = taskPurchasables.GetForTask(task);

        if(tpi != null) {
            // Clears the pair's item and visual link when disabling, or when the item stopped
            // being a valid reward purchasable, so a fresh item can be picked below. The pair
            // itself is removed only when disabling.
            if(!enable || (tpi.Item != null && !IsValidRewardPurchasable(tpi.Item))) {
                //Remove (task.AllowAd may have changed)
                if(tpi.Visuals != null) {
                    tpi.Visuals.SetRewardPurchasable(null);
                    tpi.Visuals = null;
                }

                if(tpi.Item != null) {
                    tpi.Item = null;
                }

                if(!enable) {
                    taskPurchasables.Remove(tpi);
                    tpi = null;
                }
            }
        }

        if(enable && tpi == null) {
            tpi = taskPurchasables.Add(task);
        }

        // Picks at random among valid items that no pair holds yet. With Items A, B, C, where B is
        // held elsewhere and C is not AdPurchasable, A is chosen.
        if(enable && tpi.Item == null) {
            var selection = new List<Item_IAP>();

            for(int i = 0; i < Items.Length; i++) {
                var item = Items[i];

                if(IsValidRewardPurchasable(item) && taskPurchasables.GetForItem(item) == null) {
                    selection.Add(item);
                }
            }

            // Returning here leaves the pair with no item and skips the badge update; a later call
            // can fill it in.
            if(selection.Count == 0) {
                return;
            }

            tpi.Item = selection.SelectRandom();
        }

        // The badge update can call RefreshList, which may call this method again for other tasks.
        UpdateNotificationIcon();
    }

    public virtual void RefreshList() {
        //Remove disabled items.
        // Dropping a pair updates the badge, which can refresh the list again and drop other pairs
        // too, so i is kept below the count.
        for(int i = taskPurchasables.Count - 1; i >= 0; i = Math.Min(i, taskPurchasables.Count) - 1) {
            var pair = taskPurchasables[i];
            // A pair is dropped when its task expired or its item is no longer a valid reward
            // purchasable.
            var disabled = pair.Expired;
            if(!disabled && pair.Item != null) {
                disabled = !IsValidRewardPurchasable(pair.Item);
            }

            if(disabled) {
                NotifyTaskEnabled(pair.Task, false);
            }
        }

        // Points at the next slot in visuals to compare. Because visuals stays in Items order,
        // each item checks only that slot. With Items A, B, C and visuals [A, C], B finds C, so if
        // B should be shown it gets a new visual at slot 1, and C is met at slot 2.
        int activeIndex = 0;

        for(int i = 0; i < Items.Length; i++) {
            var item = Items[i];
            var vis = activeIndex < visuals.Count ? visuals[activeIndex] : null;

            // An item is shown when it is buyable, or bought and flagged ShowWhenUnlocked. It also
            // needs some currency or must be AutoPurchased.
            var hasLevel = item.AvailableForPurchase || (item.PurchaseCount > 0 && item.ShowWhenUnlocked);
            var currency = GetCurrency(item);
            var shouldExist = hasLevel && (item.AutoPurchased || currency != "-");

            if(vis != null && vis.Item != item) {
                vis = null;
            }

            // A visual whose item should vanish, or whose currency changed, is queued for removal.
            // A changed item then gets a new visual with the new currency in the same slot.
            if(vis != null && (!shouldExist || vis.Currency != currency)) {
                toRemove.Add(vis);
                visuals.RemoveAt(activeIndex);
                vis = null;
            }

            if(shouldExist && vis == null) {
                //Got to check for removal
                UISInApp_Item upgrade = null;
                // Only visuals queued earlier in this pass are searched, so the prerequisite must
                // come before this item in Items to be taken over. It is then passed to
                // NotifyUpgrade instead of being hidden or destroyed.
                for(int j = 0; j < toRemove.Count; j++) {
                    if(toRemove[j].Item == item.Requirements.Prerequisite) {
                        upgrade = toRemove[j];
                        toRemove.RemoveAt(j);
                        break;
                    }
                }

                // Premium items use the premium prefab when set; everything else, or a missing
                // premium prefab, uses ItemPrefab.
                var prefab = item.IsPremium ? ItemPremiumPrefab : null;
                if(prefab == null) prefab = ItemPrefab;

                // Falls back to the prefab's own parent when no list parent is set.
                Transform unityParent = ItemListParent;
                if(unityParent == null && prefab != null) {
                    unityParent = prefab.transform.parent;
                }

                //Static store scene items
                for(int j = 0; j < StaticInstances.Length; j++) {
                    // Reuses a matching scene instance instead of cloning. There is no break, so
                    // the last match wins.
                    if(StaticInstances[j].Item == item) {
                        vis = StaticInstances[j];
                        vis.transform.SetParent(unityParent, false);
                        vis.gameObject.SetActive(true);
                    }
                }

                if(vis == null && prefab != null) {
                    vis = UnityExt.Instantiate<UISInApp_Item>(prefab, unityParent, false, false);
                }

                // An item with neither a static instance nor a prefab is skipped, and activeIndex
                // does not advance.
                if(vis == null) {
                    continue;
                }

                //Insert in sibling index after the parent prefab to keep same order
                if(prefab != null) {
                    // Keeps clones ordered just after the template. With the prefab at sibling 0,
                    // slot 2 goes to sibling 3.
                    vis.transform.SetSiblingIndex(activeIndex + 1 + prefab.transform.GetSiblingIndex());
                }

                vis.Initialise(this, item, currency);

                if(upgrade != null) {
                    vis.NotifyUpgrade(upgrade);
                }
                visuals.Insert(activeIndex, vis);
            }

            if(vis != null) {
                activeIndex++;
            }
        }

        // Leftover removals are handled here. Static instances are hidden and reparented under the
        // shop so a later pass can reuse them; clones are destroyed.
        for(int i = 0; i < toRemove.Count; i++) {
            bool isStaticInstance = ArrayExt.IndexOf(StaticInstances, toRemove[i]) >= 0;

            if(isStaticInstance) {
                //Reparent to us
                toRemove[i].gameObject.SetActive(false);
                toRemove[i].transform.SetParent(this.transform, false);
            } else {
                Destroy(toRemove[i].gameObject);
            }
        }
        toRemove.Clear();

        //Update

        #region ITask disablement

        for(int i = 0; i < taskPurchasables.Count; i++) {
            var tpi = taskPurchasables[i];


            // Pairs whose visual left the list this pass lose that link. They then relink to the
            // visual showing their item; the last match wins, and the visual is told its task.
            if(tpi.Visuals != null && !visuals.Contains(tpi.Visuals)) {
                tpi.Visuals = null; //We got removed
            }

            if(tpi.Visuals == null) {
                UISInApp_Item vis = null;
                for(int j = 0; j < visuals.Count; j++) {
                    if(visuals[j].Item == tpi.Item) {
                        vis = visuals[j];
                    }
                }

                if(vis != null) {
                    tpi.Visuals = vis;
                    vis.SetRewardPurchasable(tpi.Task);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Refreshes first so the search sees current state, then matches on the item object's name.
    /// Returns null when nothing matches.
    /// </summary>
    public UISInApp_Item GetItem(string name) {
        RefreshList();
        for(int i = 0; i < visuals.Count; i++) {
            if(visuals[i].Item.name == name) {
                return visuals[i];
            }
        }

        return null;
    }

    public virtual string GetCurrency(Item_IAP item) {
        // Coin is tried first, then biomass, then premium. A cost of zero means "free", and a
        // negative cost skips that currency. CoinCost -1 with BiomassCost 0 gives "free". "-"
        // means no currency.
        string currency = EnableCurrency_Coin && item.CoinCost >= 0 ? item.CoinCost > 0 ? "coin" : "free" :
                                EnableCurrency_Bio && item.BiomassCost >= 0 ? item.BiomassCost > 0 ? "bio" : "free" :
                                EnableCurrency_IAP && item.IsPremium ? "$" : "-";

        // An item with no currency but a linked task becomes "claim" while the task has unclaimed
        // completions, otherwise "task". This method never returns "reward".
        if(currency == "-") {
            var task = taskPurchasables.GetForItem(item);
            if(task != null) {
                return task.Task.UnclaimedCount > 0 ? "claim" : "task";
            }
        }
        return currency;
    }

    /// <summary>
    /// Noteworthy visuals are the ones counted in GetNotificationHash.
    /// </summary>
    public virtual bool IsItemNoteworthy(UISInApp_Item vis) {
        Item_IAP item = vis.Item;
        string currency = vis.Currency;
        if(currency == "$") return false; //Revealing purchasable items here would leak IAP information
        if(!item.AvailableForPurchase || !CanBuyItem(item, currency)) return false;
        if(currency == "task") return true; //New task pending, since tasks are given on purchase

        var pm = Scene.Instance.Purchases;

        DateTime end = pm.GetItemEndTime(item);
        if(end > DateTime.UtcNow) return false; //Active items are never noteworthy.

        return true;
    }

    public void ShowNotRecommended(UISInApp_Item item) {
        // Adds one line per shortfall; with no shortfall, only the base sentence is shown.
        string message = string.Empty;
        if(Game.Coins < item.Item.Recommendations.RequiredCoins) {
            message += "\nGet " + item.Item.Recommendations.RequiredCoins + " coins first.";
        }

        if(Game.BioMass < item.Item.Recommendations.RequiredBiomass) {
            message += "\nGet " + item.Item.Recommendations.RequiredBiomass + " biomass first.";
        }

        DLG_NotRecommended.Show("Poor value", "This item would not be value for money!" + message);
    }

    public bool CanBuyItem(UISInApp_Item item) {
        string currency = item.Currency;

        return CanBuyItem(item.Item, currency);
    }

    public virtual bool CanBuyItem(Item_IAP item, string currency) {
        var game = Game;
        // Without a game nothing is buyable. Unknown currencies such as "-" fall through to false.
        if(game == null) {
            return false;
        }

        switch(currency) {
            case "claim":
            case "free":
                return item != null;
            case "reward":
            case "task":
                return item != null && EnableCurrency_Rewards;
            case "$":
                // Premium items also need the IAPPurchasable flag on their data.
                return item != null && EnableCurrency_IAP && item.Data.IAPPurchasable;
            case "bio":
                // The cost must be non-negative and no more than the balance, so a cost of 50 with
                // exactly 50 biomass passes.
                return item != null && EnableCurrency_Bio && item.BiomassCost >= 0 && item.BiomassCost <= game.BioMass;
            case "coin":
                return item != null && EnableCurrency_Coin && item.CoinCost >= 0 && item.CoinCost <= game.Coins;
        }

        return false;
    }

    public virtual void BuyItem(UISInApp_Item itemVis, string currency = null, IInterceptUpgrade intercept = null) {
        if(currency == null) {
            currency = itemVis.Currency;
        }

        Item_IAP item = itemVis.Item;

        float mul;
        int delta;
        // When bonus data is available and a BonusItem is set, that item is checked, charged,
        // granted and used for the sound in place of the shown one.
        if(item.GetBonusData(out mul, out delta) && item.Bonus.BonusItem != null) {
            item = item.Bonus.BonusItem;
        }

        if(CanBuyItem(item, currency)) {
						//Setup the required task for tasks currency.

            var task = itemVis.GetTask();

            //Buy it!

            var pm = Scene.Instance.Purchases;

						bool isTaskCurrency = false;

            // The task comes from the visual and is used by the claim and task cases.
            switch(currency) {
                case "claim":
                    // Unlinks the task from its pair before counting the claim and granting the
                    // item.
                    NotifyTaskEnabled(task, false);
                    task.ClaimedCount++;
                    pm.NotifyPurchase(item, currency);
                    break;
                case "task":
                    //Claim complete
                    task.BeginDlg(delegate(bool tresult) {
                        if(tresult) {
                            task.CompleteCount++;
                        }

                        //Refresh our item so it get changed to a claim (if task was completed)
                        Debug.Log("Task complete");
                        Invoke("RefreshList", 1f);
                    });
										isTaskCurrency = true;
                    break;
                case "reward":
                case "free":
                    pm.NotifyPurchase(item, currency);
                    break;
                case "bio":
                    Game.NotifyBioMassConsume(item.BiomassCost);
                    pm.NotifyPurchase(item, currency);
                    break;
                case "coin":
                    Game.NotifyCoinConsume(item.CoinCost);
                    pm.NotifyPurchase(item, currency);
                    break;
                case "$":
                    // Granting is left to the purchase manager; nothing is charged or notified
                    // here.
                    pm.PurchaseProductID(item.ProductId, intercept);
                    break;
                default:
                    Debug.LogError("Cannot buy " + itemVis + " with currency " + currency);
                    break;
            }

            // The badge update and the sound run for every currency that passed CanBuyItem,
            // including the task case, whose result arrives later in the dialog callback.
            UpdateNotificationIcon();

            AudioSourceRandomizer sound = item.Sound_Purchase;
            if(sound == null) sound = Sound_PurchaseDefault;

            if(sound != null) sound.Play();

						// Task purchases defer the refresh by one second; all others refresh at
						// once.
						if (isTaskCurrency) {
							Invoke("RefreshList", 1f);
						} else {
							RefreshList();
						}
        }
    }

    /// <summary>
    /// Order-sensitive hash of noteworthy slot indices, each counted from 1. Slots 1 and 3 give
    /// (0*13+2)*13+4 = 30. No noteworthy slot gives 0.
    /// </summary>
    protected virtual int GetNotificationHash() {
        // Refreshing first makes the indices match the current visuals.
        RefreshList();
        int hash = 0;

        for(int i = 0; i < visuals.Count; i++) {
            var visual = visuals[i];

            if(IsItemNoteworthy(visual)) {
                hash = hash * 13 + i + 1;
            }
        }

        return hash;
    }

    public override void UpdateNotificationIcon() {
        bool enabled = false;

        // While the tab is open the badge stays off whatever the hash.
        if(!IsActive) { //Don't display items if we're in the store
            // With slots 1 and 3 noteworthy on leaving, 30 is stored. If slot 2 also becomes
            // noteworthy, the hash becomes ((0*13+2)*13+3)*13+4 = 381, which differs from 30, so
            // the badge shows.
            int hash = GetNotificationHash();

            //Hash is different, update
            enabled = hash != 0 && hash != LastNotificationHash;
        }

        ICO_Notification.gameObject.SetActive(enabled);
    }


}
