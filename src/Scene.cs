using UnityEngine;

/// <summary>
/// Root of the main scene: the shared services, and the start of the game once every object of the
/// scene has woken. Instance is set on construction, as Game does, so it is there for every Awake.
/// </summary>
public class Scene : MonoBehaviour
{
    public Game Game;
    public Settings Settings;
    public PurchaseManager Purchases;
    public AdvertManager Advertisements;
    public CameraManager CameraManager;
    public TimeQuality TimeQuality;
    public Translations Translations;

    static Scene instance;

    public static Scene Instance { get { return instance; } }

    public Scene()
    {
        // The most recently constructed Scene becomes Instance.
        instance = this;
    }

    /// <summary>
    /// Runs before the first Game.Update. The local save is loaded if there is a usable one;
    /// otherwise the game starts fresh, which sets UpdateTime to now, so the first update does not
    /// count the time since DateTime.MinValue as time away.
    /// </summary>
    public void Start()
    {
        Game.Persistence.LoadGame(Game);
        if (!Game.IsLoaded())
            Game.NotifyGameStart(false);

        // The stored banner choice is handed on at every start.
        Advertisements.SetBannerEnabled(Settings.GetBannerAds());
    }
}
