using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The main scene (build scene 0), created in code as the scene file would hold it: the Scene root
/// and its services, the Game with its stages, tower types and prefabs, the cameras, and the UI
/// with its pages, tabs, dialogs and tutorial. Every field is wired here, before Awake runs.
/// Art is left blank: renderers and images are empty placeholders.
/// </summary>
public static partial class MainScene
{
    const int LayerUI = 5;

    /// <summary>
    /// Objects that clones are made from. The holder is inactive, so the prefabs never run.
    /// </summary>
    static Transform prefabs;

    static Scene scene;
    static Game game;
    static CameraManager cameras;
    internal static UIGame gameUI;
    static Canvas canvas;

    public static void Create()
    {
        prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);

        CreateRoot();
        CreateGame();
        CreateCameras();
        CreateStages();
        CreateGamePrefabs();
        CreateUI();
        CreateDialogs();
        CreateTutorial();
        CreateInput();
        WireGame();
    }

    #region Root and services

    static void CreateRoot()
    {
        var go = new GameObject("Scene");
        scene = go.AddComponent<Scene>();
        scene.Settings = go.AddComponent<Settings>();
        scene.TimeQuality = go.AddComponent<TimeQuality>();
        scene.Purchases = go.AddComponent<PurchaseManager>();
        scene.Advertisements = go.AddComponent<AdvertManager>();
        scene.Translations = CreateTranslations(go);
        go.AddComponent<GPGames>();
    }

    /// <summary>
    /// The two shop labels in the eight languages MultiLang knows.
    /// </summary>
    static Translations CreateTranslations(GameObject go)
    {
        var t = go.AddComponent<Translations>();
        t.PurchasedCount = new MultiLang()
        {
            English = "{0} purchased",
            Chinese = "已购买 {0}",
            French = "{0} acheté(s)",
            German = "{0} gekauft",
            Japanese = "{0} 購入済み",
            Korean = "{0} 구매함",
            Polish = "Kupiono: {0}",
            Russian = "Куплено: {0}",
        };
        t.BuiltCount = new MultiLang()
        {
            English = "{0} built",
            Chinese = "已建造 {0}",
            French = "{0} construit(s)",
            German = "{0} gebaut",
            Japanese = "{0} 建造済み",
            Korean = "{0} 건설함",
            Polish = "Zbudowano: {0}",
            Russian = "Построено: {0}",
        };
        return t;
    }

    #endregion

    #region Game

    static void CreateGame()
    {
        var go = new GameObject("Game");
        game = go.AddComponent<Game>();
        scene.Game = game;

        // A fresh game starts with the same 1000 biomass that a restart grants.
        game.BioMassField = new AnimatedField() { Value = 1000 };
        game.CoinsField = new AnimatedField();

        var stats = go.AddComponent<GameStats>();
        // Idle income is collected for at most 8 hours away; one coin is paid per calendar day.
        stats.MaxCollectionTime = 8 * 60 * 60;
        stats.DailyCoins = 1;
        // A drag across drop pods opens them; a merge by hand is followed by up to five automatic
        // merges with the nearest tower of the new type.
        stats.EnableDragOpenGesture = true;
        stats.ComboTower = 5;
        game.Stats = stats;

        game.Persistence = go.AddComponent<Persistence>();
        game.Purchases = scene.Purchases;
        game.Coordinator = Obj<Coordinator>("Coordinator", go.transform);
        game.WindZoom = Obj<WindZoom>("WindZoom", go.transform);
        game.WindZoom.gameObject.AddComponent<MeshFilter>();
        game.WindZoom.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Placeholder;

        CreateTasks(go.transform);
    }

    /// <summary>
    /// The tasks the shop, menu and store actions hand out. TaskManager finds them as its
    /// children; their FileIDs key their counts in the save.
    /// </summary>
    static void CreateTasks(Transform parent)
    {
        var tm = Obj<TaskManager>("TaskManager", parent);
        tm.AndroidAppId = "com.example.idletd";
        tm.iOSAppId = "000000000";
        game.TaskManager = tm;

        var ad = Obj<TAdvert>("Task_Advert", tm.transform);
        ad.FileID = "advert";
        ad.Name = "Watch ad";
        ad.CallToAction = "Watch an ad to";

        var adDouble = Obj<TAdvert>("Task_AdDoubleIncome", tm.transform);
        adDouble.FileID = "advert_double";
        adDouble.Name = "Watch ad";
        adDouble.CallToAction = "Watch an ad to";

        var review = Obj<TReview>("Task_Review", tm.transform);
        review.FileID = "review";
        review.Name = "Review";
        review.CallToAction = "Review us to";
        review.AndroidURL = "market://details?id={{AppId}}";
        review.iOSURL = "itms-apps://itunes.apple.com/app/id{{AppId}}";
        review.WindowsURL = "https://studio.example/";

        var more = Obj<TURL>("Task_MoreGames", tm.transform);
        more.FileID = "moregames";
        more.Name = "More games";
        more.CallToAction = "See our games to";
        more.AndroidURL = "market://search?q=pub:examplestudio";
        more.iOSURL = "https://studio.example/";
        more.WindowsURL = "https://studio.example/";

        var facebook = Obj<TURL>("Task_Facebook", tm.transform);
        facebook.FileID = "facebook";
        facebook.Name = "Like";
        facebook.CallToAction = "Like us to";
        facebook.AndroidURL = facebook.iOSURL = facebook.WindowsURL = "https://www.facebook.com/examplestudio";

        var twitter = Obj<TURL>("Task_Twitter", tm.transform);
        twitter.FileID = "twitter";
        twitter.Name = "Follow";
        twitter.CallToAction = "Follow us to";
        twitter.AndroidURL = twitter.iOSURL = twitter.WindowsURL = "https://twitter.com/examplestudio";

        var welcome = Obj<TURL>("Task_Welcome", tm.transform);
        welcome.FileID = "welcome";
        welcome.Name = "Visit";
        welcome.CallToAction = "Visit us to";
        welcome.AndroidURL = welcome.iOSURL = welcome.WindowsURL = "https://studio.example/";

        // Completed by the game itself (Walter levels), claimed for coins.
        var coins = Obj<TExternal>("Task_2Coins", tm.transform);
        coins.FileID = "walter";
        coins.Name = "Reward";

        game.AdTask_DoubleIncome = adDouble;
        game.ReviewTask = review;
        game.MoreTask = more;
        game.FacebookTask = facebook;
        game.TwitterTask = twitter;

        tasks = new Tasks()
        {
            Advert = ad,
            AdDoubleIncome = adDouble,
            Review = review,
            MoreGames = more,
            Facebook = facebook,
            Twitter = twitter,
            Welcome = welcome,
            Coins = coins,
        };
    }

    struct Tasks
    {
        public TAdvert Advert, AdDoubleIncome;
        public TReview Review;
        public TURL MoreGames, Facebook, Twitter, Welcome;
        public TExternal Coins;
    }
    static Tasks tasks;

    /// <summary>
    /// The Game's references to objects made by the later parts.
    /// </summary>
    static void WireGame()
    {
        game.GameUI = gameUI;
        game.CameraManager = cameras;
        scene.CameraManager = cameras;
        game.CommandHub = ui.Stats;
        game.Shop = ui.Towers;
        game.Upgrades = ui.Upgrades;
        game.InAppShop = ui.InApp;
        game.ArtilleryBar = ui.Artillery;
        game.MessageBox = dialogs.Message;
        game.DLG_NoCollection = dialogs.NoCollection;
        game.DLG_Collection = dialogs.Collection;
        game.DLG_100Reward = dialogs.Reward100;
        game.DLG_CoinPurchase = dialogs.Confirm;
        game.Persistence.DLG_CloudConflict = dialogs.CloudConflict;

        for (int i = 0; i < stages.Length; i++)
        {
            stages[i].DLG_MergeFailed = dialogs.Message;
        }
    }

    #endregion

    #region Helpers

    internal static GameObject Obj(string name, Transform parent)
    {
        var go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent, false);
        return go;
    }

    internal static T Obj<T>(string name, Transform parent) where T : Component
    {
        return Obj(name, parent).AddComponent<T>();
    }

    static Transform Obj(string name, Transform parent, Vector3 localPosition)
    {
        var t = Obj(name, parent).transform;
        t.localPosition = localPosition;
        return t;
    }

    /// <summary>
    /// A UI object stretched over its parent.
    /// </summary>
    internal static RectTransform Rect(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.layer = LayerUI;
        var rt = go.AddComponent<RectTransform>();
        if (parent != null)
            rt.SetParent(parent, false);
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        return rt;
    }

    /// <summary>
    /// A UI object anchored at (ax, ay) of its parent, of the given size in canvas pixels.
    /// </summary>
    static RectTransform Rect(string name, Transform parent, float ax, float ay, float w, float h)
    {
        var rt = Rect(name, parent);
        rt.anchorMin = rt.anchorMax = new Vector2(ax, ay);
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = Vector2.zero;
        return rt;
    }

    static T UI<T>(string name, Transform parent) where T : Component
    {
        return Rect(name, parent).gameObject.AddComponent<T>();
    }

    static Image Img(string name, Transform parent)
    {
        return UI<Image>(name, parent);
    }

    internal static Text Label(string name, Transform parent, string text = "")
    {
        var t = UI<Text>(name, parent);
        t.text = text;
        return t;
    }

    /// <summary>
    /// A button with an Image as its target graphic and a child Text, clicked by its name.
    /// </summary>
    internal static Button Btn(string name, Transform parent, UnityAction onClick, string label = null)
    {
        var img = Img(name, parent);
        var btn = img.gameObject.AddComponent<Button>();
        btn.targetGraphic = img;
        Label("Text", img.transform, label ?? name);
        if (onClick != null)
        {
            // A method of a scene object is wired as the editor wires it (and follows clones);
            // a handler that needs an argument is added as a listener.
            if (onClick.Target is UnityEngine.Object)
                btn.onClick.AddPersistentListener(onClick);
            else
                btn.onClick.AddListener(onClick);
        }
        return btn;
    }

    static Toggle Tgl(string name, Transform parent, UnityAction<bool> onChanged, bool isOn = false)
    {
        var img = Img(name, parent);
        var tgl = img.gameObject.AddComponent<Toggle>();
        tgl.isOn = isOn;
        tgl.targetGraphic = img;
        Img("Checkmark", img.transform);
        Label("Label", img.transform, name);
        if (onChanged != null)
            tgl.onValueChanged.AddPersistentListener(onChanged);
        return tgl;
    }

    static Slider Sld(string name, Transform parent, UnityAction<float> onChanged)
    {
        var img = Img(name, parent);
        var sld = img.gameObject.AddComponent<Slider>();
        sld.targetGraphic = img;
        Label("Label", img.transform, name);
        if (onChanged != null)
            sld.onValueChanged.AddPersistentListener(onChanged);
        return sld;
    }

    static InputField Field(string name, Transform parent)
    {
        var img = Img(name, parent);
        var field = img.gameObject.AddComponent<InputField>();
        field.targetGraphic = img;
        field.textComponent = Label("Text", img.transform);
        return field;
    }

    /// <summary>
    /// A prefab kept under the inactive holder.
    /// </summary>
    static T Prefab<T>(string name) where T : Component
    {
        return Obj<T>(name, prefabs);
    }

    /// <summary>
    /// A placeholder renderer: an empty mesh renderer with a material of its own.
    /// </summary>
    static MeshRenderer Shape(string name, Transform parent)
    {
        var go = Obj(name, parent);
        go.layer = parent != null ? parent.gameObject.layer : 0;
        go.AddComponent<MeshFilter>();
        var r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = Placeholder;
        return r;
    }

    static Material placeholder;

    /// <summary>
    /// The one blank material every placeholder renderer shares.
    /// </summary>
    static Material Placeholder
    {
        get
        {
            if (placeholder == null)
                placeholder = new Material(Resources.Load<Shader>("Standard"));
            return placeholder;
        }
    }

    #endregion
}
