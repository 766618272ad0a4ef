/*
 * Builds the whole interface in code. CreateUI adds a UI camera and a scaled canvas, then calls
 * CreateGameUI, CreateMenu and CreateCodeItems, and finally gives the same GUI manager to every
 * page with SetManager. The static ui record carries pages and buttons from one builder to the
 * next, so the call order matters. The Earth page must exist before the resource bar and the tabs,
 * because they take its buttons, and gameUI must be set before any builder binds its methods. The
 * code also needs the cameras and stages made by CreateCameras and CreateStages. Shop entries come
 * from the ShopItem tables: each becomes an Item_IAP purchase record and, for the tabs, a list
 * entry named after its short name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Playables;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// The UI: canvas and UI camera, the game container with the Earth and alien pages, the four tabs
/// (stats, tower shop, upgrades, in-app shop), the menu with its settings panel, and the shop items.
/// Every button is named after what it does, so a person can click it by name.
/// </summary>
public static partial class MainScene
{
    /// <summary>
    /// Holds the pages and buttons that one builder creates and a later builder or click handler
    /// reads. Every field is null until the builder that owns it has run.
    /// </summary>
    class UIParts
    {
        public GUIManagerTE Gui;
        public UIGEarth Earth;
        public UIGAlien Alien;
        public UIMenu Menu;
        public UISettings Settings;
        public UIStats Stats;
        public UISTowers Towers;
        public UIShop Upgrades;
        public UISInApp InApp;
        public UIArtilleryBar Artillery;
        public UIRank Rank;
        public UIBlackHole BlackHole;
        public Button StoreButton, UpgradesButton, InAppButton, StatsButton;
        public Button StoreClose, UpgradesClose;
        public Button NextStage, PrevStage;
        public RectTransform StoreGrid, UpgradesGrid;
        public LayoutGroup StoreLayout;
    }
    /// <summary>
    /// A single shared instance filled in place. Lambdas that read ui.X run at click time, so they
    /// see fields assigned after the lambda was created.
    /// </summary>
    static UIParts ui = new UIParts();

    /// <summary>
    /// The order matters. CreateGameUI sets gameUI, which CreateMenu binds to. ui.Menu only exists
    /// once CreateMenu has run. SetManager comes last, so every page it lists is already built.
    /// </summary>
    static void CreateUI()
    {
        var uiCamera = Obj<Camera>("UICamera", cameras.transform);
        // The UI camera draws only the UI layer. It clears depth but keeps colour, so the canvas
        // is drawn over whatever is already in the colour buffer.
        uiCamera.gameObject.layer = LayerUI;
        uiCamera.cullingMask = 1 << LayerUI;
        uiCamera.clearFlags = CameraClearFlags.Depth;
        cameras.UICamera = uiCamera;

        var canvasRT = Rect("Canvas", null);
        canvas = canvasRT.gameObject.AddComponent<Canvas>();
        // In screen space camera mode, the canvas is rendered through the UI camera set on the
        // next line, not drawn directly on the screen.
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = uiCamera;
        var scaler = canvasRT.gameObject.AddComponent<CanvasScaler>();
        // The reference is 1080 by 1920 portrait. A match of 0.5 blends the width and height
        // ratios logarithmically. For a 1080 by 2400 screen, the ratios are 1 and 1.25, and the
        // canvas scale becomes their geometric mean, about 1.118.
        scaler.referenceResolution = new Vector2(1080, 1920);
        scaler.matchWidthOrHeight = 0.5f;

        var gui = canvasRT.gameObject.AddComponent<GUIManagerTE>();
        gui.Scaler = scaler;
        // The mixer is loaded once and the same object is given to both the GUI manager and the
        // scene settings. If the asset is not found, Resources.Load returns null and both get
        // null.
        gui.Mixer = scene.Settings.Mixer = Resources.Load<AudioMixer>("Mixer");
        ui.Gui = gui;

        // The part of the screen the game view shows through; the main camera renders into it.
        var bounds = UI<UICameraBounds>("GameViewBounds", canvasRT);
        bounds.FullRT = canvasRT;
        // This replaces the empty array that CreateCameras assigned, so CreateCameras must run
        // before CreateUI.
        cameras.CameraBounds = new UICameraBounds[] { bounds };

        // A banner at the top of the screen pushes the UI down: the buffer space's top edge follows
        // the banner's height, and its backing fills the room above it.
        var adSpace = UI<UIAdBufferSpace>("AdBufferSpace", canvasRT);
        adSpace.BufferBacking = Img("BufferBacking", adSpace.transform);
        // Moving the bottom anchor to the parent's top edge, with offsetMax.y at 200, makes the
        // backing cover a strip above the buffer space rather than inside it.
        adSpace.BufferBacking.rectTransform.anchorMin = new Vector2(0, 1);
        adSpace.BufferBacking.rectTransform.offsetMax = new Vector2(0, 200);
        // Everything else is built under the buffer space, so it moves down with it when a banner
        // appears. The cast requires the object to carry a RectTransform.
        var uiRT = (RectTransform)adSpace.transform;

        CreateGameUI(uiRT);
        CreateMenu(uiRT);
        CreateCodeItems();
        // This is set only after CreateMenu, because ui.Menu is null before that call.
        gameUI.MenuUI = ui.Menu;

        gui.Menu = ui.Menu;
        gui.StartPage = ui.Earth;
        SetManager(gui, ui.Earth, ui.Alien, ui.Menu, ui.Stats, ui.Towers, ui.Upgrades, ui.InApp);
    }

    /// <summary>
    /// Sets the manager on each page in turn. An empty list does nothing, and a null entry would
    /// throw.
    /// </summary>
    static void SetManager(GUIManager manager, params UIPage[] pages)
    {
        for (int i = 0; i < pages.Length; i++)
        {
            pages[i].Manager = manager;
        }
    }

    #region Game container and pages

    /// <summary>
    /// Despite the parameter name, CreateUI passes the buffer space's rect here, not the canvas.
    /// </summary>
    static void CreateGameUI(RectTransform canvasRT)
    {
        gameUI = UI<UIGame>("GameUI", canvasRT);
        var t = gameUI.transform;

        // The game view slides up while a tab is open; the foreground follows it.
        var view = Rect("GameView", t);
        gameUI.GameRTForeground = Rect("GameForeground", t);
        gameUI.BlackGuard = Rect("BlackGuard", t);
        Img("Image", gameUI.BlackGuard);

        // Both game pages are parented to GameView, so they move with it. The Earth page is built
        // first because later lines bind to ui.Earth.
        CreateEarthPage(view);
        CreateAlienPage(view);

        // Resources stay on screen over the tabs, which show prices.
        var bar = Rect("Resources", t, 0.5f, 1, 1080, 120);
        gameUI.TXT_BioMass = Label("BioMass", bar);
        gameUI.TXT_BioMassInc = Label("BioMassIncome", bar);
        gameUI.TXT_BioMassBonus = Label("BioMassBonus", bar);
        gameUI.TXT_Coins = Label("Coins", bar);
        gameUI.IMG_LoadSpinner = Img("LoadSpinner", bar);
        // Converting ui.Earth.EnableCloudSave to a delegate reads ui.Earth now, so CreateEarthPage
        // must already have run, or this line throws.
        gameUI.BTN_CloudSave = Btn("CloudSave", bar, ui.Earth.EnableCloudSave, "Cloud save");

        var zoomer = UI<CoinUIZoomer>("CoinUIZoomer", t);
        // The coin icon template lives under prefabs. CoinShowAnim reuses the same template on the
        // next lines instead of creating a second one.
        zoomer.Prefab = Img("CoinIcon", prefabs).transform;
        gameUI.CoinUIZoomer = zoomer;

        // Coins and biomass earned in the world fly to their counters.
        var coinShow = UI<CoinShowAnim>("CoinShowAnim", t);
        coinShow.Prefab = zoomer.Prefab;
        game.CoinShowAnimator = coinShow;
        var income = UI<IncomeZoomer>("IncomeZoomer", t);
        income.Prefab = Img("BioMassIcon", prefabs).transform;
        game.IncomeAnimator = income;

        var transition = UI<UITEarthAlien>("EarthAlienTransition", t);
        transition.DimGraphic = Img("Dim", transition.transform);
        gameUI.EarthAlienTransition = transition;

        gameUI.EarthUI = ui.Earth;
        gameUI.AlienUI = ui.Alien;

        // The Earth stages show while the Earth page is the most recent game page.
        gameUI.GO_Earth = new GameObject[] { stages[0].transform.parent.gameObject };
        // The home world joins GO_Alien once its scene is loaded (AlienHomeWorldScene).
        gameUI.GO_Alien = new GameObject[0];

        // The tabs are built last, because CreateTabs hands each tab the navigation button that
        // CreateEarthPage stored in ui.
        CreateTabs(Rect("Tabs", t));
    }

    static void CreateEarthPage(Transform parent)
    {
        var earth = UI<UIGEarth>("Earth", parent);
        ui.Earth = earth;
        var t = earth.transform;
        earth.Game = game;
        earth.GameCamera = cameras.MainCamera;
        earth.IMG_Dim = Img("Dim", t);
        earth.TopBar = Rect("TopBar", t, 0.5f, 1, 1080, 200);

        var nameHolder = Rect("StageNameHolder", earth.TopBar);
        earth.TXT_StageName = Label("StageName", nameHolder);

        // The same button is kept both in ui and on the page. The lambda looks up ui.Earth at
        // click time instead of capturing the local.
        ui.PrevStage = earth.BTN_StagePrev = Btn("PrevStage", earth.TopBar, () => ui.Earth.DeltaStage(-1), "<");
        ui.NextStage = earth.BTN_StageNext = Btn("NextStage", earth.TopBar, () => ui.Earth.DeltaStage(1), ">");
        // An empty array: stages are changed only through the previous and next buttons.
        earth.BTN_StageButtons = new Button[0];

        // The buttons along the bottom open the tabs and the menu.
        var nav = Rect("Navigation", t, 0.5f, 0, 1080, 160);
        // Lambdas are needed here because ui.Stats, ui.Towers, ui.Upgrades and ui.InApp stay null
        // until CreateTabs runs. Passing them directly now would hand NavigateToTab a null.
        ui.StatsButton = Btn("Stats", nav, () => gameUI.NavigateToTab(ui.Stats), "Command");
        ui.StoreButton = Btn("Store", nav, () => gameUI.NavigateToTab(ui.Towers), "Turrets");
        ui.UpgradesButton = Btn("Upgrades", nav, () => gameUI.NavigateToTab(ui.Upgrades), "Upgrades");
        ui.InAppButton = Btn("InApp", nav, () => gameUI.NavigateToTab(ui.InApp), "Shop");
        // These method groups bind to gameUI immediately, which works because CreateGameUI
        // assigned it before calling this builder.
        Btn("Menu", nav, gameUI.NavigateToMenu, "Menu");
        Btn("Alien", nav, gameUI.NavigateToAlien, "Home world");
        earth.BTN_TabClose = Btn("TabClose", nav, gameUI.CloseTab, "Close");

        CreateDropPodProgress(earth);
        CreateArtilleryBar(earth);
        CreateRank(earth);
        CreateBlackHoleUI(earth);
        CreateCoinPerDay(earth);
    }

    static void CreateDropPodProgress(UIGEarth earth)
    {
        var progress = UI<UIDropPodPorgress>("DropPodProgress", earth.transform);
        progress.gameObject.AddComponent<CanvasGroup>();
        progress.GameUI = earth;
        progress.Rocket = Img("Rocket", progress.transform);
        progress.FullGraphic = Img("PodsFull", progress.transform);

        // The rocket travels along this track, in canvas pixels, as the next pod gets closer.
        var track = UI<Track>("RocketTrack", progress.transform);
        // A single straight node that starts at x = -300 and runs right for 600 units, so the
        // rocket moves from -300 to +300 along the bar.
        track.nodes = new List<Track.Node>()
        {
            new Track.Node() { Position = new Vector2(-300, 0), Direction = Vector2.right, Distance = 600, Radius = 0 },
        };
        progress.Track = track;
        earth.DropPodProgress = progress;
    }

    static void CreateArtilleryBar(UIGEarth earth)
    {
        var bar = UI<UIArtilleryBar>("ArtilleryBar", earth.transform);
        bar.GameUI = earth;
        bar.FillRect = Rect("Fill", bar.transform);
        bar.FillColour = bar.FillRect.gameObject.AddComponent<Image>();
        bar.BTN_Invoke = Btn("Artillery", bar.transform, bar.Invoke, "Artillery");
        // Passing true to GetComponentInChildren also searches inactive children, so the caption
        // is found even if the button starts hidden.
        bar.TXT_Invoke = bar.BTN_Invoke.GetComponentInChildren<Text>(true);
        bar.IMG_Pulse = Img("Pulse", bar.BTN_Invoke.transform);
        ui.Artillery = bar;
    }

    static void CreateRank(UIGEarth earth)
    {
        var rank = UI<UIRank>("Rank", earth.TopBar);
        rank.IMG_RankImage = Img("RankImage", rank.transform);
        rank.IMG_RankPulse = Img("RankPulse", rank.transform);
        rank.ChargeParticles = Obj<ParticleSystem>("ChargeParticles", rank.transform);
        rank.SparkleParticles = Obj<ParticleSystem>("SparkleParticles", rank.transform);
        // Major, Colonel, General and the rank after a restart.
        rank.RankSprites = new Sprite[]
        {
            Resources.Load<Sprite>("Rank0"), Resources.Load<Sprite>("Rank1"),
            Resources.Load<Sprite>("Rank2"), Resources.Load<Sprite>("Rank3"),
        };
        // Four containers, the same count as RankSprites. Each one gets a single "Point" child.
        rank.SparklePointContainers = new Transform[4];
        for (int i = 0; i < rank.SparklePointContainers.Length; i++)
        {
            var c = Rect("SparklePoints" + i, rank.transform);
            Rect("Point", c);
            rank.SparklePointContainers[i] = c;
        }
        ui.Rank = rank;
    }

    static void CreateBlackHoleUI(UIGEarth earth)
    {
        var bh = UI<UIBlackHole>("BlackHoleUI", earth.transform);
        bh.Contents = Rect("Contents", bh.transform);
        bh.TXT_Level = Label("BlackHoleLevel", bh.Contents);
        // bh.Recreate binds to this instance now. The panel's contents sit under Contents rather
        // than directly under the component.
        bh.BTN_Recreate = Btn("Recreate", bh.Contents, bh.Recreate, "Re-create singularity");
        ui.BlackHole = bh;
    }

    static void CreateCoinPerDay(UIGEarth earth)
    {
        // The daily coin panel sits in the top bar next to the rank. It is not stored in ui, so
        // nothing else in this builder reaches it.
        var cpd = UI<UICoinPerDay>("CoinPerDay", earth.TopBar);
        cpd.GameUI = earth;
        cpd.CoinTimer = Rect("CoinTimer", cpd.transform);
        cpd.Progress = Img("Progress", cpd.CoinTimer);
        cpd.Amount = Label("DailyAmount", cpd.CoinTimer);
        cpd.Timer = Label("DailyTimer", cpd.CoinTimer);
    }

    /// <summary>
    /// The alien home-world page starts inactive: enabling it loads the AlienHomeWorld scene.
    /// </summary>
    static void CreateAlienPage(Transform parent)
    {
        var alien = UI<UIGAlien>("AlienPage", parent);
        ui.Alien = alien;
        var t = alien.transform;
        alien.IMG_Dim = Img("AlienDim", t);
        alien.TopBar = Rect("AlienTopBar", t, 0.5f, 1, 1080, 200);
        // NavigateToEarth binds to gameUI here, which is already set because this runs inside
        // CreateGameUI.
        Btn("Earth", alien.TopBar, gameUI.NavigateToEarth, "Earth");

        var bar = UI<UIHPBar>("HPBar", t);
        bar.ChargeBar = Img("Charge", bar.transform);
        // The HP bar is kept inactive because it is only the template assigned to HPBarPrefab, not
        // a bar shown on the page.
        bar.gameObject.SetActive(false);
        alien.HPBarPrefab = bar;

        alien.RT_UnitButtons = Rect("UnitButtons", t, 0.5f, 0, 1080, 160);
        string[] units = { "UnitBots", "UnitSoldiers" }, captions = { "Bots", "Soldiers" };
        alien.UnitButtons = new Button[units.Length];
        for (int i = 0; i < units.Length; i++)
        {
            // A per-iteration copy of the index. Every lambda capturing i would share one variable
            // and see 2 after the loop, so both buttons would select a unit type past the end.
            // With id, "Bots" selects 0 and "Soldiers" selects 1.
            int id = i;
            alien.UnitButtons[i] = Btn(units[i], alien.RT_UnitButtons, () => ui.Alien.SelectUnitType(id), captions[i]);
        }

        // Deactivated only after all its children are built, so the builders above run on an
        // active object.
        alien.gameObject.SetActive(false);
    }

    #endregion

    #region Tabs

    static void CreateTabs(Transform parent)
    {
        // Each tab takes the navigation button created in CreateEarthPage, so these calls depend
        // on that builder having run.
        ui.Stats = CreateStatsTab(parent);
        ui.Towers = CreateTowersTab(parent);
        ui.Upgrades = CreateUpgradesTab(parent);
        ui.InApp = CreateInAppTab(parent);

        // The Stats tab is built first but lists the tower shop's types.
        ui.Stats.TowerShop = ui.Towers;
    }

    /// <summary>
    /// The shared part of a tab: its page fields, the tab button on the Earth page that opens it
    /// (with its badge), the fading tab image and a close button.
    /// </summary>
    static T CreateTab<T>(string name, Transform parent, char id, Button tabButton, string close) where T : UITab
    {
        // The overload for tabs whose close button nobody keeps: the out value is simply dropped.
        Button closeButton;
        return CreateTab<T>(name, parent, id, tabButton, close, out closeButton);
    }

    static T CreateTab<T>(string name, Transform parent, char id, Button tabButton, string close, out Button closeButton) where T : UITab
    {
        var tab = UI<T>(name, parent);
        tab.GameUI = ui.Earth;
        tab.TabId = id;
        tab.TabButton = tabButton;
        tab.TabImage = Img("TabImage", tab.transform);
        // The badge is a child of the tab's navigation button, not of the tab, so it can show
        // while the tab itself is inactive.
        var badge = Img("Badge", tabButton.transform);
        tab.ICO_Notification = badge.gameObject.AddComponent<UINotificationIcon>();
        badge.gameObject.SetActive(false);
        // Every tab's close button calls the same gameUI.CloseTab. Only its object name differs,
        // and that is taken from the close parameter.
        closeButton = Btn(close, tab.transform, gameUI.CloseTab, "Close");
        // Tabs start hidden and are shown only through navigation.
        tab.gameObject.SetActive(false);
        return tab;
    }

    static UIStats CreateStatsTab(Transform parent)
    {
        // Tab ids run '1' to '4' in the order CreateTabs builds the four tabs.
        var stats = CreateTab<UIStats>("CommandHub", parent, '1', ui.StatsButton, "CloseStats");
        var t = stats.transform;

        // Three stat rows, each an image holding a fixed label and an initially empty value text.
        string[] labels = { "Restarts", "Merges", "Fastest round" };
        stats.StatItems = new UIStatItem[labels.Length];
        for (int i = 0; i < labels.Length; i++)
        {
            var img = Img("Stat" + i, t);
            var item = img.gameObject.AddComponent<UIStatItem>();
            item.TXT_Label = Label("Label", img.transform, labels[i]);
            item.TXT_Value = Label("Value", img.transform);
            stats.StatItems[i] = item;
        }

        stats.BTN_TabMissions = Btn("Missions", t, stats.SetTabMissions, "Missions");
        stats.BTN_TabTowers = Btn("TowerList", t, stats.SetTabTowers, "Turrets");
        stats.TabGuard = Img("TabGuard", t);

        stats.TabMissions = CreateMissions(t);
        stats.TabTowers = Rect("TowerListPanel", t);
        stats.ItemListParent = Rect("TowerListItems", stats.TabTowers);
        // The stats list uses the tower row template without buy buttons, since it only displays
        // the types.
        stats.ItemPrefab = CreateTowerRow("StatsRow", stats.ItemListParent, false);
        stats.Items = new List<UISTowers_Item>();
        return stats;
    }

    static UIMissions CreateMissions(Transform parent)
    {
        // Unlike the in-app tab's versions of the same tasks, these pay 5 coins and start visible.
        var missions = UI<UIMissions>("MissionsPanel", parent);
        // Each mission is a store action row on a task; done once, it is claimed for coins.
        missions.Missions = new UIStoreAction[]
        {
            CreateStoreAction("MissionReview", missions.transform, tasks.Review, 5, "REVIEW", true),
            CreateStoreAction("MissionFacebook", missions.transform, tasks.Facebook, 5, "LIKE", true),
            CreateStoreAction("MissionTwitter", missions.transform, tasks.Twitter, 5, "FOLLOW", true),
        };
        return missions;
    }

    static UISTowers CreateTowersTab(Transform parent)
    {
        // The close button comes back through the out parameter into ui.StoreClose, so other code
        // can reach it by field.
        var shop = CreateTab<UISTowers>("TowerShop", parent, '2', ui.StoreButton, "CloseStore", out ui.StoreClose);
        // The tutorial asks for the grid as a LayoutGroup.
        var grid = UI<GridLayoutGroup>("TowerShopGrid", shop.transform);
        ui.StoreLayout = grid;
        ui.StoreGrid = (RectTransform)grid.transform;
        shop.ItemListParent = ui.StoreGrid;
        shop.Items = new List<UISTowers_Item>();
        shop.AdTask = tasks.Advert;
        shop.ItemPrefab = CreateTowerRow("TowerRow", shop.ItemListParent, true);
        // Setting Shop on the template means rows cloned from it start with the same shop
        // reference.
        shop.ItemPrefab.Shop = shop;
        return shop;
    }

    /// <summary>
    /// A row of the tower list. Rows are cloned from this template, so their buttons have the same
    /// names in every row ("BuyBio", "BuyCoin", "GoldToggle"); a click finds the first active row.
    /// </summary>
    static UISTowers_Item CreateTowerRow(string name, Transform parent, bool buttons)
    {
        var rowImg = Img(name, parent);
        var row = rowImg.gameObject.AddComponent<UISTowers_Item>();
        var t = row.transform;
        row.Icon = Img("Icon", t);
        row.TXT_Title = Label("Title", t);
        row.TXT_Description = Label("Description", t);
        row.TXT_PurchasedCount = Label("PurchasedCount", t);
        row.TXT_BuildCount = Label("BuildCount", t);
        row.GoldenMarker = Rect("GoldenMarker", t);
        // Each row gets its own new Material built from the GoldUI shader, so changing one row's
        // material does not affect another row.
        row.GoldUIMaterial = new Material(Resources.Load<Shader>("GoldUI"));
        if (buttons)
        {
            // Buy buttons start with the caption "0" and are wired to this row's own methods.
            row.BTN_BuyBio = Btn("BuyBio", t, row.BuyBio, "0");
            row.BTN_BuyCoin = Btn("BuyCoin", t, row.BuyCoin, "0");
            row.BTN_GoldToggle = Btn("GoldToggle", t, row.ToggleGolden, "Golden");
            row.Notification = Img("RowBadge", t);
            // CreateRewardOverlay builds a fresh object on each call, so every template row gets
            // its own "FreeTowerOverlay".
            row.RewardOverlayPrefab = CreateRewardOverlay("FreeTower");
        }
        return row;
    }

    /// <summary>
    /// The "watch an ad" overlay put on a shop entry; its button sends BuyReward to the entry.
    /// </summary>
    static UIRewardOverlay CreateRewardOverlay(string buttonName)
    {
        var overlay = Prefab<UIRewardOverlay>(buttonName + "Overlay");
        // Adding a RectTransform replaces the plain Transform, so the overlay can be laid out on
        // the canvas. The layer makes the UI camera draw it.
        overlay.gameObject.AddComponent<RectTransform>();
        overlay.gameObject.layer = LayerUI;
        overlay.Icon = Img("Icon", overlay.transform);
        overlay.Glow = Img("Glow", overlay.transform).transform;
        Btn(buttonName, overlay.transform, overlay.Buy, "Watch ad");
        return overlay;
    }

    static UIShop CreateUpgradesTab(Transform parent)
    {
        var shop = CreateTab<UIShop>("UpgradesShop", parent, '3', ui.UpgradesButton, "CloseUpgrades", out ui.UpgradesClose);
        ui.UpgradesGrid = Rect("UpgradesGrid", shop.transform);
        shop.ItemListParent = ui.UpgradesGrid;
        // The upgrades tab has currency IAP switched off. Its items are priced in biomass or
        // coins, or offered for an ad.
        shop.EnableCurrency_IAP = false;
        CreateShopItems(shop, upgradeItems);
        return shop;
    }

    static UISInApp CreateInAppTab(Transform parent)
    {
        var shop = CreateTab<UISInApp>("InAppShop", parent, '4', ui.InAppButton, "CloseInApp");
        var t = shop.transform;
        shop.ItemListParent = Rect("InAppGrid", t);
        CreateShopItems(shop, inAppItems);

        shop.RestorePurchasesPanel = Rect("RestorePanel", t);
        Btn("RestorePurchases", shop.RestorePurchasesPanel, shop.RestorePurchases, "Restore purchases");

        shop.CodePurchasesPanel = Rect("CodePanel", t);
        shop.CodeField = Field("CodeField", shop.CodePurchasesPanel);
        Btn("SubmitCode", shop.CodePurchasesPanel, shop.SubmitCode, "Submit");
        Btn("TwitterCode", shop.CodePurchasesPanel, shop.OpenTwitterFailedCode, "Find codes");

        // These six actions start hidden, because shown defaults to false. Only 2Coins pays coins:
        // 2.
        shop.StoreAction_Review = CreateStoreAction("ActionReview", t, tasks.Review, 0, "REVIEW");
        shop.StoreAction_MoreGames = CreateStoreAction("ActionMoreGames", t, tasks.MoreGames, 0, "MORE GAMES");
        shop.StoreAction_2Coins = CreateStoreAction("Action2Coins", t, tasks.Coins, 2, "CLAIM");
        shop.StoreAction_Welcome = CreateStoreAction("ActionWelcome", t, tasks.Welcome, 0, "VISIT");
        // The welcome offer runs for the first day of the first round.
        shop.StoreAction_Welcome.Timer = 24 * 60 * 60;
        shop.StoreAction_Facebook = CreateStoreAction("ActionFacebook", t, tasks.Facebook, 0, "LIKE");
        shop.StoreAction_Twitter = CreateStoreAction("ActionTwitter", t, tasks.Twitter, 0, "FOLLOW");
        shop.StoreAction_Spacer = Rect("StoreActionSpacer", t);

        // Only the item grid is listed here, so the store actions and the code and restore panels
        // are left as they are.
        shop.HideIfDialog = new GameObject[] { shop.ItemListParent.gameObject };
        return shop;
    }

    /// <summary>
    /// Builds one action panel with its timer, reward text and a button named after the action. The
    /// panel is hidden unless shown is true.
    /// </summary>
    static UIStoreAction CreateStoreAction(string name, Transform parent, TaskItem task, int coins, string cue, bool shown = false)
    {
        var action = UI<UIStoreAction>(name + "Panel", parent);
        action.gameObject.AddComponent<LayoutElement>();
        action.Task = task;
        action.Coins = coins;
        action.TXT_Timer = Label("Timer", action.transform);
        action.TXT_Reward = Label("Reward", action.transform);
        var btn = Btn(name, action.transform, action.Invoke, cue);
        // The caption is found through the button's children, including inactive ones, so the
        // action can change its cue text later.
        action.TXT_ButtonCue = btn.GetComponentInChildren<Text>(true);
        action.gameObject.SetActive(shown);
        return action;
    }

    #endregion

    #region Shop items

    /// <summary>
    /// One shop item: the purchase record (an Item_IAP under the PurchaseManager) and its entry in
    /// the list (a static instance whose buy button is named "Buy" + the item's short name).
    /// </summary>
    class ShopItem
    {
        public string Name, Short, Description;
        /// <summary>
        /// Items that set no price keep -1 in both currencies, and that value is passed unchanged
        /// as BiomassCost and CoinCost.
        /// </summary>
        public long Bio = -1, Coin = -1;
        public string ProductId, Price;
        public ProductType Type = ProductType.Consumable;
        public bool Ad, ShowWhenUnlocked;
        public double AwardBio, AwardCoins, RequiredBio;
        /// <summary>
        /// Factor defaults to 1. Every item that sets no factor passes 1 as its ProductionFactor.
        /// </summary>
        public float Factor = 1, Hours;
        public bool AllowDrop;
    }

    /// <summary>
    /// Descriptions hold an {{Action}} token instead of a verb. "Tower Drop In" is the only item
    /// here with AllowDrop set.
    /// </summary>
    static readonly ShopItem[] upgradeItems =
    {
        new ShopItem() { Name = "Tower Drop In", Short = "TowerDropIn", Description = "{{Action}} a drop pod with a turret every 10 seconds.", Bio = 500, Type = ProductType.NonConsumable, AllowDrop = true, ShowWhenUnlocked = true },
        new ShopItem() { Name = "Double Income", Short = "DoubleIncome", Description = "{{Action}} double income for 1 hour.", Ad = true, Factor = 2, Hours = 1 },
        new ShopItem() { Name = "Production Boost", Short = "ProductionBoost", Description = "{{Action}} 50% more production for 4 hours.", Coin = 10, Factor = 1.5f, Hours = 4 },
        new ShopItem() { Name = "Biomass Crate", Short = "BiomassCrate", Description = "{{Action}} 20000 biomass.", Coin = 5, AwardBio = 20000, RequiredBio = 2000 },
    };

    /// <summary>
    /// These two carry a ProductId and a price string. The upgrade items carry neither.
    /// </summary>
    static readonly ShopItem[] inAppItems =
    {
        new ShopItem() { Name = "Coin Pack", Short = "CoinPack", Description = "{{Action}} 50 coins.", ProductId = "coins_50", Price = "$0.99", AwardCoins = 50 },
        new ShopItem() { Name = "Double Production", Short = "DoubleProduction", Description = "{{Action}} double production forever.", ProductId = "double_production", Price = "$4.99", Type = ProductType.NonConsumable, Factor = 2 },
    };

    static Item_IAP CreateItem(ShopItem s)
    {
        // Each purchase record is a child object of the scene, named after the item.
        var item = Obj<Item_IAP>(s.Name, scene.transform);
        // A null Price becomes string.Empty, so CostStr is never null for upgrade and code items.
        item.Data = new Item_IAP.InAppData() { Name = s.Name, Description = s.Description, CostStr = s.Price ?? string.Empty };
        item.ProductId = s.ProductId;
        item.ProductType = s.Type;
        item.BiomassCost = s.Bio;
        item.CoinCost = s.Coin;
        item.AdPurchasable = s.Ad;
        item.ShowWhenUnlocked = s.ShowWhenUnlocked;
        // The short name is used as the prerequisite key. Code items set no Short, so theirs is
        // null.
        item.PrereqShortName = s.Short;
        item.Awards = new Item_IAP.AwardData()
        {
            Biomass = s.AwardBio, Coins = s.AwardCoins, ProductionFactor = s.Factor, Hours = s.Hours, AllowDrop = s.AllowDrop,
        };
        item.Requirements = new Item_IAP.RequirementData();
        // Only the Biomass Crate sets RequiredBio (2000). Every other item passes 0.
        item.Recommendations = new Item_IAP.RecommendationData() { RequiredBiomass = s.RequiredBio };
        return item;
    }

    /// <summary>
    /// Code-only items: entered in a code field, or unlocked by the tab sequences.
    /// </summary>
    static void CreateCodeItems()
    {
        // Anonymous records pair a display name with the code that unlocks it and the coins it
        // awards.
        var items = new[]
        {
            new { Name = "Bonus 5", Code = "BONUS5", Coins = 5.0 },
            new { Name = "Konami 1", Code = "__KONAMI1", Coins = 10.0 },
            new { Name = "Konami 2", Code = "__KONAMI2", Coins = 20.0 },
        };
        for (int i = 0; i < items.Length; i++)
        {
            // Code items are non-consumable and get no list entry. The returned record is kept
            // only so that Code can be set on the next line.
            var item = CreateItem(new ShopItem() { Name = items[i].Name, Description = "{{Action}} coins.", Type = ProductType.NonConsumable, AwardCoins = items[i].Coins });
            item.Code = items[i].Code;
        }
    }

    /// <summary>
    /// Builds two parallel arrays: items[i] is the purchase record shown by visuals[i]. Entries
    /// start inactive, and the shop keeps both arrays.
    /// </summary>
    static void CreateShopItems(UIShop shop, ShopItem[] defs)
    {
        var items = new Item_IAP[defs.Length];
        var visuals = new UISInApp_Item[defs.Length];
        for (int i = 0; i < defs.Length; i++)
        {
            items[i] = CreateItem(defs[i]);
            // For Short "DoubleIncome" this makes entry "ItemDoubleIncome" with button
            // "BuyDoubleIncome", and CreateItemVisual names its overlay
            // "WatchAdDoubleIncomeOverlay".
            visuals[i] = CreateItemVisual("Item" + defs[i].Short, "Buy" + defs[i].Short, shop.transform);
            visuals[i].Item = items[i];
            visuals[i].Shop = shop;
            visuals[i].gameObject.SetActive(false);
        }
        shop.Items = items;
        shop.StaticInstances = visuals;
    }

    /// <summary>
    /// One director shared by every item entry. It is created on first use.
    /// </summary>
    static PlayableDirector rewardAnimation;

    /// <summary>
    /// The timeline the flashy reward dialog plays, stretched over its container.
    /// </summary>
    static PlayableDirector RewardAnimationPrefab()
    {
        // Unity's overloaded == also treats a destroyed object as null, so the director would be
        // rebuilt after a destroy. Otherwise every call returns the same instance.
        if (rewardAnimation == null)
        {
            var go = Obj("RewardAnimation", prefabs);
            go.AddComponent<RectTransform>();
            go.layer = LayerUI;
            rewardAnimation = go.AddComponent<PlayableDirector>();
        }
        return rewardAnimation;
    }

    static UISInApp_Item CreateItemVisual(string name, string buyName, Transform parent)
    {
        var img = Img(name, parent);
        var vis = img.gameObject.AddComponent<UISInApp_Item>();
        var t = vis.transform;
        // Strips the leading "Buy" (3 characters) from buyName. A name shorter than that would
        // make Substring throw.
        vis.RewardOverlayPrefab = CreateRewardOverlay("WatchAd" + buyName.Substring("Buy".Length));
        vis.PanelTransform = Rect("Panel", t);
        vis.Icon = Img("Icon", vis.PanelTransform);
        vis.TXT_Title = Label("Title", vis.PanelTransform);
        vis.TXT_Description = Label("Description", vis.PanelTransform);
        vis.BTN_Buy = Btn(buyName, vis.PanelTransform, vis.Buy, "Buy");
        vis.TXT_Buy = vis.BTN_Buy.GetComponentInChildren<Text>(true);
        vis.ICO_Buy = Img("CurrencyIcon", vis.BTN_Buy.transform);
        vis.TXT_PrereqTitle = Label("PrereqTitle", vis.PanelTransform);
        vis.GlowTransform = Img("Glow", t).transform;
        vis.ICO_Notification = Img("ItemBadge", t);
        vis.ICO_Sale = Img("Sale", t);
        vis.ICO_SaleText = Label("SaleText", vis.ICO_Sale.transform);
        vis.ICO_SaleTimerText = Label("SaleTimer", vis.ICO_Sale.transform);
        vis.PrereqTransform = Rect("Prereq", t);
        // Every item entry points at the same shared director rather than owning its own.
        vis.Playable = RewardAnimationPrefab();
        return vis;
    }

    #endregion

    #region Menu and settings

    static void CreateMenu(RectTransform canvasRT)
    {
        // The menu is a sibling of the game UI under the buffer space, not a child of it.
        var menu = UI<UIMenu>("MenuPage", canvasRT);
        menu.gameObject.AddComponent<CanvasGroup>();
        ui.Menu = menu;
        var t = menu.transform;
        menu.Game = game;
        menu.GameUI = gameUI;
        menu.MoreGamesTask = tasks.MoreGames;
        menu.ReviewTask = tasks.Review;
        menu.PanelTransform = Rect("MenuPanel", t);
        var p = menu.PanelTransform;

        menu.GP_Panel = Rect("GPPanel", p);
        menu.GP_Login = Btn("GPLogin", menu.GP_Panel, menu.ToggleGPGames, "Login");
        menu.GP_LoginTxt = menu.GP_Login.GetComponentInChildren<Text>(true);
        menu.GP_Username = Label("GPUsername", menu.GP_Panel);
        menu.GP_LoadSpinner = Rect("GPLoadSpinner", menu.GP_Panel);
        var cloud = Btn("CloudSaves", menu.GP_Panel, menu.OpenCloudSaves, "Cloud saves");
        // The cast expects Btn to give every button an Image as its target graphic. Any other
        // graphic would throw here.
        menu.GP_CloudBtn = (Image)cloud.targetGraphic;

        // The order of this list is the order of AnimatedItems. Assignments made inside the
        // initializer store the More Games and Review buttons while the list is being built.
        var buttons = new List<Button>()
        {
            Btn("Achievements", p, menu.OpenAchievements),
            Btn("Leaderboards", p, menu.OpenLeaderboards),
            Btn("Settings", p, menu.OpenSettings),
            (menu.BTN_MoreGames = Btn("MoreGames", p, () => ui.Menu.OpenMore("menu"), "More games")),
            (menu.BTN_Review = Btn("Review", p, menu.OpenReview)),
            Btn("Facebook", p, menu.OpenFacebook),
            Btn("Twitter", p, menu.OpenTwitter),
            Btn("StudioSite", p, menu.OpenAlveLin, "Studio"),
            Btn("Share", p, menu.OpenShare),
            Btn("FactoryReset", p, menu.FactoryReset, "Start over"),
            Btn("Minimise", p, menu.MinimiseOrQuit),
            Btn("Quit", p, menu.Quit),
            Btn("CloseMenu", p, gameUI.NavigateToGame, "Back"),
        };
        // ConvertAll casts each button's transform to RectTransform, keeping the list's order.
        menu.AnimatedItems = buttons.ConvertAll(b => (RectTransform)b.transform).ToArray();
        menu.RT_MoreGamesCue = Rect("MoreGamesCue", menu.BTN_MoreGames.transform);
        menu.RT_MoreGamesCue.gameObject.SetActive(false);

        // Settings are built as a child of the menu before the menu is switched off.
        CreateSettings(menu);
        menu.gameObject.SetActive(false);
    }

    static void CreateSettings(UIMenu menu)
    {
        var settings = UI<UISettings>("SettingsPanel", menu.transform);
        ui.Settings = settings;
        var t = settings.transform;
        settings.DimPanel = Img("SettingsDim", t);
        settings.Panel = Rect("SettingsBox", t);
        var p = settings.Panel;
        settings.SLD_MusicVolume = Sld("MusicVolume", p, settings.MusicVolume_Changed);
        settings.SLD_SoundVolume = Sld("SoundVolume", p, settings.SoundVolume_Changed);
        // The toggles start as the settings do by default, so opening the panel on a new game
        // fires no change handler (each would count as a tap of the code pattern).
        settings.TGL_ScreenShake = Tgl("ScreenShake", p, settings.ScreenShake_Changed, true);
        settings.TGL_BannerNotif = Tgl("Notifications", p, settings.Notifications_Changed, true);
        settings.TGL_BannerAds = Tgl("BannerAds", p, settings.BannerAds_Changed);
        settings.BTN_Reset = Btn("ResetGame", p, menu.BeginReset, "Reset game");
        // This reads ui.Settings at click time, so it hides whichever panel is stored there.
        Btn("CloseSettings", p, () => ui.Settings.gameObject.SetActive(false), "Close");
        // Revealed by the toggle tap pattern; codes typed here are checked every frame.
        settings.INPUT_Code = Field("SettingsCode", p);
        settings.INPUT_Code.gameObject.SetActive(false);

        menu.SettingsUI = settings;
        // The menu and the settings panel hold the same toggle object, not two copies.
        menu.AdsToggle = settings.TGL_BannerAds;
        // Hidden both by itself and through its parent menu, which CreateMenu switches off after
        // this call returns.
        settings.gameObject.SetActive(false);
    }

    #endregion
}
