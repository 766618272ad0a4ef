/*
 * Builds the game's dialog boxes, tutorial and touch input in code, each created hidden where it
 * needs to be. CreateDialogs creates every box, stores each in the shared dialogs field, lists
 * them all in ui.Gui.Dialogs and finally calls WireDialogs, which hands the boxes to the pages and
 * shop items. CreateTutorial reads dialogs.Message, Confirm, GameFinished and StarterPack, so it
 * must run after CreateDialogs or it would store nulls. CreateInput puts the three touch handlers
 * and their InteractionManager on one object.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// The dialog boxes, the tutorial with its dialog manager and four characters, and the touch
/// handlers of the game view.
/// </summary>
public static partial class MainScene
{
    class DialogParts
    {
        public DLG_MessageBox Message;
        public DLG_ConfirmTxt Confirm;
        public DLG_IdleIncome Collection;
        public DialogBox NoCollection, Reward100, GameFinished;
        public DLG_CloudConflict CloudConflict;
        public DLG_FailedRecreate FailRecreate;
        public DLG_ConfirmTxt ConfirmRecreate;
        public DLG_Confirm Review;
        public DLG_IAPFlashy Flashy;
        public UIStarterPackOffer StarterPack;
        public DLG_Alien_Build AlienBuild;
        public DLG_Alien_Upgrade AlienUpgrade;
    }
    /// <summary>
    /// Filled by CreateDialogs and read by WireDialogs and CreateTutorial; every field is null
    /// until CreateDialogs has run.
    /// </summary>
    static DialogParts dialogs = new DialogParts();

    #region Dialogs

    /// <summary>
    /// A dialog: a dimming background image holding the animated box. Dialogs start hidden.
    /// </summary>
    static T Box<T>(string name, Transform parent, string title, string text) where T : DialogBox
    {
        // The image is the dimming background, and the DialogBox component sits on that same
        // object, with BoxTransform as a child holding the title, text and buttons.
        var img = Img(name, parent);
        var box = img.gameObject.AddComponent<T>();
        box.BoxTransform = Rect("Box", img.transform);
        if (title != null)
            Label("Title", box.BoxTransform, title);
        if (text != null)
            Label("Text", box.BoxTransform, text);
        box.gameObject.SetActive(false);
        return box;
    }

    static void CreateDialogs()
    {
        var root = Rect("Dialogs", canvas.transform);

        // One message box serves every "title + text + OK" message of the game.
        var msg = Box<DLG_MessageBox>("MessageBox", root, null, null);
        msg.TitleText = Label("Title", msg.BoxTransform);
        msg.TextText = Label("Text", msg.BoxTransform);
        Btn("MessageOK", msg.BoxTransform, msg.Hide, "OK");
        dialogs.Message = msg;

        // One confirmation serves every question that is initialised before it is shown.
        dialogs.Confirm = CreateConfirm("ConfirmBox", root, "Confirm", "Cancel", null, null, "Confirm");

        var col = Box<DLG_IdleIncome>("IdleIncome", root, "Welcome back!", "While you were away your turrets collected:");
        col.TXT_Biomas = Label("CollectedBiomass", col.BoxTransform);
        col.RT_Coins = Rect("CoinsRow", col.BoxTransform);
        col.TXT_Coins = Label("CollectedCoins", col.RT_Coins);
        col.TXT_CoinsDesc = Label("CoinsDescription", col.RT_Coins, "Daily coins for {{Days}}");
        var collect = Btn("Collect", col.BoxTransform, col.Hide, "Collect");
        col.EnableIfForeground = new GameObject[] { collect.gameObject };
        dialogs.Collection = col;

        var none = Box<DialogBox>("NoCollection", root, "Welcome back!", "Your turrets collected nothing while you were away.");
        Btn("NoCollectionOK", none.BoxTransform, none.Hide, "OK");
        dialogs.NoCollection = none;

        var reward = Box<DialogBox>("Reward100", root, "Congratulations!", "You reached 100! Thank you for playing.");
        Btn("Reward100OK", reward.BoxTransform, reward.Hide, "OK");
        dialogs.Reward100 = reward;

        var finished = Box<DialogBox>("GameFinished", root, "Well done, Captain!", "You have finished the campaign.");
        Btn("GameFinishedOK", finished.BoxTransform, finished.Hide, "OK");
        dialogs.GameFinished = finished;

        var cloud = Box<DLG_CloudConflict>("CloudConflict", root, "Cloud save", "Which save do you want to keep?");
        // Two columns, "LocalSave" and "CloudSave", each with its own five labels, so the dialog
        // can show both saves side by side.
        cloud.LocalTexts = CreateSaveTexts("Local", cloud.BoxTransform);
        cloud.CloudTexts = CreateSaveTexts("Cloud", cloud.BoxTransform);
        Btn("KeepLocal", cloud.BoxTransform, cloud.ConfirmLocal, "Keep this device");
        Btn("TakeCloud", cloud.BoxTransform, cloud.ConfirmCloud, "Take cloud save");
        Btn("CloudCancel", cloud.BoxTransform, cloud.Hide, "Cancel");
        dialogs.CloudConflict = cloud;

        var fail = Box<DLG_FailedRecreate>("FailedRecreate", root, "Too unstable", null);
        // An empty array rather than null, so the dialog has no remotely reworded texts.
        fail.RemoteStrings = new UIStoreAction.RemoteString[0];
        fail.TXT_Details = Label("Details", fail.BoxTransform, "The black hole must reach level {{Level}} before the singularity can be re-created.");
        Btn("FailedRecreateOK", fail.BoxTransform, fail.Hide, "OK");
        dialogs.FailRecreate = fail;

        // Unlike the generic Confirm box, this one gets a fixed title and question, so it is shown
        // without being set up first.
        dialogs.ConfirmRecreate = CreateConfirm("ConfirmRecreate", root, "RecreateYes", "RecreateNo",
            "Re-create singularity", "Start a new round with a permanent production bonus?", "Re-create");

        // The review task asks before it opens the store; remote settings may reword the question.
        var review = Box<DLG_Confirm>("ReviewRequest", root, null, null);
        // Each entry pairs a remote settings key with the label it rewords; the label's text as
        // created here is the wording used when no remote value is given.
        review.RemoteStrings = new UIStoreAction.RemoteString[]
        {
            new UIStoreAction.RemoteString() { Key = "ReviewTitle", TextItem = Label("Title", review.BoxTransform, "Battle report") },
            new UIStoreAction.RemoteString() { Key = "ReviewText", TextItem = Label("Text", review.BoxTransform, "Enjoying the fight? Rate us in the store!") },
        };
        Btn("ReviewYes", review.BoxTransform, review.Confirm, "Rate");
        Btn("ReviewNo", review.BoxTransform, review.Hide, "Not now");
        // One assignment stores the same box both as the review task's call to action and in
        // dialogs.Review, so tasks.Review must already exist.
        tasks.Review.DLG_CallToAction = dialogs.Review = review;

        var flashy = Box<DLG_IAPFlashy>("PurchaseReward", root, "Thank you!", null);
        flashy.TXT_Description = Label("Description", flashy.BoxTransform);
        flashy.AnimationContainer = Rect("Animation", flashy.BoxTransform);
        flashy.TXT_Counter = Label("Counter", flashy.BoxTransform);
        Btn("PurchaseRewardOK", flashy.BoxTransform, flashy.Hide, "OK");
        dialogs.Flashy = flashy;

        var pack = Box<UIStarterPackOffer>("StarterPack", root, null, null);
        pack.RT_Content = Rect("Content", pack.BoxTransform);
        pack.Group_Content = pack.RT_Content.gameObject.AddComponent<CanvasGroup>();
        pack.RT_Title = Rect("StarterTitle", pack.RT_Content);
        Label("Text", pack.RT_Title, "Starter pack");
        var packItem = CreateItem(new ShopItem()
        {
            Name = "Starter Pack", Short = "StarterPack", Description = "{{Action}} 100 coins and 100000 biomass.",
            ProductId = "starter_pack", Price = "$1.99", Type = ProductType.NonConsumable, AwardCoins = 100, AwardBio = 100000,
        });
        pack.IAPItem = packItem;
        // The buy button's caption is read from packItem.Data.CostStr at this moment; TXT_Cost
        // keeps the button's Text so the price can be rewritten later.
        var buy = Btn("StarterPackBuy", pack.RT_Content, pack.Buy, packItem.Data.CostStr);
        pack.TXT_Cost = buy.GetComponentInChildren<Text>(true);
        Btn("StarterPackClose", pack.RT_Content, pack.Hide, "No thanks");
        dialogs.StarterPack = pack;

        var build = Box<DLG_Alien_Build>("AlienBuild", root, null, null);
        build.TXT_Title = Label("Title", build.BoxTransform);
        build.TXT_Message = Label("Message", build.BoxTransform);
        build.TXT_Cost = Label("Cost", build.BoxTransform);
        build.IMG_Icon = Img("Icon", build.BoxTransform);
        Btn("Construct", build.BoxTransform, build.Construct, "Build");
        Btn("BuildCancel", build.BoxTransform, build.Hide, "Cancel");
        dialogs.AlienBuild = build;

        var upgrade = Box<DLG_Alien_Upgrade>("AlienUpgrade", root, "Upgrade", null);
        Btn("UpgradeClose", upgrade.BoxTransform, upgrade.Hide, "Close");
        dialogs.AlienUpgrade = upgrade;

        // Lists every field of DialogParts, all fourteen; a dialog added to DialogParts must be
        // added here too.
        ui.Gui.Dialogs = new DialogBox[]
        {
            dialogs.Message, dialogs.Confirm, dialogs.Collection, dialogs.NoCollection, dialogs.Reward100,
            dialogs.GameFinished, dialogs.CloudConflict, dialogs.FailRecreate, dialogs.ConfirmRecreate, dialogs.Review,
            dialogs.Flashy, dialogs.StarterPack, dialogs.AlienBuild, dialogs.AlienUpgrade,
        };

        // Runs last because it reads dialogs fields that are all set above.
        WireDialogs();
    }

    /// <summary>
    /// yes and no are the button object names, accept is the confirm button's caption, and the
    /// cancel caption is always "Cancel".
    /// </summary>
    static DLG_ConfirmTxt CreateConfirm(string name, Transform root, string yes, string no, string title, string text, string accept)
    {
        var box = Box<DLG_ConfirmTxt>(name, root, null, null);
        box.RemoteStrings = new UIStoreAction.RemoteString[0];
        box.TXT_Title = Label("Title", box.BoxTransform, title);
        box.TXT_Text = Label("Text", box.BoxTransform, text);
        var ok = Btn(yes, box.BoxTransform, box.Confirm, accept);
        // GetComponentInChildren with true also finds the Text while the box is still inactive.
        box.TXT_Accept = ok.GetComponentInChildren<Text>(true);
        Btn(no, box.BoxTransform, box.Hide, "Cancel");
        return box;
    }

    static DLG_CloudConflict.ItemTexts CreateSaveTexts(string name, Transform parent)
    {
        var column = Rect(name + "Save", parent);
        return new DLG_CloudConflict.ItemTexts()
        {
            DeviceName = Label("Device", column),
            Date = Label("Date", column),
            Bio = Label("Biomass", column),
            Coin = Label("Coins", column),
            ActiveTime = Label("PlayTime", column),
        };
    }

    /// <summary>
    /// The dialogs the pages and tabs show.
    /// </summary>
    static void WireDialogs()
    {
        // Several pages share one message box or one confirmation; each page sets the box's
        // content before it is shown.
        ui.Earth.DLG_CodeDialog = dialogs.Message;
        ui.Alien.DLG_Build = dialogs.AlienBuild;
        ui.Alien.DLG_Upgrade = dialogs.AlienUpgrade;
        ui.Towers.DLG_GetMoreCoins = dialogs.Confirm;
        ui.Upgrades.DLG_NotRecommended = dialogs.Message;
        ui.InApp.DLG_NotRecommended = dialogs.Message;
        ui.InApp.DLG_RestoreFailed = dialogs.Message;
        ui.InApp.DLG_CodeDialog = dialogs.Message;
        ui.InApp.DLG_CodeFailedDialog = dialogs.Message;
        ui.Menu.DLG_ResetGame = dialogs.Confirm;
        ui.BlackHole.DLG_FailRecreate = dialogs.FailRecreate;
        ui.BlackHole.DLG_ConfirmRecreate = dialogs.ConfirmRecreate;

        // Every static instance of the upgrades and in-app shops gets the same Flashy dialog as
        // its DialogBox.
        var shops = new UIShop[] { ui.Upgrades, ui.InApp };
        for (int i = 0; i < shops.Length; i++)
        {
            for (int j = 0; j < shops[i].StaticInstances.Length; j++)
            {
                shops[i].StaticInstances[j].DialogBox = dialogs.Flashy;
            }
        }
    }

    #endregion

    #region Tutorial

    /// <summary>
    /// The order of these names is the index of each character in dialog.Characters, and the number
    /// of names sets how many characters are made.
    /// </summary>
    static readonly string[] CharacterNames = { "Sergeant", "Officer", "Lieutenant", "Captain" };

    static void CreateTutorial()
    {
        // Speech bubbles take a tap anywhere on them to skip.
        var dlgImg = Img("Speech", canvas.transform);
        var dialog = dlgImg.gameObject.AddComponent<DialogManager>();
        dialog.GameUI = ui.Earth;
        dialog.Characters = new DCharacter[CharacterNames.Length];
        for (int i = 0; i < CharacterNames.Length; i++)
        {
            // Each character gets a CanvasGroup, an avatar, and a speech bubble with its text and
            // tap cue, then starts inactive.
            var c = UI<DCharacter>(CharacterNames[i], dialog.transform);
            c.Group = c.gameObject.AddComponent<CanvasGroup>();
            c.Avatar = Img("Avatar", c.transform);
            c.SpeechBubble = Rect("SpeechBubble", c.transform);
            c.SpeechText = Label("SpeechText", c.SpeechBubble);
            c.TapCue = Label("TapCue", c.SpeechBubble, "Tap to continue");
            c.gameObject.SetActive(false);
            dialog.Characters[i] = c;
        }
        // The rank page and the tutorial are given the same DialogManager.
        ui.Rank.Dialog = dialog;

        var tut = UI<Tutorial>("Tutorial", canvas.transform);
        // The hand's image fades; its child takes the press and drag poses.
        var hand = Img("Hand", prefabs).transform;
        Rect("HandPose", hand);
        tut.HandPrefab = hand;
        tut.Dialog = dialog;
        tut.ShopUI = ui.Towers;
        tut.MessageBox = dialogs.Message;
        tut.StoreButton = ui.StoreButton;
        tut.StoreGrid = ui.StoreLayout;
        tut.StoreCloseButton = ui.StoreClose;
        tut.UpgradesButton = ui.UpgradesButton;
        tut.UpgradesGrid = ui.UpgradesGrid;
        tut.UpgradesCloseButton = ui.UpgradesClose;
        tut.UpgradesUI = ui.Upgrades;
        tut.IAPButton = ui.InAppButton;
        tut.BTN_PreviousStage = ui.PrevStage;
        tut.BTN_NextStage = ui.NextStage;
        tut.RankUI = ui.Rank;
        tut.DLG_ConfirmGeneric = dialogs.Confirm;
        tut.DLG_CastleFusion = dialogs.GameFinished;
        tut.MenuUI = ui.Menu;
        tut.DLG_StarterPack = dialogs.StarterPack;
        // The tutorial is reached by the game through game.Tutorial.
        game.Tutorial = tut;

        // Drawn over everything, the fade-in at the start.
        ui.Gui.WhiteIntro = Img("WhiteIntro", canvas.transform);
    }

    #endregion

    #region Touch input

    /// <summary>
    /// Touches on the game view go to the black hole tap (only on the black hole stage), then to
    /// tower dragging and pod opening, and last to the camera's pinch and swipe.
    /// </summary>
    static void CreateInput()
    {
        // The handlers and their manager share this one GameObject.
        var go = new GameObject("Interaction");
        var blackHoleTap = go.AddComponent<BlackHoleTap>();
        blackHoleTap.GameUI = ui.Earth;
        // stages[3] must be a StageBlackHole; otherwise this explicit cast throws an
        // InvalidCastException.
        blackHoleTap.BlackHoleStage = (StageBlackHole)stages[3];
        var towerDrag = go.AddComponent<TowerDrag>();
        var cameraActions = go.AddComponent<CameraActions>();
        cameraActions.GameUI = ui.Earth;

        var manager = go.AddComponent<InteractionManager>();
        manager.GameUI = gameUI;
        // InteractionManager tries these in array order, so a press first goes to blackHoleTap; if
        // it defers, towerDrag gets Begin and Update in that same frame, and the camera gets what
        // towerDrag defers in turn.
        manager.Handlers = new MonoBehaviour[] { blackHoleTap, towerDrag, cameraActions };
    }

    #endregion
}
