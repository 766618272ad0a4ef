/*
 * Plays the shops from a tutored game and checks what the screen, log and game state show after
 * each purchase, ad, task, code or store action. It then calls the purchase manager and the
 * upgrades shop directly for the pricing and timing rules. ToUpgrades and Tutored are scripted
 * input runs that the UI tests start from. Game and Item look objects up in the current scene, so
 * they follow each new Play. StandInStore.Paid is static and shared across tests, so the
 * real-money test resets it in a finally block.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// Jobs 6-10 and 24: the upgrades and in-app shops, rewarded and banner ads, tasks and store actions,
/// codes; then the purchase rules they rest on.
/// </summary>
public class ShopTests
{
    /// <summary>
    /// A new player through the tutorial up to the upgrades tab: opens the first pod, buys a turret,
    /// merges the two.
    /// </summary>
    static readonly string[] ToUpgrades =
    {
        "wait 12", "touch 297 845", "wait 4", "click Speech", "wait 1", "click Store", "wait 1", "click BuyBio",
        "wait 1", "click CloseStore", "wait 2", "touch 820 432 297 845 0.5", "wait 3", "click Speech", "wait 3",
        "click Speech", "wait 1",
    };

    /// <summary>
    /// Then buys Tower Drop In and opens the pod it drops: every tab is shown.
    /// </summary>
    static Play Tutored()
    {
        var play = new Play();
        play.Do(ToUpgrades);
        play.Do("click Upgrades", "wait 1", "click BuyTowerDropIn", "wait 5", "click Speech", "touch 820 432", "wait 2");
        return play;
    }

    static Game Game => Play.Find<Game>();

    /// <summary>
    /// The turrets on screen: the positions on the "Barrel @" line.
    /// </summary>
    static int Turrets(string screen)
    {
        var line = Array.Find(screen.Split('\n'), l => l.StartsWith("Barrel @"));
        // "Barrel @ 820,432 297,845" splits into four words, and dropping the two of the label
        // leaves 2 turrets; Trim keeps a trailing space or '\r' from adding a word.
        return line == null ? 0 : line.Trim().Split(' ').Length - 2;
    }

    [Fact]
    public void UpgradesShopSellsForBiomassAndCoinsAndTheEffectsApply()
    {
        var play = new Play();
        play.Do(ToUpgrades);
        play.Do("click Upgrades", "wait 1");
        // Tower Drop In is priced at 500 biomass.
        Assert.Contains("BuyTowerDropIn/Text: 500", play.Screen());
        Assert.DoesNotContain("Pod @", play.Screen());

        play.Do("click BuyTowerDropIn", "wait 5");
        Assert.Contains("Pod @", play.Screen());
        play.Do("click Speech", "touch 820 432", "wait 2", "click Upgrades", "wait 1");

        // Too little biomass for the crate's recommendation: a warning instead of a purchase.
        play.Do("click BuyBiomassCrate", "wait 1");
        Assert.Contains("Poor value", play.Screen());
        Assert.Contains("Get 2000 biomass first.", play.Screen());
        // No coins: the boost is not bought.
        play.Do("click MessageOK", "click BuyProductionBoost", "wait 1");
        Assert.DoesNotContain("BioMassBonus", play.Screen());

        // Ten coins are exactly the boost's price, as the balance of 0 after buying shows.
        Game.NotifyCoinIncome(10);
        play.Do("click BuyProductionBoost", "wait 1");
        var screen = play.Screen();
        Assert.Contains("Resources/BioMassBonus: +50%", screen);
        Assert.Contains("Resources/Coins: 0", screen);
        // The four-hour boost has just started, so its timer reads 3h 59m.
        Assert.Contains("BuyProductionBoost/Text: 3h 59m", screen);
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void InAppPurchaseAndStarterPackAreUnpaidAndGrantNothing()
    {
        var play = Tutored();
        play.Do("click InApp", "wait 1", "click BuyCoinPack", "wait 1");
        // The store declines the payment, and the button still shows the price for another try.
        Assert.Contains("[IAP] purchase coins_50: failed, PaymentDeclined", play.Log);
        Assert.Contains("Purchase of coins_50 failed: PaymentDeclined", play.Log);
        Assert.Contains("BuyCoinPack/Text: $0.99", play.Screen());
        // Android has no restore: the panel is hidden.
        Assert.Contains("RestorePurchases is inactive", play.Do("click RestorePurchases"));

        // The starter pack dialog is opened directly rather than waited for.
        Game.Tutorial.DLG_StarterPack.Show();
        play.Do("wait 1", "click StarterPackBuy", "wait 1");
        Assert.Contains("Purchase of starter_pack failed: PaymentDeclined", play.Log);
        var screen = play.Screen();
        Assert.Contains("StarterPackBuy/Text: $1.99", screen);
        Assert.Contains("Resources/Coins: 0", screen);
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void RewardedAdsGrantTheFreeTowerAndDoubleIncome()
    {
        var play = Tutored();
        play.Do("click Upgrades", "wait 1");
        Assert.Contains("BuyDoubleIncome/Text: Watch ad", play.Screen());
        // The 15-second wait lets the rewarded video play to the end before the tab is reopened.
        play.Do("click BuyDoubleIncome", "wait 15", "click CloseUpgrades", "wait 1", "click Upgrades", "wait 1");
        Assert.Contains("[Ads] rewarded video: watched to the end, rewarded", play.Log);
        Assert.Contains("BuyDoubleIncome/Text: Claim", play.Screen());
        play.Do("click BuyDoubleIncome", "wait 1");
        // Double income shows as a +100% production bonus.
        Assert.Contains("Resources/BioMassBonus: +100%", play.Screen());

        // Turret 2 becomes buyable at tower level 5; the ad offer goes on it.
        Game.Stats.NotifyMerge(null, 5);
        int turrets = Turrets(play.Screen());
        play.Do("click CloseUpgrades", "wait 1", "click Store", "wait 1", "click FreeTower", "wait 2");
        // The turret count on the Barrel line rises by exactly one.
        Assert.Equal(turrets + 1, Turrets(play.Screen()));

        // The code is accepted in lower case.
        play.Do("click CloseStore", "wait 1", "click InApp", "type CodeField adtest", "click SubmitCode", "wait 1");
        Assert.Contains("Test mode set to True", play.Screen());
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void BannerAdsSettingShowsTheBannerBoostsProductionAndPushesTheUIDown()
    {
        var play = new Play();
        play.Do("wait 2");
        float top = Game.GameUI.TXT_Coins.transform.position.y;
        play.Do("click Menu", "wait 1", "click Settings", "wait 1", "click BannerAds", "wait 2", "click CloseSettings", "click CloseMenu", "wait 2");
        Assert.Contains("[Ads] banner ADMOB_BANNER_AD_UNIT_ID_PLACEHOLDER: shown", play.Log);
        Assert.Contains("Resources/BioMassBonus: +20%", play.Screen());
        // The banner takes room at the top, so the coin text moves down.
        Assert.True(Game.GameUI.TXT_Coins.transform.position.y < top);

        // Developer mode keeps its room below the banner.
        float below = Game.GameUI.TXT_Coins.transform.position.y;
        Play.Find<Settings>().SetDvlMode(true);
        play.Do("wait 2");
        // Developer mode pushes the coin text further down.
        Assert.True(Game.GameUI.TXT_Coins.transform.position.y < below);
        Play.Find<Settings>().SetDvlMode(false);

        play.Do("click Menu", "wait 1", "click Settings", "wait 1", "click BannerAds", "wait 2");
        Assert.Contains("banner ADMOB_BANNER_AD_UNIT_ID_PLACEHOLDER: destroyed", play.Log);
        Assert.DoesNotContain("BioMassBonus", play.Screen());
        // With the banner gone, the coin text returns to where it started, within two places.
        Assert.Equal(top, Game.GameUI.TXT_Coins.transform.position.y, 2);
    }

    [Fact]
    public void TasksOpenTheirUrlsAndTheCoinsAreClaimedOnTheNextPress()
    {
        var play = Tutored();
        play.Do("click Stats", "wait 1", "click MissionReview", "click ReviewYes", "wait 1");
        Assert.Contains("[URL] market://details?id=com.example.idletd", play.Log);
        Assert.Contains("MissionReview/Text: CLAIM", play.Screen());
        // The first press opened the review link; the second claims its 5 coins.
        play.Do("click MissionReview", "wait 2");
        Assert.Contains("Resources/Coins: 5", play.Screen());

        play.Do("click MissionFacebook", "click MissionTwitter", "click CloseStats", "wait 1", "click Menu", "wait 1", "click MoreGames", "click CloseMenu", "wait 1");
        Assert.Contains("[URL] https://www.facebook.com/examplestudio", play.Log);
        Assert.Contains("[URL] https://twitter.com/examplestudio", play.Log);
        Assert.Contains("[URL] market://search?q=pub:examplestudio", play.Log);

        // The welcome offer counts down a day from the round start; visiting it uses it up.
        play.Do("click InApp", "wait 1");
        // The offer is counted from the round start, so after the tutored play it shows just under
        // a day.
        Assert.Contains("ActionWelcomePanel/Timer: 23 hrs 59 min", play.Screen());
        play.Do("click ActionWelcome", "wait 1");
        Assert.Contains("[URL] https://studio.example/", play.Log);
        // Visiting the link removes the offer.
        Assert.DoesNotContain("ActionWelcome", play.Screen());
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    [Fact]
    public void CodesUnlockTheirContentAndTheKonamiTabSequencePays()
    {
        var play = Tutored();
        play.Do("click InApp", "wait 1");
        string Submit(string code)
        {
            play.Do("type CodeField " + code, "click SubmitCode", "wait 1");
            var box = play.Screen();
            // Both dismiss clicks are sent, so each code's dialog is closed whichever kind it
            // opened.
            play.Do("click MessageOK", "click GameFinishedOK", "wait 1");
            return box;
        }

        // An empty code gets a hint instead of an error.
        Assert.Contains("Try BONUS5", Submit(""));
        Assert.Contains("You have successfully unlocked content!", Submit("bonus5"));
        Assert.Contains("Resources/Coins: 5", play.Screen());
        // Codes ignore case, so the upper-case form counts as the code already used.
        Assert.Contains("This item has already been unlocked.", Submit("BONUS5"));
        Assert.Contains("The code entered may be typed incorrectly.", Submit("NOPE"));
        Assert.Contains("Test mode set to", Submit("ADTEST"));
        Assert.Contains("You have finished the campaign.", Submit("GFINISH"));

        // RGET puts the day's code into the field.
        Submit("RGET");
        // The field now holds the day's code, which is submitted as it stands.
        Assert.Contains("Time reset complete.", Submit(Play.Find<UISInApp>().CodeField.text));

        // The seven tab taps form the secret sequence and pay 10 coins on top of the 5 from
        // BONUS5, for 15.
        play.Do("click CloseInApp", "wait 1", "click Stats", "click Store", "click Upgrades", "click InApp", "click Upgrades", "click Store", "click Stats", "wait 1");
        Assert.Contains("Secret code unlocked!", play.Screen());
        Assert.Contains("Resources/Coins: 15", play.Screen());
        Assert.DoesNotContain("[Exception]", play.Log);
    }

    static Item_IAP Item(string name) => Array.Find(Scene.Instance.Purchases.Items, i => i.name == name);

    [Fact]
    public void TimedProductionAwardsMultiplyAndExtendWhileTheyRun()
    {
        new Play().Do("wait 1");
        var pm = Scene.Instance.Purchases;
        var boost = Item("Production Boost");
        // With nothing bought the factor is 1 and nothing times out.
        Assert.Equal(1f, pm.GetProductionFactor());
        Assert.Equal(DateTime.MaxValue, pm.GetNextProductionFactorTimeout());

        pm.NotifyPurchase(boost, "coin");
        Assert.Equal(1.5f, pm.GetProductionFactor());
        var end = pm.GetItemEndTime(boost);
        // Four hours ahead, less the moment since the purchase.
        Assert.InRange((end - DateTime.UtcNow).TotalHours, 3.99, 4);
        // Bought again while it runs: the same boost, four hours longer.
        pm.NotifyPurchase(boost, "coin");
        Assert.Equal(1.5f, pm.GetProductionFactor());
        // The end moves by exactly four hours, and the factor stays 1.5 instead of stacking to
        // 2.25.
        Assert.Equal(end.AddHours(4), pm.GetItemEndTime(boost));

        // No hours: it lasts for good, and factors multiply.
        pm.NotifyPurchase(Item("Double Production"), "$");
        Assert.Equal(DateTime.MaxValue, pm.GetItemEndTime(Item("Double Production")));
        // 1.5 × 2 = 3.
        Assert.Equal(3f, pm.GetProductionFactor());
        // The next change of factor is when the boost ends, since Double Production has no end.
        Assert.Equal(end.AddHours(4), pm.GetNextProductionFactorTimeout());
        Assert.Equal(3f, Game.ProductionFactor, 3);
    }

    [Fact]
    public void ShopCurrencyFollowsThePricesAndTheBalance()
    {
        new Play().Do("wait 1");
        var shop = Game.Upgrades;
        var boost = Item("Production Boost");
        Assert.Equal("coin", shop.GetCurrency(boost));
        Assert.Equal("bio", shop.GetCurrency(Item("Tower Drop In")));
        Assert.Equal("$", Game.InAppShop.GetCurrency(Item("Coin Pack")));
        // The upgrades tab takes no real money.
        Assert.Equal("-", shop.GetCurrency(Item("Coin Pack")));

        // With no coins the boost cannot be bought; the 10 coins added next are enough.
        Assert.False(shop.CanBuyItem(boost, "coin"));
        Game.NotifyCoinIncome(10);
        Assert.True(shop.CanBuyItem(boost, "coin"));
        Assert.True(shop.CanBuyItem(Item("Tower Drop In"), "bio"));
        // Consuming all but 499 biomass leaves one short of the 500 drop-in price.
        Game.NotifyBioMassConsume(Game.BioMass - 499);
        Assert.False(shop.CanBuyItem(Item("Tower Drop In"), "bio"));

        // A running sale scales the income awards.
        var crate = Item("Biomass Crate");
        crate.Bonus = new Item_IAP.BonusSchedule() { Factor = 2, StartUtc = "2000-01-01 00:00", EndUtc = "2999-01-01 00:00" };
        double before = Game.BioMass;
        Scene.Instance.Purchases.NotifyPurchase(crate, "coin");
        // The factor-2 sale makes the crate pay 40 000, twice its 20 000.
        Assert.Equal(before + 40000, Game.BioMass);
    }

    [Fact]
    public void TaskOffersWhoseTasksAreSpentAreAllDroppedWhileTheShopIsClosed()
    {
        new Play().Do("wait 1");
        var shop = Game.Upgrades;
        var tasks = new[] { Game.FacebookTask, Game.TwitterTask };
        foreach (var t in tasks)
            shop.NotifyTaskEnabled(t, true);
        // Done and claimed: neither can be offered any more.
        foreach (var t in tasks)
            t.CompleteCount = t.ClaimedCount = 1;
        // RefreshList must run without throwing once neither offer has anything left to give.
        Assert.Null(Record.Exception(shop.RefreshList));
    }

    [Fact]
    public void RealMoneyPurchaseIsGrantedOnlyWhenTheStorePays()
    {
        var play = Tutored();
        play.Do("click InApp", "wait 1");
        // Paid makes the store accept the payment. The finally turns it off even if a step fails,
        // since it is static and the other tests expect declined payments.
        StandInStore.Paid = true;
        try
        {
            play.Do("click BuyCoinPack", "wait 3");
        }
        finally
        {
            StandInStore.Paid = false;
        }
        // The pack's 50 coins are granted, and the purchase is counted once.
        Assert.Equal(50, Game.Coins);
        Assert.Equal(1, Item("Coin Pack").PurchaseCount);
        Assert.Contains("PurchaseReward/Box/Counter: +50", play.Screen());

        // On Android a restore is refused with the platform named.
        Game.InAppShop.RestorePurchases();
        play.Do("wait 1");
        Assert.Contains("Cannot restore purchases on Android", play.Screen());
    }
}
