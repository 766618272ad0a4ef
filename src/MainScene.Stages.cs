using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The cameras, the four stages (Earth, Orbit, Space and the black hole), the 18 Earth tower types
/// in three tiers of six, their grunt types, and the prefabs Game and Stage instantiate.
/// </summary>
public static partial class MainScene
{
    const int LayerOverlay = 8;

    static Stage[] stages;
    static TowerType blackHoleType;

    /// <summary>
    /// Grunt income per kill for the 18 tower types, tier by tier. A merge of two towers gives the
    /// next type, so each type earns about two and a half times the one before.
    /// </summary>
    static readonly float[] GruntIncomes =
    {
        10, 25, 60, 150, 400, 1000,
        2500, 6000, 15000, 40000, 100000, 250000,
        600000, 1500000, 4000000, 10000000, 25000000, 60000000,
    };

    /// <summary>
    /// Biomass price of each tower type in the tower shop (before the ×1.15 per purchase).
    /// </summary>
    static readonly long[] TowerCostsBio =
    {
        100, 300, 1000, 3000, 10000, 30000,
        100000, 300000, 1000000, 3000000, 10000000, 30000000,
        100000000, 300000000, 1000000000, 3000000000, 10000000000, 30000000000,
    };

    static readonly MultiLang[] StageNames =
    {
        new MultiLang() { English = "Earth", Chinese = "地球", French = "Terre", German = "Erde", Japanese = "地球", Korean = "지구", Polish = "Ziemia", Russian = "Земля" },
        new MultiLang() { English = "Orbit", Chinese = "轨道", French = "Orbite", German = "Umlaufbahn", Japanese = "軌道", Korean = "궤도", Polish = "Orbita", Russian = "Орбита" },
        new MultiLang() { English = "Space", Chinese = "太空", French = "Espace", German = "Weltraum", Japanese = "宇宙", Korean = "우주", Polish = "Kosmos", Russian = "Космос" },
        new MultiLang() { English = "Black Hole", Chinese = "黑洞", French = "Trou noir", German = "Schwarzes Loch", Japanese = "ブラックホール", Korean = "블랙홀", Polish = "Czarna dziura", Russian = "Чёрная дыра" },
    };

    /// <summary>
    /// Stage sizes rise with the index; the camera zooms between them in size space.
    /// </summary>
    static readonly float[] StageSizes = { 1, 4, 16, 64 };

    static readonly Color[] StageColours =
    {
        new Color(0.45f, 0.65f, 0.9f), new Color(0.1f, 0.15f, 0.35f), new Color(0.02f, 0.02f, 0.08f), Color.black,
    };

    #region Cameras

    static void CreateCameras()
    {
        var go = new GameObject("Cameras");
        cameras = go.AddComponent<CameraManager>();

        var clear = Obj<Camera>("ClearCamera", go.transform);
        clear.clearFlags = CameraClearFlags.SolidColor;
        clear.cullingMask = 0;
        cameras.ClearCamera = clear;

        var main = Obj<Camera>("MainCamera", go.transform);
        main.gameObject.tag = "MainCamera";
        main.fieldOfView = 40;
        main.cullingMask = ~(1 << LayerOverlay);
        main.transform.localPosition = StageCameraPosition;
        main.transform.localRotation = StageCameraRotation;
        cameras.MainCamera = main;
        cameras.Vignette = Obj("Vignette", main.transform);

        // Reveals are drawn by this camera, in their own layer, in front of the game.
        var overlay = Obj<Camera>("OverlayCamera", go.transform);
        overlay.gameObject.layer = LayerOverlay;
        overlay.cullingMask = 1 << LayerOverlay;
        overlay.fieldOfView = 40;
        overlay.clearFlags = CameraClearFlags.Depth;
        overlay.transform.localPosition = new Vector3(0, 0, -10);
        cameras.OverlayCamera = overlay;

        cameras.CameraBounds = new UICameraBounds[0];
    }

    static readonly Vector3 StageCameraPosition = new Vector3(0, 12, -12);
    static readonly Quaternion StageCameraRotation = Quaternion.Euler(45, 0, 0);

    #endregion

    #region Stages

    static void CreateStages()
    {
        var root = new GameObject("Stages").transform;
        stages = new Stage[4];
        for (int i = 0; i < 3; i++)
        {
            stages[i] = CreateEarthStage(i, root);
        }
        stages[3] = CreateBlackHoleStage(root);

        for (int i = 0; i < 3; i++)
        {
            stages[i].Next = stages[i + 1];
        }

        // Game.Awake starts on the first active stage; Game.UpdateCamera then keeps only the
        // nearest stage active.
        for (int i = 1; i < stages.Length; i++)
        {
            stages[i].gameObject.SetActive(false);
        }

        game.Stages = stages;
        game.EarthPivots = new Transform[] { Obj("EarthPivot", stages[0].World, new Vector3(0, -6, 4)) };

        CreateCargoShip(stages[1]);
    }

