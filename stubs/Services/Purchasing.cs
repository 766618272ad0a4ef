// Stand-in for Unity IAP billing (UnityEngine.Purchasing): the store answers unpaid, so a purchase fails and a restore restores nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    // Not Unity IAP: the stand-in's only switch, for tests. A test's own call may set Paid; nothing in the
    // game, the player or a scene sets it. While Paid is false every purchase is declined and a restore
    // restores nothing; while it is true a purchase is paid and a restore gives back every non-consumable.
    public static class StandInStore
    {
        public static bool Paid;
    }

    public enum ProductType
    {
        Consumable,
        NonConsumable,
    }

    /// <summary>
    /// Unity's enum also has Pending, which keeps a purchase open; this stub has only Complete and
    /// never reads what ProcessPurchase returns.
    /// </summary>
    public enum PurchaseProcessingResult
    {
        Complete,
    }

    /// <summary>
    /// Unity gives more failure reasons, such as UserCancelled and Unknown; this stub uses only
    /// these two.
    /// </summary>
    public enum PurchaseFailureReason
    {
        PaymentDeclined,
        ProductUnavailable,
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        /// <summary>
        /// The module is ignored in this stub; in Unity the modules given here choose and configure
        /// the store.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public readonly string id;
        public readonly ProductType type;

        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }
    }

    public class Product
    {
        public readonly ProductDefinition definition;

        internal Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class PurchaseEventArgs
    {
        public readonly Product purchasedProduct;

        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        void InitiatePurchase(string productId);
    }

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public static class UnityPurchasing
    {
        // Initialising always succeeds, on a later frame.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, builder.products);
            Engine.Later(2, () =>
            {
                Store.Print("initialised with " + builder.products.Count + " products");
                listener.OnInitialized(store, store);
            });
        }
    }

    internal class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private readonly IStoreListener listener;
        private readonly List<ProductDefinition> products;

        public Store(IStoreListener listener, List<ProductDefinition> products)
        {
            this.listener = listener;
            this.products = products;
        }

        // The answer comes on a later frame, as a store's would: paid only while StandInStore.Paid is set.
        public void InitiatePurchase(string productId)
        {
            ProductDefinition definition = products.Find(p => p.id == productId);
            var product = new Product(definition ?? new ProductDefinition(productId, ProductType.Consumable));
            Engine.Later(2, () =>
            {
                if (definition == null)
                {
                    Print("purchase " + productId + ": failed, " + PurchaseFailureReason.ProductUnavailable);
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                }
                else if (!StandInStore.Paid)
                {
                    Print("purchase " + productId + ": failed, " + PurchaseFailureReason.PaymentDeclined + " (unpaid)");
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
                else
                {
                    Print("purchase " + productId + ": paid");
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
            });
        }

        public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

        public void RestoreTransactions(Action<bool> callback)
        {
            Engine.Later(2, () =>
            {
                List<ProductDefinition> owned = StandInStore.Paid ? products.FindAll(p => p.type == ProductType.NonConsumable) : new List<ProductDefinition>();
                Print("restore: " + owned.Count + " products restored");
                foreach (ProductDefinition definition in owned)
                    listener.ProcessPurchase(new PurchaseEventArgs(new Product(definition)));
                callback(true);
            });
        }

        internal static void Print(string line) { Console.Out.WriteLine("[IAP] " + line); }
    }
}
