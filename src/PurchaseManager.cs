using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Records purchases of the shop items, grants their awards and keeps the end times of timed ones.
/// Real-money items go through the store, which answers on a later frame. Items are the children
/// unless set.
/// </summary>
public class PurchaseManager : MonoBehaviour, IStoreListener {
    public Item_IAP[] Items;

    private readonly Dictionary<Item_IAP, DateTime> endTimes = new Dictionary<Item_IAP, DateTime>();
    private IStoreController controller;
    private IExtensionProvider extensions;
    private string interceptProductId;
    private IInterceptUpgrade intercept;

    public void Awake() {
        RequireItems();
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        for (int i = 0; i < Items.Length; i++) {
            if (Items[i].IsPremium) builder.AddProduct(Items[i].ProductId, Items[i].ProductType);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    public void RequireItems() {
        if (Items == null || Items.Length == 0)
            Items = GetComponentsInChildren<Item_IAP>(true);
    }

    public static bool PlatformSupportsRestore(RuntimePlatform platform) {
        return platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.OSXPlayer;
    }

    public bool IsPurchasingInitialised() {
        return controller != null && extensions != null;
    }

    /// <summary>
    /// False when the platform has no restore or the store is not ready. Restored products arrive
    /// later through ProcessPurchase.
    /// </summary>
    public bool RestorePurchases() {
        if (!PlatformSupportsRestore(Application.platform) || !IsPurchasingInitialised()) return false;
        extensions.GetExtension<IAppleExtensions>().RestoreTransactions(result => Debug.Log("Restore purchases finished: " + result));
        return true;
    }

    public Item_IAP GetCodeItem(string code) {
        RequireItems();
        for (int i = 0; i < Items.Length; i++) {
            if (!string.IsNullOrEmpty(Items[i].Code) && Items[i].Code == code) return Items[i];
        }
        return null;
    }

    /// <summary>
    /// Starts a store purchase. On success the item's awards are granted and shown through
    /// intercept; on failure only a log line is written.
    /// </summary>
    public void PurchaseProductID(string productId, IInterceptUpgrade intercept) {
        if (!IsPurchasingInitialised()) {
            Debug.LogWarning("Purchasing is not initialised, cannot buy " + productId);
            return;
        }
        interceptProductId = productId;
        this.intercept = intercept;
        controller.InitiatePurchase(productId);
    }

    public void NotifyPurchase(Item_IAP item, string currency) {
        NotifyPurchase(item, currency, null);
    }

    /// <summary>
    /// Counts the purchase and grants the awards. A running bonus scales the biomass and coins.
    /// </summary>
    public void NotifyPurchase(Item_IAP item, string currency, IInterceptUpgrade intercept) {
        Game game = Game.Instance;
        Item_IAP.AwardData awards = item.Awards;
        float factor;
        int hours;
        item.GetBonusData(out factor, out hours);
        item.PurchaseCount++;

        if (awards.Biomass > 0) {
            game.NotifyBioMassIncome(awards.Biomass * factor);
            if (intercept != null) intercept.NotifyIncome(0, awards.Biomass * factor);
        }
        if (awards.Coins > 0) {
            game.NotifyCoinIncome(awards.Coins * factor);
            if (intercept != null) intercept.NotifyIncome(1, awards.Coins * factor);
        }
        if (awards.ProductionFactor > 1) {
            DateTime now = DateTime.UtcNow;
            DateTime end = GetItemEndTime(item);
            endTimes[item] = awards.Hours <= 0 ? DateTime.MaxValue : (end > now ? end : now).AddHours(awards.Hours);
            if (intercept != null) intercept.NotifyProductionBonus(item.name, awards.ProductionFactor);
        }
        if (awards.AllowDrop) {
            for (int i = 0; i < game.Stages.Length; i++) {
                if (game.Stages[i].BoxDropper != null) game.Stages[i].BoxDropper.AllowDrop = true;
            }
        }
        game.Stats.NotifyUpgradePurchase(item, currency);
    }

    /// <summary>
    /// The end of the item's timed award: MinValue when it never ran, MaxValue when it lasts.
    /// </summary>
    public DateTime GetItemEndTime(Item_IAP item) {
        DateTime end;
        return item != null && endTimes.TryGetValue(item, out end) ? end : DateTime.MinValue;
    }

    public bool IsItemActive(Item_IAP item) {
        return GetItemEndTime(item) > DateTime.UtcNow;
    }

    /// <summary>
    /// The product of the running production awards, 1 when none runs.
    /// </summary>
    public float GetProductionFactor() {
        float factor = 1;
        DateTime now = DateTime.UtcNow;
        foreach (var pair in endTimes) {
            if (pair.Value > now) factor *= pair.Key.Awards.ProductionFactor;
        }
        return factor;
    }

    /// <summary>
    /// The soonest end of a running timed production award, MaxValue when none runs.
    /// </summary>
    public DateTime GetNextProductionFactorTimeout() {
        DateTime next = DateTime.MaxValue;
        DateTime now = DateTime.UtcNow;
        foreach (var pair in endTimes) {
            if (pair.Value > now && pair.Value < next) next = pair.Value;
        }
        return next;
    }

    /// <summary>
    /// Per item, by object name: purchase count and award end time. A null manager keeps the
    /// stream in step. Reading first clears the state, so items missing from the save are unbought.
    /// </summary>
    public static void Serialize(Serializer serializer, PurchaseManager manager) {
        if (manager != null) {
            manager.RequireItems();
            if (serializer.IsReading) {
                for (int i = 0; i < manager.Items.Length; i++) manager.Items[i].PurchaseCount = 0;
                manager.endTimes.Clear();
            }
        }
        int count = manager != null ? manager.Items.Length : 0;
        serializer.Serialize(ref count);
        for (int i = 0; i < count; i++) {
            Item_IAP item = manager != null && i < manager.Items.Length ? manager.Items[i] : null;
            string name = item != null ? item.name : string.Empty;
            if (serializer.Serialize(ref name) && manager != null) {
                item = Array.Find(manager.Items, x => x.name == name);
                if (item == null) Debug.LogError("Unable to find item " + name);
            }
            int purchases = serializer.SerializeInline(item != null ? item.PurchaseCount : 0);
            DateTime end = manager != null ? manager.GetItemEndTime(item) : DateTime.MinValue;
            serializer.Serialize(ref end);
            if (item != null) {
                item.PurchaseCount = purchases;
                if (end != DateTime.MinValue) manager.endTimes[item] = end;
            }
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        this.controller = controller;
        this.extensions = extensions;
        for (int i = 0; i < Items.Length; i++) {
            if (Items[i].IsPremium) Items[i].Data.IAPPurchasable = true;
        }
    }

    /// <summary>
    /// A restored non-consumable that is already owned is not granted again.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
        string id = e.purchasedProduct.definition.id;
        IInterceptUpgrade target = TakeIntercept(id);
        Item_IAP item = Array.Find(Items, x => x.ProductId == id);
        if (item != null && (item.ProductType != ProductType.NonConsumable || item.PurchaseCount == 0))
            NotifyPurchase(item, "$", target);
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason) {
        TakeIntercept(product.definition.id);
        Debug.Log("Purchase of " + product.definition.id + " failed: " + reason);
    }

    private IInterceptUpgrade TakeIntercept(string productId) {
        if (productId != interceptProductId) return null;
        IInterceptUpgrade target = intercept;
        interceptProductId = null;
        intercept = null;
        return target;
    }
}
