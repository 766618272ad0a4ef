/*
 * Rains a volley of asteroids onto the stage path as a one-off income bonus. Initialise spawns the
 * visuals with staggered impact times and books the total through NotifyBioMassIncome. Update then
 * flies each asteroid in a straight line onto its path point. On the frame an asteroid lands,
 * Update fires the impact effects and pays that asteroid's income, and half a second later it
 * destroys the asteroid.
 */
using System.Collections.Generic;
using UnityEngine;

public class AsteroidBonus : MonoBehaviour
{
    [System.Serializable]
    public class Instance
    {
        public Transform Visuals;
        public float PathPosition;

        public float HitTime;
        public float TimeSinceHit { get { return Time.time - HitTime; } }
    }

    public Transform AsteroidPrefab;

    [HideInInspector]
    public int BonusAmount;

    [HideInInspector]
    public Stage Stage;

    [HideInInspector]
    private List<Instance> instances = new List<Instance>();
    public ParticleSystem HitParticles;
    public AudioSourceRandomizer Sound_Invoke;
    public AudioSourceRandomizer Sound_Pound;

    public int AsteroidCount = 5;

    public Game Game
    {
        get { return Stage.Game; }
    }

    [ContextMenu("Test")]
    public void TestInit()
    {
        Initialise(Scene.Instance.Game.Stage);
    }

    public void Initialise(Stage stage)
    {
        Stage = stage;

        for (int i = 0; i < AsteroidCount; i++)
        {
            var instance = UnityExt.Instantiate(AsteroidPrefab, transform, true, false);

            var spawnIndex = AsteroidCount - i - 1;
            // With 5 asteroids, the path fraction for spawnIndex 4 falls between 4/6 and 6/6, and
            // for spawnIndex 0 between 0 and 2/6, so neighbouring windows overlap. Impacts come
            // 0.8 s after Initialise, plus 0.25 s per spawn order, plus up to 0.1 s of jitter.
            instances.Add(new Instance()
            {
                Visuals = instance,
                PathPosition = Mathf.Lerp(4, Stage.Path.Length - 4, (spawnIndex + Random.value * 2) / (AsteroidCount - 1 + 2)),
                HitTime = Time.time + 0.8f + i * 0.25f + Random.Range(0, 0.1f),
            });
        }

        BonusAmount = Mathf.RoundToInt(Game.EstimateAverageBaseIncome() * Game.ProductionFactor * 5 * 2);
        Game.NotifyBioMassIncome(BonusAmount, -1, 0.5f);
        Update();

        if (Sound_Invoke != null)
        {
            Sound_Invoke.Play();
        }
    }

    public void Update()
    {
        for (int i = 0; i < instances.Count; i++)
        {
            var instance = instances[i];
            var time = instance.TimeSinceHit;
            var pos = Stage.Path.GetPositionAt(instance.PathPosition);

            // Before impact the time is negative, so the asteroid hangs (5, 15, 3) units per
            // remaining second away from its point and arrives exactly at time 0.
            instance.Visuals.position = pos + new Vector3(5, 15, 3) * -time;

            if (time >= 0)
            {
                // True only on the one frame where TimeSinceHit crosses zero, so each asteroid's
                // impact fires once.
                if ((time >= 0) && ((time - Time.deltaTime) < 0))
                {
                    // Hit
                    HitParticles.Emit(new ParticleSystem.EmitParams()
                    {
                        position = pos,
                    }, 1);

                    foreach (var particleSystem in instance.Visuals.GetComponentsInChildren<ParticleSystem>())
                    {
                        var emission = particleSystem.emission;
                        emission.enabled = false;
                    }

                    // Integer division: a bonus of 103 over 5 asteroids pays 20 per hit, 100 in
                    // total.
                    Stage.NotifyIncome(BonusAmount / AsteroidCount, pos);

                    for (int j = 0; j < 3; j++)
                    {
                        Stage.NotifyDeath(pos + Vector3.up * 0.3f + Vector3.Scale(Random.insideUnitSphere, new Vector3(0.5f, 0, 0.5f)));
                    }

                    Stage.Camera.Shake(0.08f, 0.3f);

                    if (Sound_Pound != null)
                    {
                        Sound_Pound.Play();
                    }
                }

                if (time > 0.5f)
                {
                    Destroy(instance.Visuals.gameObject);
                    instance.Visuals = null;
                    // Post-decrement keeps i on the element that slid into the removed slot.
                    instances.RemoveAt(i--);
                }
            }
        }
    }
}