    static T CreateStageBase<T>(int id, Transform root) where T : Stage
    {
        var stage = Obj<T>(StageNames[id].English, root);
        stage.Name = StageNames[id];
        stage.Size = StageSizes[id];
        stage.World = Obj("World", stage.transform).transform;
        stage.GiftPivot = Obj("GiftPivot", stage.World, new Vector3(0, 0, 3));
        stage.Entities = new List<StageEntity>();

        var cg = Obj<CameraGame>("CameraGame", stage.transform);
        cg.transform.localPosition = StageCameraPosition;
        cg.transform.localRotation = StageCameraRotation;
        var cam = cg.gameObject.AddComponent<Camera>();
        // Only a reference the main camera is blended from; it does not render itself.
        cam.enabled = false;
        cam.fieldOfView = 40;
        cam.backgroundColor = StageColours[id];
        cg.Camera = cam;
        stage.Camera = cg;

        return stage;
    }

    static Stage CreateEarthStage(int id, Transform root)
    {
        var stage = CreateStageBase<Stage>(id, root);

        // Eight slots in two columns either side of the path, four rows deep. The tutorial uses
        // slots 4 and 7. Rows are 3 units apart, so under the tilted camera TowerDrag's pick radius
        // (1.5 units from the ray) over one slot does not reach the next row's.
        var slots = new TowerSlot[8];
        for (int i = 0; i < slots.Length; i++)
        {
            var slot = Obj<TowerSlot>("Slot" + i, stage.World);
            slot.transform.localPosition = new Vector3(i % 2 == 0 ? -1.5f : 1.5f, 0, 5 - (i / 2) * 3);
            slot.Stage = stage;
            slots[i] = slot;
        }
        stage.TowerSlots = slots;

        // The path runs up the screen between the columns; the track's plane (xy) is turned onto
        // the ground.
        var path = Obj<Track>("Path", stage.World);
        path.transform.localRotation = Quaternion.Euler(90, 0, 0);
        path.nodes = new List<Track.Node>()
        {
            new Track.Node() { Position = new Vector2(0, -6), Direction = Vector2.up, Distance = 12, Radius = 0 },
        };
        stage.Path = path;

        var area = Obj<StageArea>("TowerArea", stage.World);
        area.Area = new UnityEngine.Rect(-2, -5, 4, 11);
        stage.TowerArea = area;

        var types = new TowerType[6];
        var grunts = new GruntType[6];
        for (int i = 0; i < types.Length; i++)
        {
            int tier = id * 6 + i;
            grunts[i] = CreateGruntType(tier);
            types[i] = CreateTowerType(tier, grunts[i]);
        }
        stage.TowerTypes = types;

        var spawner = Obj<SpawnerTimed>("Spawner", stage.transform);
        spawner.GruntTypes = grunts;
        // A grunt a frame, picked among the stage's six types, so a tower finds one of its own type
        // each time it fires (eight towers of one type take four a second).
        spawner.Interval = new Repeater(0.03f, 0);
        spawner.Stage = stage;
        stage.Spawner = spawner;

        if (id == 0)
        {
            stage.BoxDropper = CreateBoxDropper(stage);
        }

        return stage;
    }

    static StageBlackHole CreateBlackHoleStage(Transform root)
    {
        var stage = CreateStageBase<StageBlackHole>(3, root);
        stage.TowerSlots = new TowerSlot[0];

        var hole = Obj<TowerBlackHole>("BlackHoleTower", stage.World);
        // The hole lies in its local xy plane (planets orbit there), facing the camera.
        hole.transform.localRotation = Quaternion.Euler(-45, 0, 0);
        hole.Pivot = Obj("Pivot", hole.transform).transform;
        Shape("Visual", hole.Pivot);
        hole.PlanetPrefabs = new BlackHoleEntity[]
        {
            CreatePlanetPrefab("Planet_Rock"),
            CreatePlanetPrefab("Planet_Gas"),
            CreatePlanetPrefab("Planet_Ice"),
        };
        stage.BlackHole = hole;

        // Level N pays IncomePerLevel × N per planet, one planet every 4 seconds.
        blackHoleType = Prefab<TowerType>("Black Hole");
        blackHoleType.FileId = "BH";
        blackHoleType.Interval = 4;
        blackHoleType.TowerPrefab = hole;
        blackHoleType.GruntTypes = new TowerType.GruntTarget[0];
        hole.Type = blackHoleType;
        stage.TowerTypes = new TowerType[] { blackHoleType };

        var bang = Obj<ParticleSystem>("BigBang", stage.World);
        Shape("Flash", bang.transform);
        bang.gameObject.SetActive(false);
        stage.BigBangParticles = bang;

        return stage;
    }

