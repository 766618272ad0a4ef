/*
 * Runs the tower shop tab, where each unlocked tower type gets one row that can be bought with bio
 * mass or coins. RequireItems builds AllTowerTypes from the game stages on first need, grows or
 * shrinks the row list to match the unlocked level, and moves the ad-reward overlay onto the right
 * row. BuyItem checks affordability, may show a confirmation dialog that calls it again later,
 * then spawns the tower and charges the currency. Serialize saves and loads the per-type purchase
 * counters. The tab's notification icon counts rows worth attention while the tab is closed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using UnityEngine.Analytics;

public class UISTowers : UITab {

    #region Member Types
    /// <summary>
    /// Binds a row to a tower type by its index into the shop's AllTowerTypes. Every property reads
    /// through to the TowerType on each access, so nothing is cached.
    /// </summary>
    public class Item {
        public UISTowers Shop;
        public int TowerId;

        public Item(UISTowers shop, int id) {
            Shop = shop;
            TowerId = id;
        }

        public TowerType Type { get { return Shop.AllTowerTypes[TowerId]; } }
        public string Name { get { return Type.Name; } }
        public Sprite Thumbnail { get { return Type.Thumbnail; } }

        public float AverageIncome { get { return Type.EstimateAverageIncome(); } }
        public string AverageIncomeStr {
            get { return UIGEarth.StringifyCost(AverageIncome); }
        }
        public int BuyCountBio { get { return Type.BuyCountBio; } }
        public int BuyCountCoin { get { return Type.BuyCountCoin; } }
        public int MergeCount { get { return Type.MergeCount; } }
        public int BuyCount { get { return BuyCountCoin + BuyCountBio; } }
        /// <summary>
        /// Tower purchases in either currency plus towers produced by merging.
        /// </summary>
        public int BuildCount { get { return BuyCount + MergeCount; } }

        /// <summary>
        /// Each currency's price grows 15% per purchase made in that same currency. A base of 100
        /// after 3 bio purchases costs floor(100*1.15^3) = floor(152.09) = 152.
        /// </summary>
        public long CostBio { get { return (long)Math.Floor(Type.CostBio * Mathf.Pow(1.15f, BuyCountBio)); } }
        public long CostCoin { get { return (long)Math.Floor(Type.CostCoin * Mathf.Pow(1.15f, BuyCountCoin)); } }

        public override string ToString() { return Name; }

    }
    #endregion

    #region Variables

    public AudioSourceRandomizer Sound_PurchaseDefault;
    /// <summary>
    /// If left empty, RequireItems fills this from the stage list. A row's TowerId is its index in
    /// this array.
    /// </summary>
    public TowerType[] AllTowerTypes;
    public List<UISTowers_Item> Items;
    public UISTowers_Item ItemPrefab;
    public RectTransform ItemListParent;
    public DLG_ConfirmTxt DLG_GetMoreCoins;

    private int oldUnlockedTowersId = 0;
    private int oldMaxTowerLevel = 0;
    /// <summary>
    /// An ad task. When it is ready, one row gets a reward overlay for a free tower.
    /// </summary>
    public TAdvert AdTask = null;
    /// <summary>
    /// The row that currently carries the reward overlay, or null.
    /// </summary>
    public UISTowers_Item RewardItem = null;

    #endregion

    #region Properties

    public Game Game { get { return Scene.Instance.Game; } }

    public int UnlockedTowersId {
        get {
            // The tower level minus 4, clamped to a valid index: level 6 gives 2, and any level up
            // to 4 gives 0. Returns 0 when there is no game or no stats.
            if (Game == null || Game.Stats == null) { return 0; }
            else { return Mathf.Clamp(Game.Stats.GameTowerLevel - 4, 0, AllTowerTypes.Length - 1); }
        }
    }

    public int MaxTowerId { get { return Game.Stats.MaxTowerLevel; } }

    #endregion

    #region Unity Methods

    public void Awake() {
        // The prefab is only a template. It is hidden here, and each copy is switched on in
        // RequireItems.
        ItemPrefab.gameObject.SetActive(false);
        base.Awake();
    }

    #endregion

    #region Custom Methods
    public override void Activate() {
        base.Activate();
        RequireItems(-1);
    }

    /// <summary>
    /// Brings the list to itemCount entries (by default one past the unlocked id), capped at
    /// AllTowerTypes.Length, then moves the ad-reward overlay onto the right entry.
    /// </summary>
    public void RequireItems(int itemCount = -1) {
        if (AllTowerTypes == null || AllTowerTypes.Length == 0) {
            List<TowerType> list = new List<TowerType>();
            // Types are collected stage by stage in order, so the index order matches the stage
            // order.
            for (int i = 0; i < Game.Stages.Length - 1; ++i) { // Exclude last stage
                list.AddRange(Game.Stages[i].TowerTypes);
            }
            AllTowerTypes = list.ToArray();
        }

        try {
            // if unset, show one more than the unlocked tower id
            if (itemCount == -1) { itemCount = UnlockedTowersId + 1; }

            // Clear additional items
            while (Items.Count > itemCount && Items.Count > 0) {
                var item = Items[Items.Count - 1];
                GameObject.Destroy(item.gameObject);
                Items.RemoveAt(Items.Count - 1);
            }

            // Generate new items
            while (Items.Count < itemCount && Items.Count < AllTowerTypes.Length) {
                var item = ItemPrefab.Instantiate<UISTowers_Item>(ItemListParent, false);
                item.SetValue(new UISTowers.Item(this, Items.Count));
                item.gameObject.SetActive(true);
                Items.Add(item);
            }

            // With the default count, Items has UnlockedTowersId+1 rows, so the reward goes on the
            // last row.
            bool offerReward = AdTask != null && AdTask.GetIsReady() && UnlockedTowersId >= 1;
            var next = offerReward ? Items[UnlockedTowersId] : null;

            // The overlay is only moved when the target row changes, so a call with the same
            // target leaves the existing overlay alone.
            if (RewardItem != null && RewardItem != next) {
                RewardItem.SetRewardPurchasable(null);
                RewardItem = null;
            }
            if (next != null && RewardItem == null) {
                RewardItem = next;
                RewardItem.SetRewardPurchasable(AdTask);
            }
        } catch (Exception e) {
            Debug.LogError("Error in RequireItems: " + e);
        }
    }

    public void Update() {
        // UITab.Update fades the tab image and switches the object off once the fade is done.
        base.Update();
    }

    public bool CanBuyItem(UISTowers.Item item, string currency) {
        Game game = this.Game;
        if (game == null) { return false; }
        switch (currency) {
            case "claim":
            // "claim" and "free" only need a row. Every currency fails when there is no game.
            case "free":        return item != null;
            case "bio":         return item != null && (item.CostBio <= game.BioMass);
            case "coin":        return item != null && (item.CostCoin <= game.Coins);
            default:            return false;
        }
    }

    public UISTowers_Item GetItem(int index) {
        RequireItems(-1);
        return index >= Items.Count ? null : Items[index];
    }

    public bool BuyItem(UISTowers_Item itemVis, string currency, bool confirmed = false) {
        UISTowers.Item item = itemVis.Item;

        // Only a coin shortfall offers the store. A bio shortfall just returns false.
        if (!CanBuyItem(item, currency)) {
            // Unable to buy... check why and do thing.
            switch (currency) {
                case "coin":
                    DLG_GetMoreCoins.Initialise("More coins!", "You don't have enough coins for this item. Would you like to get more from the store?", "Get more");
                    DLG_GetMoreCoins.Show((result) => {
                        if (result) { Game.Instance.InAppShop.NavigateToSelf(); }
                    });
                    break;
                default: break;
            }
            return false;
        }

        // The first coin tower ever bought needs a confirmation. The dialog callback calls BuyItem
        // again with confirmed set, so this call returns false and the caller sees no purchase
        // yet.
        if (currency == "coin" && !confirmed && this.Game.Stats.CoinTowerCount == 0) {
            this.Game.DLG_CoinPurchase.Initialise("Spend coins", "Do you want to buy this turret with coins?", "Confirm");
            this.Game.DLG_CoinPurchase.Show((result) => {
                if (!result) { return; }
                BuyItem(itemVis, currency, true);
            });
            return false;
        }

        bool isFree = currency == "free";

        // The tower is spawned before any charge, so a failed spawn costs nothing. The cost is
        // read before the purchase is recorded below.
        if (Game.SpawnTower(item.Type, isFree) == null) { return false; }

        switch (currency) {
            case "free":        break;
            case "bio":         Game.NotifyBioMassConsume(item.CostBio);    break;
            case "coin":        Game.NotifyCoinConsume(item.CostCoin);      break;
            default:            Debug.LogError("Unable to buy tower with "+currency); break;
        }

        Game.Stats.NotifyTowerPurchase(item.Type, currency);
        UpdateNotificationIcon();

        if (Sound_PurchaseDefault != null) { Sound_PurchaseDefault.Play(); }
        return true;
    }

    /// <summary>
    /// The same pass writes or reads, and the values are applied back to each type. Exactly 18
    /// entries are always processed. With no shop, zeros are written, or the values read are thrown
    /// away.
    /// </summary>
    public static void Serialize(Serializer serializer, UISTowers shop) {
        if (shop != null) { shop.RequireItems(); }
        int count = 18;
        TowerType[] types = shop != null ? shop.AllTowerTypes : null;
        for (int i = 0; i < count; ++i) {
            var type = types != null ? types[i] : null;
            int bb = serializer.SerializeInline(type != null ? type.BuyCountBio : 0);
            int bc = serializer.SerializeInline(type != null ? type.BuyCountCoin : 0);
            int mc = serializer.SerializeInline(type != null ? type.MergeCount : 0);

            TowerType.GoldenStates gold = TowerType.GoldenStates.None;
            // Golden state exists only from format version 12. Older data leaves it as None.
            if (serializer.Version >= 12) { gold = (TowerType.GoldenStates)(byte)serializer.SerializeInline((Int16)(byte)(type != null ? type.GoldenState : 0)); }

            if (type != null) {
                type.BuyCountBio = bb;
                type.BuyCountCoin = bc;
                type.MergeCount = mc;
                type.GoldenState = gold;
                // When reading data of version 12 or older, a stored Enabled state is turned into
                // Unlocked.
                if (serializer.IsReading && serializer.Version <= 12 && type.GoldenState == TowerType.GoldenStates.Enabled) { type.GoldenState = TowerType.GoldenStates.Unlocked; }
            }
        }
    }

    /// <summary>
    /// The reward row always counts. Any other row counts only if it is the newest unlocked type
    /// above id 0, has never been bought, and is affordable with bio.
    /// </summary>
    public bool IsItemNoteworthy(Item item) {
        if (RewardItem != null && RewardItem.Item == item) { return true; }
        if (item.BuyCount > 0) { return false; }
        if (item.TowerId <= 0) { return false; }
        if (item.TowerId != UnlockedTowersId) { return false; }
        return CanBuyItem(item, "bio");
    }

    public override void UpdateNotificationIcon() {
        RequireItems();
        int count = 0;
        // While the tab is open, the count stays 0 and the icon is hidden.
        if (!IsActive) {
            for (int i = 0; i < Items.Count; ++i) {
                if (IsItemNoteworthy(Items[i].Item)) { ++count; }
            }
        }

        ICO_Notification.gameObject.SetActive(count > 0);
    }

	#endregion

}
