/*
 * Runs one stage of a tower-merging game. It tracks the stage's towers, gifts and entities, and
 * places new towers either into TowerSlots or, when there are none, at random points of TowerArea
 * with a cap of 16. Merge turns two towers into the next entry of TowerTypes, or into a tower on
 * the Next stage after the last entry. Grunt deaths become income with blood, popup and biomass
 * effects, and GetMeta and RestoreMeta save and rebuild the tower layout. Update advances the box
 * dropper, prunes destroyed towers and gifts, and emits buffed particles over golden towers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Stage : MonoBehaviour
{
    public CameraGame Camera;

    /// <summary>
    /// Receives the tower produced when a merge goes past the last TowerTypes entry, and is named
    /// in the merge-failed message.
    /// </summary>
    public Stage Next;
    public MultiLang Name;

    public Transform GiftPivot;

    /// <summary>
    /// Ordered tier list: Merge moves a tower one index up, and Spawn with no type uses element 0.
    /// </summary>
    public TowerType[] TowerTypes;
    /// <summary>
    /// When non-empty, towers live in these slots; when empty, Spawn places them at random in
    /// TowerArea, with a cap of 16 unless forced.
    /// </summary>
    public TowerSlot[] TowerSlots;
    public StageArea TowerArea;
    public Transform SphereArea;

    public Spawner Spawner;
    public BoxSpawner BoxDropper;

    public TowerDragVisuals TowerDragVisuals;
    public IncomeDisplay IncomePrefab;
    public Transform BloodSplatPrefab;
    public ParticleSystem SmokeParticles;
    public ParticleSystem BuffedParticles;

    public TowerMerge MergePrefab;

    public DLG_MessageBox DLG_MergeFailed;

    public Track Path;
    public Transform World;
    public Transform Transition;
    public BuffEntity BuffEntityPrefab;
    [HideInInspector]
    public BuffEntity BuffEntity;

    /// <summary>
    /// Holds every entity registered through AddItem, plus any already in the list that Initialise
    /// binds.
    /// </summary>
    public List<StageEntity> Entities = new List<StageEntity>();

    [HideInInspector]
    public List<Tower> Towers = new List<Tower>();
    [HideInInspector]
    public List<GoldenTurretGift> Gifts = new List<GoldenTurretGift>();

    public float Size = 1f;


    /// <summary>
    /// Next emission time for each position in Towers. A time belongs to a list index rather than
    /// to a tower, and the array grows but never shrinks.
    /// </summary>
    private float[] towerEmit = new float[16];

    public Game Game => Game.Instance;

    public GruntType[] GruntTypes => this.Spawner.GruntTypes;

    // Start is called before the first frame update
    public void Start()
    {
    }

    /// <summary>
    /// Binds only the entities already present in the list; it does not add them to Towers or
    /// Gifts.
    /// </summary>
    public virtual void Initialise()
    {
        for (int i = 0; i < Entities.Count; ++i)
        {
            Entities[i].BindToStage(this);
        }
    }

    // Update is called once per frame
    public void Update()
    {
        if (this.BoxDropper != null && this.BoxDropper.AllowDrop)
        {
            // The box dropper takes its step as a TimeSpan built from this frame's delta.
            this.BoxDropper.Step(TimeSpan.FromSeconds(Time.deltaTime));
        }

        // Pruning first removes destroyed towers, so the indices used with towerEmit below match
        // the current list.
        this.CleanupTowers();

        if (this.BuffedParticles != null)
        {
            // Grows the array so every tower index has an entry; for example, 20 towers replace
            // the 16-slot array with a 20-slot one.
            if (Towers.Count > this.towerEmit.Length)
            {
                this.towerEmit = new float[Towers.Count];
            }

            for (int i = 0; i < this.Towers.Count; ++i)
            {
                Tower tower = this.Towers[i];
                if (tower == null)
                {
                    continue;
                }

                // Only towers whose golden state is Enabled show buffed particles.
                if (tower.Type.GoldenState == TowerType.GoldenStates.Enabled && Time.time > this.towerEmit[i])
                {
                    this.BuffedParticles.Emit(new ParticleSystem.EmitParams
                    {
                        position = this.BuffedParticles.transform.InverseTransformPoint(tower.transform.position)
                    }, 1);

                    // The next emission time is one over a rate drawn from the emission module's
                    // constant range. A rate between 2 and 4 per second gives a gap of 0.25 to 0.5
                    // seconds.
                    this.towerEmit[i] = Time.time + 1f / UnityEngine.Random.Range(this.BuffedParticles.emission.rate.constantMin, this.BuffedParticles.emission.rate.constantMax);
                }
            }
        }
    }

    /// <summary>
    /// The Unity null comparison is also true for destroyed objects. The i-- makes the element that
    /// shifts into slot i get checked next, and only null towers are logged.
    /// </summary>
    private void CleanupTowers()
    {
        for (int i = 0; i < this.Towers.Count; ++i)
        {
            var tower = this.Towers[i];
            if (tower == null)
            {
                Debug.LogError("Removing null tower from towers list! In stage(" + this.name + ")[" + i + "] at " + Time.time);
                this.Towers.RemoveAt(i--);
                continue;
            }
        }

        for (int i = 0; i < this.Gifts.Count; ++i)
        {
            if (this.Gifts[i] == null)
            {
                this.Gifts.RemoveAt(i--);
            }
        }
    }


    /// <summary>
    /// Chance-weighted mean of grunt income over the tower type's targets. For example, chances 1
    /// and 3 with incomes 10 and 2 give (10 + 6) / 4 = 4, and an empty list gives 0/0, which is
    /// NaN.
    /// </summary>
    public virtual float GetAverageIncomePerShot(StageMeta.TowerMeta meta)
    {
        float totalChance = 0;
        float totalIncome = 0;

        var gruntTypes = meta.Type.GruntTypes;

        for (int i = 0; i < gruntTypes.Length; ++i)
        {
            var aimType = gruntTypes[i];
            float chance = aimType.Chance;
            totalChance += chance;
            totalIncome += aimType.Grunt.Income * chance;
        }

        return totalIncome / totalChance;
    }

    /// <summary>
    /// Placement is decided in order: slot mode needs a given or random free slot or returns null;
    /// area mode returns null at 16 towers unless force is set. Force has no effect when slots
    /// exist.
    /// </summary>
    public virtual Tower Spawn(TowerType type = null, TowerSlot slot = null, bool force = false)
    {
        if (type == null)
        {
            type = TowerTypes[0];
        }

        if (this.TowerSlots.Length > 0)
        {
            if (slot == null)
            {
                slot = this.GetAvailableSlotRandom();
            }

            if (slot == null)
                return null;
        }
        else if (!force)
        {
            if (this.Towers.Count >= 16)
            {
                return null;
            }
        }

        var tower = type.Create(this);


        if (slot != null)
        {
            slot.Bind(tower);
        }
        else
        {
            // The parent is set first so that localPosition is relative to TowerArea, and the
            // position is then taken from a random point of its Area.
            tower.transform.SetParent(this.TowerArea.transform, true);
            tower.transform.localPosition = this.TowerArea.Area.Lerp(UnityEngine.Random.value, UnityEngine.Random.value).Y(0);
        }

        return tower;
    }

    /// <summary>
    /// Reuses the first existing gift; a new one is created from Game.GiftPrefab only when the list
    /// is empty.
    /// </summary>
    public GoldenTurretGift RequireGift()
    {

        if (this.Gifts.Count > 0)
        {
            return this.Gifts[0];
        }

        return Game.GiftPrefab.Create(this);
    }

    /// <summary>
    /// Per-shot income divided by the shot interval; for example, 4 per shot every 2 seconds gives
    /// 2 per second.
    /// </summary>
    public float GetAverageIncomePerSecond(StageMeta.TowerMeta meta)
    {
        float interval = meta.Interval;

        float avg = GetAverageIncomePerShot(meta);

        return avg / interval;
    }


    /// <summary>
    /// Counts exact type matches only and skips null entries.
    /// </summary>
    public int GetTowerCount(TowerType towerType)
    {
        int count = 0;

        for (int i = 0; i < this.Towers.Count; ++i)
        {
            if (this.Towers[i] != null && this.Towers[i].Type == towerType)
            {
                count++;
            }
        }
        return count;
    }

    public void NotifySlotChanged(TowerSlot towerSlot = null)
    {
        this.Game.NotifySlotChanged(this, towerSlot);
    }

    private float EstimateIncomePerSecond()
    {
        float total = 0;
        for (int i = 0; i < this.Towers.Count; ++i)
        {
            var tower = this.Towers[i];
            total += tower.EstimateIncomePerSecond();
        }
        return total;
    }

    /// <summary>
    /// Roulette selection: a value in [0, total] is reduced by each chance until it reaches zero or
    /// below. A negative rnd draws the value at random, and any other rnd is scaled by total. With
    /// chances 1 and 3 and rnd 0.5, val is 2, then 1, then -2, so the second grunt is picked. An
    /// rnd of 0 picks the first entry even if its chance is 0.
    /// </summary>
    public static GruntType SelectChance(TowerType.GruntTarget[] grunts, float rnd = -1f)
    {
        var start = 0;
        var end = grunts.Length;
        int i;

        float total = 0;
        for (i = start; i < end; ++i)
        {
            total += grunts[i].Chance;
        }

        float val = rnd < 0 ? UnityEngine.Random.Range(0, total) : (rnd * total);
        for (i = start; i < end; ++i)
        {
            val -= grunts[i].Chance;
            if (val <= 0)
            {
                break;
            }
        }

        // Reached when the value is still positive after every entry, for example with an rnd
        // above 1.
        if (i >= grunts.Length)
        {
            Debug.LogError("Index out of bounds! " + i + " >= " + grunts.Length);
            return null;
        }

        return grunts[i].Grunt;
    }

    public static GruntType SelectChance(GruntType[] grunts, float rnd = -1f) => SelectChance(grunts, 0, grunts.Length, rnd);

    /// <summary>
    /// Same roulette over the range [start, end), returning the GruntType itself rather than a
    /// target's Grunt.
    /// </summary>
    public static GruntType SelectChance(GruntType[] grunts, int start, int end, float rnd = -1f)
    {
        float total = 0;
        for (int i = start; i < end; ++i)
        {
            total += grunts[i].Chance;
        }

        float val = rnd < 0 ? UnityEngine.Random.Range(0, total) : (rnd * total);
        int retI = start;
        for (retI = start; retI < end; ++retI)
        {
            val -= grunts[retI].Chance;
            if (val <= 0)
            {
                break;
            }
        }

        if (retI >= grunts.Length)
        {
            Debug.LogError("Index out of bounds! " + retI + " >= " + grunts.Length);
            return null;
        }

        return grunts[retI];
    }

    /// <summary>
    /// Returns the merged tower, or null after restoring tower1 and showing the failure dialog.
    /// Only tower1's type and slot decide the result, and tower2 is only consumed.
    /// </summary>
    public Tower Merge(Tower tower1, Tower tower2)
    {
        var tower1Slot = this.GetSlotForTower(tower1);

        int towerIndex = 0;
        for (; towerIndex < TowerTypes.Length; ++towerIndex)
        {
            if (TowerTypes[towerIndex] == tower1.Type)
            {
                break;
            }
        }

        // A type that isn't in TowerTypes leaves the index at Length and so is handled like the
        // last tier.
        var nextType = towerIndex + 1 < TowerTypes.Length ? TowerTypes[towerIndex + 1] : null;

        // remove old tower - may be replaced by new one
        if (tower1Slot != null)
        {
            // Frees the slot so that the merged tower can be spawned into it; tower1 is rebound
            // below if the merge fails.
            tower1Slot.Unbind(tower1);
        }

        // The body runs once: every branch either breaks to the failure handling after the loop or
        // returns.
        while (true)
        {
            Tower mergedTower = null;
            bool nextStage = false;


            if (nextType == null)
            {
                if (this.Next == null)
                    break;// merge failure, stop;

                // With default arguments the Next stage spawns its first tower type in a random
                // free slot, or under its own 16-tower cap.
                mergedTower = this.Next.Spawn();

                if (mergedTower == null)
                    break;// merge failure, stop;

                nextStage = true;
            }

            // add new tower
            else
            {
                // Force is set so that, in area mode, the 16-tower cap doesn't block a merge that
                // replaces two towers.
                mergedTower = this.Spawn(nextType, tower1Slot, true);
                if (mergedTower == null)
                    break; // merge failure, stop;

                mergedTower.transform.position = tower1.transform.position;
                mergedTower.Pivot.transform.rotation = tower1.Pivot.transform.rotation; // keep same rotation

                mergedTower.CloneTarget(tower1);
            }

            // With a merge prefab, both originals are handed to the effect; they are destroyed
            // here directly only when no prefab is set.
            if (this.MergePrefab != null)
            {
                var mergeEffect = UnityExt.Instantiate(this.MergePrefab, this.World);
                mergeEffect.Initialise(mergedTower, tower1, tower2, nextType == null);
            }
            else
            {
                tower1.Destroy();
                tower2.Destroy();
                UnityEngine.Object.Destroy(tower1.gameObject);
                UnityEngine.Object.Destroy(tower2.gameObject);
            }

            // Game is told whether the result landed on another stage, and both affected stages
            // then report slot changes.
            this.Game.NotifyMerge(mergedTower, tower1Slot, nextStage);

            if (nextStage)
            {
                this.Next.NotifySlotChanged();
            }

            this.NotifySlotChanged(tower1Slot);

            return mergedTower;
        }


        // Failure path: tower1 returns to its original slot before the message is shown.
        if (tower1Slot != null)
        {
            tower1Slot.Bind(tower1);
        }

        if (this.DLG_MergeFailed != null)
        {
            if (this.Next is StageBlackHole)
            {
                DLG_MergeFailed.Show("Fuse failed", "Black hole is too unstable! You must create singularity.");
            }
            else
            {
                // MultiLang is converted to a string, and an empty name is used when there is no
                // Next stage.
                var nextName = this.Next != null ? (string)this.Next.Name : string.Empty;

                // Uses the preposition "on" only for a Next stage named Earth, and "in" otherwise.
                DLG_MergeFailed.Show("Fuse failed", "Fuse some turrets" + (nextName == "Earth" ? " on " : " in ") + nextName + " to make room for this turrets!");
            }
        }

        return null;

    }

    /// <summary>
    /// Returns the first slot holding a T. Empty slots never match, because "is" is false for null.
    /// </summary>
    public TowerSlot GetSlotForTower<T>()
    {
        for (int i = 0; i < this.TowerSlots.Length; ++i)
        {
            if (this.TowerSlots[i].Tower is T)
            {
                return this.TowerSlots[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Collects every slot whose tower is a T, in slot order.
    /// </summary>
    public TowerSlot[] GetSlotsForTower<T>() where T : Tower
    {
        List<TowerSlot> results = new List<TowerSlot>();
        for (int i = 0; i < this.TowerSlots.Length; ++i)
        {
            if (this.TowerSlots[i].Tower is T)
            {
                results.Add(this.TowerSlots[i]);
            }
        }

        return results.ToArray();
    }

    /// <summary>
    /// Reference match with Unity's equality, so passing null returns the first empty slot.
    /// </summary>
    public TowerSlot GetSlotForTower(Tower tower)
    {
        for (int i = 0; i < this.TowerSlots.Length; ++i)
        {
            if (this.TowerSlots[i].Tower == tower)
            {
                return this.TowerSlots[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first T in list order, or null if there is none.
    /// </summary>
    public T GetTower<T>() where T : Tower
    {
        for (int i = 0; i < this.Towers.Count; ++i)
        {
            if (this.Towers[i] is T)
            {
                return (T)this.Towers[i];
            }
        }

        return null;
    }

    public T[] GetTowers<T>() where T : Tower
    {
        List<T> results = new List<T>();
        for (int i = 0; i < this.Towers.Count; ++i)
        {
            if (this.Towers[i] is T)
            {
                results.Add((T)this.Towers[i]);
            }
        }

        return results.ToArray();
    }

    /// <summary>
    /// Single-item reservoir sampling: the k-th free slot replaces the pick with chance 1/k. With 3
    /// free slots, each ends up chosen with chance 1/3 in a single pass; with none, the result is
    /// null.
    /// </summary>
    public TowerSlot GetAvailableSlotRandom()
    {
        TowerSlot result = null;
        int count = 0;
        for (int j = 0; j < this.TowerSlots.Length; ++j)
        {
            if (!this.TowerSlots[j].Available)
            {
                continue;
            }

            ++count;
            if (UnityEngine.Random.Range(0, count) == 0)
            {
                result = this.TowerSlots[j];
            }
        }

        return result;
    }

    /// <summary>
    /// Deterministic counterpart that returns the first free slot in array order.
    /// </summary>
    public TowerSlot GetAvailableSlot()
    {
        for (int j = 0; j < this.TowerSlots.Length; ++j)
        {
            if (this.TowerSlots[j].Available)
            {
                return this.TowerSlots[j];
            }
        }

        return null;
    }

    /// <summary>
    /// The box dropper's prefab is checked first, then each tower type by FileId or by Name, and
    /// the first match in array order wins.
    /// </summary>
    public TowerType GetTowerType(string fileId)
    {
        if (this.BoxDropper != null && this.BoxDropper.TowerBoxPrefab != null && this.BoxDropper.TowerBoxPrefab.FileId == fileId)
        {
            return this.BoxDropper.TowerBoxPrefab;
        }

        for (int i = 0; i < this.TowerTypes.Length; ++i)
        {
            if (this.TowerTypes[i].FileId == fileId)
            {
                return this.TowerTypes[i];
            }

            if (this.TowerTypes[i].Name == fileId)
            {
                return this.TowerTypes[i];
            }
        }

        return null;
    }

    public bool IsBuffed()
    {
        return this.BuffEntity != null;
    }

    /// <summary>
    /// True only while a buff is active and that buff covers this particular tower.
    /// </summary>
    public bool IsBuffed(Tower tower)
    {
        return this.BuffEntity != null && this.BuffEntity.IsBuffed(tower);
    }

    /// <summary>
    /// Income is grunt income times the production factor, doubled for a buffed killer and doubled
    /// again if its golden state is Enabled. For example, 10 × 1.5 × 2 × 2 = 60.
    /// </summary>
    public void NotifyDeath(Tower killer, Grunt grunt)
    {
        float income = grunt.Type.Income * this.Game.ProductionFactor;
        // A null killer, or one without a stage, earns only the base income. The buff check uses
        // the killer's own stage.
        if (killer != null && killer.Stage != null)
        {
            if (killer.Stage.IsBuffed(killer))
            {
                income *= 2;
            }

            if (killer.Type != null && killer.Type.GoldenState == TowerType.GoldenStates.Enabled)
            {
                income *= 2;
            }
        }

        this.Game.NotifyBioMassIncome(income);

        this.NotifyDeath(grunt.transform.position);

        // The popup rises 0.25 above the grunt and moves 0.5 toward the camera.
        this.NotifyIncome(income, grunt.transform.position + Vector3.up * 0.25f + this.Camera.transform.forward * -0.5f);
    }

    public void NotifyDeath(Vector3 pos)
    {
        if (this.BloodSplatPrefab != null)
        {
            var newDeath = UnityExt.Instantiate(this.BloodSplatPrefab, this.World);
            newDeath.transform.position = pos;
            // Each blood splat removes itself after one second.
            Destroy(newDeath.gameObject, 1f);
        }
    }

    /// <summary>
    /// Does nothing at all without IncomePrefab, and that includes spawning biomass.
    /// </summary>
    public void NotifyIncome(float amount, Vector3 position, float delay = 0)
    {
        if (this.IncomePrefab != null)
        {
            var income = RequireIncomeDisplay();

            income.Initialise("+" + UIGEarth.StringifyCost(amount), position, delay);
            income.Stage = this;

            if (this.Game.BioMassPrefab != null)
            {
                // Spawns one biomass item per loop pass while i is below 1 + log3(amount). An
                // amount of 1 gives 1 item, 9 gives 3 and 10 gives 4; amounts at or below 1/3 give
                // none.
                for (int i = 0; i < 1f + Mathf.Log(amount, 3); ++i)
                {
                    var mass = UnityExt.Instantiate(this.Game.BioMassPrefab, this.World);
                    mass.transform.position = position;
                    this.Game.IncomeAnimator.AddItem(mass, 1f, delay);
                }

            }
        }
    }

    public Vector3 GetPath(float pathProgress)
    {
        return this.Path.GetPositionAt(pathProgress);
    }

    /// <summary>
    /// Path progress is a distance along Path; the value isn't clamped, and IsPathFinished checks
    /// it against Path.Length.
    /// </summary>
    public float IncrementPath(float pathProgress, float dist)
    {
        pathProgress += dist;
        return pathProgress;
    }

    public bool IsPathFinished(float pathProgress)
    {
        return pathProgress >= this.Path.Length;
    }

    /// <summary>
    /// Writes into the given meta and returns it, reusing the Towers array when its length already
    /// fits. In slot mode each index holds that slot's state, empty slots included; in area mode
    /// each index holds one live tower.
    /// </summary>
    public virtual StageMeta GetMeta(StageMeta meta)
    {
        if (this.TowerSlots.Length > 0)
        {
            if (meta.Towers == null || meta.Towers.Length != this.TowerSlots.Length)
            {
                meta.Towers = new StageMeta.TowerMeta[this.TowerSlots.Length]; // Constructors are expensive
            }

            for (int i = 0; i < this.TowerSlots.Length; ++i)
            {
                var slot = this.TowerSlots[i];
                meta.Towers[i] = slot.GetMeta();
            }
        }
        else // Towers may be spawned at random in the area
        {
            // Any exception from pruning is swallowed so that saving can continue.
            try
            {
                this.CleanupTowers();
            }
            catch { }

            if (meta.Towers == null || meta.Towers.Length != this.Towers.Count)
            {
                meta.Towers = new StageMeta.TowerMeta[this.Towers.Count]; // Constructors are expensive
            }

            for (int i = 0; i < this.Towers.Count; ++i)
            {
                var tower = this.Towers[i];
                if (tower == null)
                {
                    meta.Towers[i] = default(StageMeta.TowerMeta);
                }

                meta.Towers[i] = tower.GetMeta();
            }
        }

        return meta;
    }

    /// <summary>
    /// Pending BoxDropIn children are destroyed first. In slot mode a slot is rebuilt only when its
    /// saved type differs from its current one, so a tower of the same type is kept and doesn't
    /// receive its saved meta. Missing entries count as default meta, which clears the slot. In
    /// area mode all towers are replaced. Each step sits in its own try so one failure doesn't stop
    /// the rest.
    /// </summary>
    public virtual void RestoreMeta(StageMeta meta)
    {
        try
        {
            var boxDrops = base.GetComponentsInChildren<BoxDropIn>();
            for (int i = 0; i < boxDrops.Length; ++i)
            {
                var child = boxDrops[i].gameObject;
                UnityEngine.Object.Destroy(child);
            }
        }
        catch { }

        if (this.TowerSlots.Length > 0)
        {
            for (int i = 0; i < this.TowerSlots.Length; ++i)
            {
                var slot = this.TowerSlots[i];

                var towerMeta = meta.Towers != null && i < meta.Towers.Length ? meta.Towers[i] : default(StageMeta.TowerMeta);

                // A default entry against an empty slot compares equal, so nothing is changed.
                if (towerMeta.Type != (slot.Tower != null ? slot.Tower.Type : null)) // only change if it's different
                {
                    // remove old
                    try
                    {
                        if (slot.Tower != null)
                        {
                            var tower = slot.Tower;
                            slot.Unbind(tower);
                            tower.Destroy();
                            UnityEngine.Object.Destroy(tower.gameObject);
                        }
                    }
                    catch
                    {
                        Debug.LogError("Failed to delete tower: " + i);
                    }

                    // add new
                    try
                    {
                        if (towerMeta.Type != null)
                        {
                            var tower = this.Spawn(towerMeta.Type, slot, false);
                            if (tower != null)
                            {
                                tower.RestoreMeta(towerMeta);
                            }
                        }
                    }
                    catch
                    {
                        Debug.LogError("Failed to create tower: " + i);
                    }

                }
            }
        }
        else // Towers may be spawned at random in the area
        {
            try
            {
                // The list is copied so that the loop walks a fixed set even if destroying a tower
                // changes Towers.
                var towers = this.Towers.ToArray();
                for (int i = 0; i < towers.Length; ++i)
                {
                    try
                    {
                        towers[i].Destroy();
                        UnityEngine.Object.Destroy(towers[i].gameObject);
                    }
                    catch { }
                }
            }
            catch { }

            try
            {
                if (meta.Towers != null)
                {
                    for (int i = 0; i < meta.Towers.Length; ++i)
                    {
                        var towerMeta = meta.Towers[i];
                        var towerType = towerMeta ? towerMeta.Type : null;
                        if (towerType != null)
                        {
                            // With no slot and force off, the 16-tower cap applies and any saved
                            // towers beyond it are dropped.
                            var tower = this.Spawn(towerType, null, false);
                            if (tower != null)
                            {
                                tower.RestoreMeta(towerMeta);
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Sums each saved tower type's own estimate and doubles it for an Enabled golden state.
    /// Entries without a type add nothing, and null Towers gives 0.
    /// </summary>
    public virtual float EstimateAverageIncome(StageMeta meta)
    {
        var towers = meta.Towers;
        float towerIncomes = 0;
        if (towers != null)
        {
            for (int i = 0; i < towers.Length; ++i)
            {
                var towerMeta = towers[i];
                if (towerMeta.Type == null)
                    continue;

                towerIncomes += towerMeta.Type.EstimateAverageIncome() * (towerMeta.Type.GoldenState == TowerType.GoldenStates.Enabled ? 2 : 1);
            }
        }

        return towerIncomes;
    }

    #region Entities

    /// <summary>
    /// Binds the entity, files it under Towers or Gifts by its runtime type, and always adds it to
    /// Entities. There is no duplicate check, so adding it twice lists it twice.
    /// </summary>
    public virtual void AddItem(StageEntity entity)
    {
        entity.BindToStage(this);

        if (entity is Tower)
            Towers.Add((Tower)entity);

        if (entity is GoldenTurretGift)
            Gifts.Add((GoldenTurretGift)entity);

        Entities.Add(entity);
    }

    /// <summary>
    /// Removes only the first occurrence from each list and does not unbind the entity.
    /// </summary>
    public virtual void RemoveItem(StageEntity entity)
    {
        if (entity is Tower)
            Towers.Remove((Tower)entity);

        if (entity is GoldenTurretGift)
            Gifts.Remove((GoldenTurretGift)entity);

        Entities.Remove(entity);
    }

    public T GetNearest<T>(Vector3 pos, float maxDist = float.MaxValue) where T : MonoBehaviour
    {
        return GetNearest<T, AlwaysSelector>(pos, maxDist, default(AlwaysSelector));
    }

    /// <summary>
    /// Dispatches on T: Tower searches the Towers list, TowerSlot searches the TowerSlots array,
    /// and any other type throws. The cast goes through object because T and the result type differ
    /// only at compile time.
    /// </summary>
    public T GetNearest<T, S>(Vector3 pos, float maxDist = float.MaxValue, S selector = default(S)) where T : MonoBehaviour where S : ISelector
    {
        if (typeof(T) == typeof(Tower))
        {
            return (T)(object)GetNearest(pos, Towers, maxDist, selector);
        }
        if (typeof(T) == typeof(TowerSlot))
        {
            return (T)(object)GetNearest(pos, TowerSlots, maxDist, selector);
        }

        throw new NotImplementedException();
    }

    public T GetWhere<T, S>(S selector) where T : MonoBehaviour where S : ISelector
    {
        if (typeof(T) == typeof(Tower))
        {
            return (T)(object)GetWhere(Towers, selector);
        }
        if (typeof(T) == typeof(TowerSlot))
        {
            return (T)(object)GetWhere(TowerSlots, selector);
        }

        throw new NotImplementedException();
    }

    private T GetNearest<T>(Vector3 pos, List<T> source, float maxDist) where T : MonoBehaviour
    {
        return GetNearest(pos, source, maxDist, default(AlwaysSelector));
    }

    /// <summary>
    /// Compares squared distances after XZ(), so no square root is taken. A strict less-than keeps
    /// the earlier of tied items and excludes items at exactly maxDist. The default float.MaxValue
    /// squares to infinity, which admits any distance.
    /// </summary>
    private T GetNearest<T, S>(Vector3 pos, List<T> source, float maxDist, S selector) where T : MonoBehaviour where S : ISelector
    {
        float dist = maxDist * maxDist;
        T best = null;
        for (int i = 0; i < source.Count; ++i)
        {
            if (!selector.Match(source[i]))
                continue;

            float curDist = (source[i].transform.position - pos).XZ().sqrMagnitude;

            if (curDist >= dist)
                continue;

            dist = curDist;
            best = source[i];
        }

        return best;
    }

    private T GetNearest<T>(Vector3 pos, T[] source, float maxDist) where T : MonoBehaviour
    {
        return GetNearest(pos, source, maxDist, default(AlwaysSelector));
    }

    private T GetNearest<T, S>(Vector3 pos, T[] source, float maxDist, S selector) where T : MonoBehaviour where S : ISelector
    {
        float dist = maxDist * maxDist;
        T best = null;
        for (int i = 0; i < source.Length; ++i)
        {
            if (!selector.Match(source[i]))
                continue;

            float curDist = (source[i].transform.position - pos).XZ().sqrMagnitude;

            if (curDist >= dist)
                continue;

            dist = curDist;
            best = source[i];
        }

        return best;
    }

    /// <summary>
    /// Returns the first source item the selector accepts, in order, or null.
    /// </summary>
    private T GetWhere<T, S>(List<T> source, S selector) where T : MonoBehaviour where S : ISelector
    {
        for (int i = 0; i < source.Count; ++i)
        {
            if (!selector.Match(source[i]))
                continue;

            return source[i];
        }

        return null;
    }

    private T GetWhere<T, S>(T[] source, S selector) where T : MonoBehaviour where S : ISelector
    {
        for (int i = 0; i < source.Length; ++i)
        {
            if (!selector.Match(source[i]))
                continue;

            return source[i];
        }

        return null;
    }

    #endregion Entities

    public void NotifyPodOpened(TowerBox box)
    {
        this.Game.NotifyPodOpened(box);
    }

    public void NotifyGiftOpened(GoldenTurretGift gift)
    {
        this.Game.NotifyGiftOpened(gift);
    }


    /// <summary>
    /// Inactive popups waiting for reuse; ReturnIncomeDisplay pushes them and RequireIncomeDisplay
    /// pops them.
    /// </summary>
    Stack<IncomeDisplay> POOL_incomeDisplay = new Stack<IncomeDisplay>();
    public IncomeDisplay RequireIncomeDisplay()
    {
        var rot = this.IncomePrefab.transform.rotation;

        IncomeDisplay retInc = null;

        // A popped entry that has been destroyed compares as null, so a fresh one is instantiated
        // in its place.
        if (POOL_incomeDisplay.Count > 0)
        {
            retInc = POOL_incomeDisplay.Pop();
            retInc.gameObject.SetActive(true);
        }

        if (retInc == null)
        {
            retInc = UnityExt.Instantiate(this.IncomePrefab, this.World);
            // A fresh instance takes the prefab's rotation.
            retInc.transform.rotation = rot;
        }

        return retInc;
    }

    public void ReturnIncomeDisplay(IncomeDisplay income)
    {
        // No duplicate check: returning the same display twice pools it twice.
        income.gameObject.SetActive(false);
        this.POOL_incomeDisplay.Push(income);
    }

    /// <summary>
    /// Creates the single BuffEntity lazily, then re-initialises it and moves it to pos on every
    /// call. Returns null when there is no prefab.
    /// </summary>
    public BuffEntity BuffArea(Vector3 pos)
    {
        if (this.BuffEntity == null)
        {
            if (this.BuffEntityPrefab != null)
            {
                this.BuffEntity = UnityExt.Instantiate(this.BuffEntityPrefab, this.World);
            }
        }

        if (this.BuffEntity != null)
        {
            this.BuffEntity.Initialise(this);
            this.BuffEntity.UpdateDrag(pos);
        }

        return this.BuffEntity;
    }

    /// <summary>
    /// BuffEntity must be non-null here. Clearing the field afterward makes IsBuffed false.
    /// </summary>
    public void EndBuff(BuffEntity buffEntity)
    {
        this.BuffEntity.End();
        this.BuffEntity = null;
    }

    /// <summary>
    /// Gives 0 when no buff is active.
    /// </summary>
    public float GetBaseBuffedIncome()
    {
        if (this.BuffEntity == null)
            return 0;

        return this.BuffEntity.EstimateAdditionalBaseIncome();
    }

    #region Entity Selectors

    /// <summary>
    /// Used as a struct type argument, so Match calls are resolved for each selector type without
    /// boxing.
    /// </summary>
    public struct AlwaysSelector : ISelector
    {
        public bool Match(MonoBehaviour obj)
        {
            return true;
        }
    }

    public struct TypeSelector<T> : ISelector
    {
        public bool Match(MonoBehaviour obj)
        {
            return obj is T;
        }
    }

    /// <summary>
    /// Chains a type test with a further selector held in Then; both must match.
    /// </summary>
    public struct TypeSelector<T, TS> : ISelector where TS : ISelector
    {
        public TS Then;

        public bool Match(MonoBehaviour obj)
        {
            return obj is T && Then.Match(obj);
        }
    }

    public interface ISelector
    {
        bool Match(MonoBehaviour obj);
    }

    private enum MergeFailReasons
    {
        None,
        NoSpace,
        NoTower,
    }

    #endregion Entity Selectors
}
