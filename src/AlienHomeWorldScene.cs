using UnityEngine;
using UnityEngine.AI;
using static MainScene;

/// <summary>
/// The additive scene "AlienHomeWorld", created in code as the scene file would hold it: the
/// SR_AlienHome root with its AlienStage, the bot box, the platforms, the alien gate with its focus
/// crystal, a tendril, an alien spawner and a mineral; the prefabs the stage instantiates; and the
/// routine its script runs while the alien page is active. Art is left blank: the renderers are
/// empty placeholders, named after what they show.
/// </summary>
public static class AlienHomeWorldScene
{
    /// <summary>
    /// Scripts.Script_Active: one command a line, read by RoutineParser.
    /// </summary>
    const string ActiveRoutine =
        "// The first orders on the alien home world.\n" +
        "Dialogue Officer: Captain, this is the alien home world! Open the bot box.\n" +
        "Tap Alien.BotBox\n" +
        "Wait Alien.Bot.Count > 0\n" +
        "Dialogue Officer: Tap a platform and have the bot build a turret.\n" +
        "Tap Alien.TerranPlatform[0]\n" +
        "Wait Alien.TerranTower.Count > 0\n" +
        "Dialogue Officer: Turrets on both platforms by the crystal will focus it on the gate!\n";

    static Transform prefabs;
    static Material material;

    public static void Create()
    {
        var root = new GameObject(SR_AlienHome.SceneName);
        var home = root.AddComponent<SR_AlienHome>();
        // UIGame turns the home world off while Earth is the most recent game page.
        gameUI.GO_Alien = new GameObject[] { root };
        // Far to the side of the Earth stages, so their camera never sees it.
        root.transform.position = new Vector3(1000, 0, 0);
        material = new Material(Resources.Load<Shader>("Standard"));

        // Objects that clones are made from. The holder is inactive, so the prefabs never run.
        prefabs = Obj("Prefabs", root.transform).transform;
        prefabs.gameObject.SetActive(false);

        var stage = Obj<AlienStage>("AlienStage", root.transform);
        home.Stage = stage;

        var cg = Obj<CameraGame>("CameraGame", stage.transform);
        cg.transform.localPosition = new Vector3(0, 12, -12);
        cg.transform.localRotation = Quaternion.Euler(45, 0, 0);
        var cam = cg.gameObject.AddComponent<Camera>();
        // Only a reference the main camera is blended from; it does not render itself.
        cam.enabled = false;
        cam.fieldOfView = 40;
        cam.backgroundColor = new Color(0.25f, 0.1f, 0.3f);
        cg.Camera = cam;
        stage.Camera = cg;

        stage.ExplosionParticles = Obj<ParticleSystem>("Explosion", stage.transform);
        stage.ReticlePrefab = CreateReticle();
        stage.TowerPrefab = CreateTower();
        stage.Scripts = new AlienStage.ScriptData()
        {
            Script_Active = new RoutineReference() { Asset = new TextAsset(ActiveRoutine) },
        };

        // The bot box makes the bots that build; platform 1 builds a soldier box instead of a turret.
        var botBox = CreateSpawner("BotBox", stage.transform, CreateUnit<TerranBot>("TerranBot", 0), "Bot box", "Makes a bot that builds.", 0);
        botBox.transform.localPosition = new Vector3(-2, 0, -3);

        var platforms = new TerranPlatform[4];
        Vector3[] at = { new Vector3(0, 0, -2), new Vector3(2, 0, -3), new Vector3(-1.5f, 0, 1.5f), new Vector3(1.5f, 0, 1.5f) };
        for (int i = 0; i < platforms.Length; i++)
        {
            platforms[i] = Shape<TerranPlatform>("Platform" + i, stage.transform, at[i]);
            platforms[i].AvailableFrame = Shape<SpriteRenderer>("BuildFrame", platforms[i].transform, Vector3.zero);
        }
        var soldier = CreateUnit<TerranSoldier>("TerranSoldier", 1.5f);
        soldier.Shooter = Obj<TEProjectile>("Gun", soldier.transform);
        soldier.Shooter.FirePoints = new Transform[0];
        platforms[1].PrefabOverride = CreateSpawner("SoldierBox", prefabs, soldier, "Soldier box", "Makes a soldier that fights.", 20);

        // The gate takes damage only through the crystal, while turrets on both platforms beside it fire.
        var gate = Shape<AlienGate>("AlienGate", stage.transform, new Vector3(0, 0, 5));
        var crystal = Shape<AlienFocusCrystal>("FocusCrystal", stage.transform, new Vector3(0, 0, 3));
        crystal.Gate = gate;
        crystal.LinkedPlatforms = new TerranPlatform[] { platforms[2], platforms[3] };
        crystal.LaserEffect = Laser(crystal.transform);

        var tendril = Shape<AlienTendril>("AlienTendril", stage.transform, new Vector3(-3, 0, 3.5f));
        tendril.Animator = tendril.gameObject.AddComponent<Animator>();

        var spawner = Shape<AlienSpawner>("AlienSpawner", stage.transform, new Vector3(3, 0, 4.5f));
        var grunt = Shape<AGrunt>("AGrunt", prefabs, Vector3.zero);
        grunt.Agent = grunt.gameObject.AddComponent<NavMeshAgent>();
        spawner.GruntPrefab = grunt;

        var mineral = Shape<AlienMineral>("AlienMineral", stage.transform, new Vector3(-3, 0, 0));

        stage.StaticEntities = new StageEntity[] { botBox, platforms[0], platforms[1], platforms[2], platforms[3], gate, crystal, tendril, spawner, mineral };
    }

