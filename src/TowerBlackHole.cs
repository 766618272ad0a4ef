/*
 * Spawns planets around a black hole on a timer and pays out, scaled by level, when they die.
 * Update spawns whenever Interval seconds have passed since the last spawn. PreventSpawnFor shifts
 * that clock forward, and NotifyDeath turns each death into income and effects.
 */
using UnityEngine;

public class TowerBlackHole : Tower {

    public BlackHoleEntity[] PlanetPrefabs;

    private SR_BlackHole blackHoleData;
    public float IncomePerLevel = 393206f;
    public int Level;
    private float lastSpawnTime;
    public AudioSourceRandomizer Sound_PlanetConsume;
    public AudioSourceRandomizer Sound_PlanetPop;
    public float TurnSpeed = 30f;

    public float TimeSinceSpawn { get { return Time.time - lastSpawnTime; } }

    public void PreventSpawnFor(float duration) {
        // Backdating by Interval puts Update's next spawn exactly duration seconds from now, e.g.
        // duration 4 with Interval 1 stores a time 3 seconds ahead.
        lastSpawnTime = Time.time + duration - this.Interval;
    }

    public void SpawnPlanet() {
        SpawnPlanet(Vector2.zero);
    }

    public void SpawnPlanet(Vector2 pos) {
        if (Stage == null) {
            return;
        }
        if (Time.time < lastSpawnTime) {
            return;
        }

        BlackHoleEntity prefab = PlanetPrefabs.SelectRandom();
        BlackHoleEntity entity = prefab.Instantiate<BlackHoleEntity>(this.Stage.World);
        entity.BlackHole = this;
        // A zero position means one is picked: a random direction at radius 3.5 in local space,
        // with upper points pushed further up, e.g. y 1 becomes 1.7.
        if (pos == Vector2.zero) {
            pos = Random.insideUnitCircle.normalized * 3.5f;
            if (pos.y > 0.3f) {
                pos.y *= 0.7f + pos.y;
            }
        }
		entity.transform.position = base.transform.TransformPoint(pos);
        		
        lastSpawnTime = Time.time;
    }

    public void Update() {
        if (Stage == null) {
            return;
        }
		// Fetched once, and only from stage 2 on; before that no visuals are updated.
		if (blackHoleData == null && Game.Instance.StageId >= 2) {
			blackHoleData = SR_BlackHole.RequireStage();
		}
		
        if (blackHoleData != null) {
            blackHoleData.UpdateVisuals(Level);
        }

        if (TimeSinceSpawn >= this.Interval) {
            SpawnPlanet();
        }
    }

    public override StageMeta.TowerMeta GetMeta() {
        // Meta for this tower goes through StageBlackHole, which stores the level instead.
        throw new System.Exception("Illegal call to TowerBlackHole.GetMeta()");
    }

    public override void RestoreMeta(StageMeta.TowerMeta tmeta) {
        throw new System.Exception("Illegal call to TowerBlackHole.RestoreMeta()");
    }

    public void NotifyDeath(BlackHoleEntity entity) {
        Vector3 pos =  this.transform.InverseTransformPoint(entity.transform.position);
        // Flattening onto the tower's local z = 0 plane places the income effects level with the
        // black hole.
        pos.z = 0f;
        Vector3 animatePos = this.transform.TransformPoint(pos);
        // Scales with level and the production factor, e.g. level 2 at factor 1 gives 786412 with
        // the default IncomePerLevel.
        float income = IncomePerLevel * Level * Stage.Game.ProductionFactor;
        Stage.Game.NotifyBioMassIncome(income, -1f, 0.5f);
        Stage.NotifyIncome(income, animatePos, 0.8f);
        Stage.NotifyDeath(animatePos);
        if (Sound_PlanetPop != null) {
            Sound_PlanetPop.PlayDelayed(0.7f);
        }
    }
}
