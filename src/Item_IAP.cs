using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// One shop item: its prices, store product, awards and purchase count. A cost of -1 means the
/// item is not sold for that currency, and a product id makes it a real-money item.
/// PurchaseManager grants the awards and keeps the end times of timed ones.
/// </summary>
public class Item_IAP : MonoBehaviour {
    [Serializable]
    public class InAppData {
        public string Name = string.Empty;
        public string Description = string.Empty;
        public string CostStr = string.Empty;
        /// <summary>
        /// Set once the store knows the product.
        /// </summary>
        [NonSerialized] public bool IAPPurchasable;
    }

    /// <summary>
    /// A sale between two UTC times (invariant culture, e.g. "2024-12-24 18:00"). Factor scales
    /// the item's income awards, and BonusItem, when set, is sold instead of the item meanwhile.
    /// </summary>
    [Serializable]
    public class BonusSchedule {
        public Item_IAP BonusItem;
        public string SaleTxtOverride;
        public float Factor = 1;
        public string StartUtc;
        public string EndUtc;
    }

    /// <summary>
    /// Biomass and coins are paid once per purchase. A production factor above 1 lasts Hours from
    /// the purchase (extended by a purchase while it runs), or for good when Hours is 0. AllowDrop
    /// switches on the stages' drop pods.
    /// </summary>
    [Serializable]
    public class AwardData {
        public bool MostPopular;
        public double Biomass;
        public double Coins;
        public float ProductionFactor = 1;
        public float Hours;
        public bool AllowDrop;
    }

    [Serializable]
    public class RequirementData {
        public Item_IAP Prerequisite;
    }

    [Serializable]
    public class RecommendationData {
        public double RequiredCoins;
        public double RequiredBiomass;
    }

    public InAppData Data = new InAppData();
    public string ProductId;
    public ProductType ProductType = ProductType.Consumable;
    public string Code;
    public long BiomassCost = -1;
    public long CoinCost = -1;
    public bool AdPurchasable;
    public bool ShowWhenUnlocked;
    public bool AutoPurchased;
    public string PrereqShortName;
    public Sprite Thumbnail;
    public AudioSourceRandomizer Sound_Purchase;
    public AwardData Awards = new AwardData();
    public RequirementData Requirements = new RequirementData();
    public RecommendationData Recommendations = new RecommendationData();
    public BonusSchedule Bonus;

    [HideInInspector] public int PurchaseCount;

    public bool IsPremium { get { return !string.IsNullOrEmpty(ProductId); } }

    /// <summary>
    /// Needs the prerequisite bought; a non-consumable is sold once.
    /// </summary>
    public bool AvailableForPurchase {
        get {
            if (Requirements.Prerequisite != null && Requirements.Prerequisite.PurchaseCount == 0) return false;
            return ProductType != ProductType.NonConsumable || PurchaseCount == 0;
        }
    }

    /// <summary>
    /// A real-money item is ready only once the store knows it.
    /// </summary>
    public bool ReadyForPurchase { get { return AvailableForPurchase && (!IsPremium || Data.IAPPurchasable); } }

    public bool RecommendationsMet {
        get {
            Game game = Game.Instance;
            return game == null || (game.Coins >= Recommendations.RequiredCoins && game.BioMass >= Recommendations.RequiredBiomass);
        }
    }

    /// <summary>
    /// True while the bonus runs, with its factor and the whole hours left (rounded up). Otherwise
    /// false, with factor 1 and 0 hours.
    /// </summary>
    public bool GetBonusData(out float factor, out int hours) {
        factor = 1;
        hours = 0;
        DateTime start, end, now = DateTime.UtcNow;
        if (Bonus == null || !ParseUtc(Bonus.StartUtc, out start) || !ParseUtc(Bonus.EndUtc, out end) || now < start || now >= end) return false;
        factor = Bonus.Factor;
        hours = (int)Math.Ceiling((end - now).TotalHours);
        return true;
    }

    private static bool ParseUtc(string text, out DateTime time) {
        return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time);
    }
}