    static BlackHoleEntity CreatePlanetPrefab(string name)
    {
        var planet = Prefab<BlackHoleEntity>(name);
        Shape("Visual", planet.transform);
        return planet;
    }

    static void CreateCargoShip(Stage stage)
    {
        var ship = Obj<CargoShip>("CargoShip", stage.World);
        var track = Obj<Track>("CargoTrack", stage.World);
        track.transform.localRotation = Quaternion.Euler(90, 0, 0);
        track.transform.localPosition = new Vector3(-5, 2, 4);
        track.nodes = new List<Track.Node>()
        {
            new Track.Node() { Position = Vector2.zero, Direction = Vector2.right, Distance = 10, Radius = 0 },
        };
        ship.Track = track;
        ship.SphereTransform = Obj("ShipSphere", stage.World, new Vector3(0, -20, 0));
        ship.Visuals = Obj("ShipVisuals", ship.transform).transform;
        Shape("Hull", ship.Visuals);
        ship.CoinPivot = Obj("CoinPivot", ship.Visuals).transform;
        Shape("Coin", ship.CoinPivot);
        stage.Entities.Add(ship);
    }

    #endregion

    #region Tower and grunt types

    /// <summary>
    /// Tower type number tier (0-17): FileId "T01".."T18", a laser tower prefab shooting every two
    /// seconds at its own grunt type.
    /// </summary>
    static TowerType CreateTowerType(int tier, GruntType grunt)
    {
        var type = Prefab<TowerType>("Turret " + (tier + 1));
        type.FileId = "T" + (tier + 1).ToString("00");
        type.Interval = 2;
        type.CostBio = TowerCostsBio[tier];
        type.CostCoin = 5 + 5 * tier;
        type.GruntTypes = new TowerType.GruntTarget[]
        {
            new TowerType.GruntTarget() { Grunt = grunt, Chance = 1 },
        };
        type.TowerPrefab = CreateTowerPrefab(type.name);
        return type;
    }

    static TowerLaser CreateTowerPrefab(string name)
    {
        var tower = Prefab<TowerLaser>(name + " Prefab");
        tower.Pivot = Obj("Pivot", tower.transform).transform;
        Shape("Base", tower.transform);
        Shape("Barrel", tower.Pivot);
        var laser = Obj<TELaser>("Laser", tower.Pivot);
        laser.Visuals = new Transform[0];
        tower.LaserEffect = laser;
        return tower;
    }

    static GruntType CreateGruntType(int tier)
    {
        var type = Prefab<GruntType>("Grunt " + (tier + 1));
        type.Income = GruntIncomes[tier];
        type.Chance = 1;
        type.Prefab = CreateGruntPrefab(type.name);
        return type;
    }

    static Grunt CreateGruntPrefab(string name)
    {
        var grunt = Prefab<Grunt>(name + " Prefab");
        Shape("Body", grunt.transform);
        return grunt;
    }

    #endregion

    #region Drop pods

    /// <summary>
    /// Stage 0's box dropper: a pod every 10 seconds once "Tower Drop In" is bought.
    /// </summary>
    static BoxSpawner CreateBoxDropper(Stage stage)
    {
        var dropper = Obj<BoxSpawner>("BoxDropper", stage.transform);
        dropper.Stage = stage;
        dropper.AllowDrop = false;
        dropper.Drop = new Repeater(10, 0);

        var boxType = Prefab<TowerType>("Drop Pod");
        boxType.FileId = "POD";
        boxType.Interval = 0;
        boxType.GruntTypes = new TowerType.GruntTarget[0];
        var box = Prefab<TowerBox>("Drop Pod Prefab");
        box.Pivot = Obj("Pivot", box.transform).transform;
        Shape("Pod", box.Pivot);
        var anim = Obj<Animation>("PodAnimation", box.Pivot);
        anim.AddClip(new AnimationClip() { name = "Fall" }, "Fall");
        anim.AddClip(new AnimationClip() { name = "Land" }, "Land");
        box.Type = boxType;
        boxType.TowerPrefab = box;
        dropper.TowerBoxPrefab = boxType;

        var dropIn = Prefab<BoxDropIn>("BoxDropIn");
        dropIn.FlameParticles = Obj<ParticleSystem>("Flame", dropIn.transform);
        dropIn.SmokeParticles = Obj<ParticleSystem>("Smoke", dropIn.transform);
        dropper.DropInPrefab = dropIn;

        return dropper;
    }