    static TerranTower CreateTower()
    {
        var tower = Shape<TerranTower>("TerranTower", prefabs, Vector3.zero);
        tower.Pivot = Shape<MeshRenderer>("Barrel", tower.transform, new Vector3(0, 0.5f, 0)).transform;
        tower.Animator = tower.gameObject.AddComponent<Animator>();
        tower.ShootEffect = Laser(tower.Pivot);
        tower.Metadata = Data(tower, "Turret", "Shoots the nearest alien in range.", 10);
        return tower;
    }

    static TerranSpawner CreateSpawner(string name, Transform parent, TerranUnit unit, string title, string description, int cost)
    {
        var spawner = Shape<TerranSpawner>(name, parent, Vector3.zero);
        spawner.UnitPrefab = unit;
        spawner.Metadata = Data(spawner, title, description, cost);
        return spawner;
    }

    static T CreateUnit<T>(string name, float attackRange) where T : TerranUnit
    {
        var unit = Shape<T>(name, prefabs, Vector3.zero);
        unit.Agent = unit.gameObject.AddComponent<NavMeshAgent>();
        unit.AttackRange = attackRange;
        return unit;
    }

    static AReticle CreateReticle()
    {
        var reticle = Obj<AReticle>("AReticle", prefabs);
        reticle.SpriteRenderer = reticle.gameObject.AddComponent<SpriteRenderer>();
        reticle.SpriteRenderer.sharedMaterial = material;
        return reticle;
    }

    static PlatformItemData Data(Component item, string title, string description, int cost)
    {
        var data = item.gameObject.AddComponent<PlatformItemData>();
        data.Name = title;
        data.Description = description;
        data.MineralCost = cost;
        return data;
    }

    static TELaser Laser(Transform parent)
    {
        var laser = Obj<TELaser>("Laser", parent);
        laser.Visuals = new Transform[0];
        return laser;
    }

    /// <summary>
    /// An object with a blank placeholder renderer, so the screen shows where it is.
    /// </summary>
    static T Shape<T>(string name, Transform parent, Vector3 localPosition) where T : Component
    {
        var go = Obj(name, parent);
        go.transform.localPosition = localPosition;
        if (typeof(T) != typeof(SpriteRenderer))
        {
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
        }
        var c = go.GetComponent<T>();
        return c != null ? c : go.AddComponent<T>();
    }
}
