/*
 * Runs a stage whose only tower is a single black hole that grows by levels instead of by placing
 * towers. Spawn raises the level up to a cap, and the stage meta stores that level in one
 * TowerMeta. LateUpdate plays the opening animation and submits each new level to a leaderboard.
 */
using UnityEngine;

public class StageBlackHole : Stage {
    public TowerBlackHole BlackHole;

    public ParticleSystem BigBangParticles;
    private float spawnTime;
    public AudioSourceRandomizer Sound_BlackHoleOpen;
    private int persistedLevel;

    public int Level { get { return BlackHole.Level; } }
    public bool IsBlackHole { get { return true; } }
    public float TimeSinceSpawn { get { return Time.time - spawnTime; } }

    public void Start() {
        // The tower needs its stage before base setup, since its Update and SpawnPlanet do nothing
        // while Stage is null.
        BlackHole.Stage = this;
        base.Start();
    }

    public void BeginSpawnAnimation(float delay = 0f) {
        spawnTime = Time.time + delay;
        // Blocks planet spawns until 4 seconds after the animation starts: the 2-second burst plus
        // 2 more.
        BlackHole.PreventSpawnFor(delay + 2f + 2f);
    }

    public void LateUpdate() {
        // spawnTime stays 0 until BeginSpawnAnimation runs, so no animation runs before then.
        if (spawnTime > 0f) {
            BigBangParticles.gameObject.SetActive(TimeSinceSpawn < 2f);
            if (BigBangParticles.gameObject.activeSelf) {
                float k = Mathf2.Unlerp(0f, 2f, TimeSinceSpawn);
                // This is true only on the frame where TimeSinceSpawn crosses zero, so the burst
                // plays once after any delay.
                if (TimeSinceSpawn - Time.deltaTime < 0f && TimeSinceSpawn >= 0f) {
                    BigBangParticles.Play();
                }
                BigBangParticles.transform.localScale = Vector3.one * Easing.PowerOut(0f, 1f, 2f, k);
                MeshRenderer bang = BigBangParticles.GetComponentInChildren<MeshRenderer>();
                bang.material.color = bang.material.color.SetA(Easing.PowerIn(1f, 0f, 2f, k));
            }

			// The black hole grows from scale 0 to 1 between 0.5 and 6 seconds after spawn.
			BlackHole.transform.localScale = Vector3.one * Easing.PowerOut(0f, 1f, 2f, Mathf2.Unlerp(0.5f, 6f, TimeSinceSpawn));
        }

        if (persistedLevel != Level && GPGames._IsLoggedIn) {
            persistedLevel = Level;
            GPGames.Instance.SetLeaderboard("LEADERBOARD_ID_PLACEHOLDER", persistedLevel);
        }
    }

    public override Tower Spawn(TowerType type = null, TowerSlot slot = null, bool force = false) {
        // Type, slot and force are ignored. Each call adds one level to the same black hole, and
        // once the cap is reached it returns null.
        if (BlackHole.Level >= Game.Stats.MaximumCriticalMass) {
            return null;
        }
        
        BlackHole.Level++;
        if (BlackHole.Level == 1) {
            if (!Towers.Contains(BlackHole)) {
                Towers.Add(BlackHole);
            }
            if (Sound_BlackHoleOpen != null) {
                Sound_BlackHoleOpen.Play();
            }
        }

        return BlackHole;
    }

    public override StageMeta GetMeta(StageMeta meta) {
        if (meta.Towers == null || meta.Towers.Length != 1) {
            meta.Towers = new StageMeta.TowerMeta[1];
        }
                      
        // Offset carries the level, e.g. level 3 is stored as 3f, and RestoreMeta rounds it back.
        meta.Towers[0] = new StageMeta.TowerMeta {
            Offset = Level,
            Type = BlackHole.Type
        };

        return meta;
    }

    public override void RestoreMeta(StageMeta meta) {
        BlackHole.Level = meta.Towers == null || meta.Towers.Length == 0 ? 0 : Mathf.RoundToInt(meta.Towers[0].Offset);
        if (Towers.Count == 0 && BlackHole.Level > 0) {
            Towers.Add(BlackHole);
        }
        else if (BlackHole.Level == 0) {
            Towers.Remove(BlackHole);
        }
    }

    public override float GetAverageIncomePerShot(StageMeta.TowerMeta meta) {
        return meta.Offset * BlackHole.IncomePerLevel;
    }

    public override float EstimateAverageIncome(StageMeta meta) {
        if (meta.Towers == null || meta.Towers.Length == 0) { return 0f; }
        StageMeta.TowerMeta tmeta = meta.Towers[0];
        // Per-shot income divided by the type's interval gives income per second, e.g. level 2
        // with interval 2 and the default IncomePerLevel gives 393206.
        return GetAverageIncomePerShot(tmeta) / tmeta.Interval;
    }
}