    #endregion

    #region Prefabs and effects

    static void CreateGamePrefabs()
    {
        var go = game.transform;

        game.TowerRevealPrefab = Prefab<TowerReveal>("TowerReveal");
        game.BioMassPrefab = Shape("BioMass", prefabs).transform;
        game.CoinPrefab = Shape("Coin", prefabs).transform;
        game.GiftPrefab = CreateGiftPrefab();

        var overlay = Obj("Overlay", null);
        overlay.layer = LayerOverlay;
        game.UnlockDemoPrefab = CreateUnlockReveal(overlay.transform);
        game.RevealGiftPrefab = CreateGiftReveal(overlay.transform);

        var asteroid = Obj<AsteroidBonus>("AsteroidBonus", go);
        asteroid.AsteroidPrefab = Shape("Asteroid", prefabs).transform;
        asteroid.HitParticles = Obj<ParticleSystem>("AsteroidHit", asteroid.transform);
        game.AsteroidBonus = asteroid;

        var merge = Prefab<TowerMerge>("TowerMerge");
        var income = Prefab<IncomeDisplay>("IncomeDisplay");
        income.Text = Obj<TextMesh>("Text", income.transform);
        var splat = Shape("BloodSplat", prefabs).transform;
        var buff = Prefab<BuffEntity>("BuffEntity");
        var dragVisuals = Prefab<TowerDragVisuals>("TowerDragVisuals");
        for (int i = 0; i < 3; i++)
        {
            var s = stages[i];
            s.MergePrefab = merge;
            s.IncomePrefab = income;
            s.BloodSplatPrefab = splat;
            s.BuffEntityPrefab = buff;
            s.TowerDragVisuals = dragVisuals;
        }
        stages[3].IncomePrefab = income;
        stages[3].BloodSplatPrefab = splat;
    }

    static GoldenTurretGift CreateGiftPrefab()
    {
        var gift = Prefab<GoldenTurretGift>("GoldenTurretGift");
        Shape("Box", gift.transform);
        var anim = Obj<Animation>("GiftAnimation", gift.transform);
        anim.AddClip(new AnimationClip() { name = "Open" }, "Open");
        return gift;
    }

    /// <summary>
    /// The reveal shown on a new tower level. Game clones it next to itself, under the active
    /// Overlay object, so it is kept inactive itself.
    /// </summary>
    static Reveal_TowerUnlocked CreateUnlockReveal(Transform overlay)
    {
        var reveal = Obj<Reveal_TowerUnlocked>("UnlockReveal", overlay);
        reveal.TargetTransform = Obj("Target", reveal.transform).transform;
        reveal.BackgroundQuad = Shape("Background", reveal.transform);
        reveal.ForegroundQuad = Shape("Foreground", reveal.transform);
        reveal.GlowQuad = Shape("Glow", reveal.transform);
        reveal.PulseParticles = Obj<ParticleSystem>("Pulse", reveal.transform);
        reveal.DetailsPanel = Obj("Details", reveal.transform).transform;
        reveal.NameText = Obj<TextMesh>("Name", reveal.DetailsPanel);
        reveal.StatsText = Obj<TextMesh>("Stats", reveal.DetailsPanel);
        reveal.BGColor1 = new Gradient();
        reveal.BGColor2 = new Gradient();
        reveal.BGColor3 = new Gradient();
        reveal.ScaleCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        reveal.SetLayer(LayerOverlay, true);
        reveal.gameObject.SetActive(false);
        return reveal;
    }

    static Reveal_GiftUnlocked CreateGiftReveal(Transform overlay)
    {
        var reveal = Obj<Reveal_GiftUnlocked>("GiftReveal", overlay);
        reveal.Pivot = Obj("Pivot", reveal.transform).transform;
        reveal.BackgroundQuad = Shape("Background", reveal.transform);
        reveal.ForegroundQuad = Shape("Foreground", reveal.transform);
        reveal.GlowQuad = Shape("Glow", reveal.transform);
        reveal.PulseParticles = Obj<ParticleSystem>("Pulse", reveal.transform);
        reveal.DetailsPanel = Obj("Details", reveal.transform).transform;
        reveal.NameText = Obj<TextMesh>("Name", reveal.DetailsPanel);
        reveal.DuplicateText = Obj<TextMesh>("Duplicate", reveal.DetailsPanel);
        reveal.BGColor1 = new Gradient();
        reveal.BGColor2 = new Gradient();
        reveal.BGColor3 = new Gradient();
        reveal.SetLayer(LayerOverlay, true);
        reveal.gameObject.SetActive(false);
        return reveal;
    }

    #endregion
}
