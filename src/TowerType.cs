/*
 * Configures one kind of tower: prefab and display settings, prices, purchase and merge counters,
 * and the grunts it may produce with their weights. Create spawns a tower of this kind into a
 * stage, EstimateAverageIncome gives expected income per second from the weights and Interval, and
 * Serialize passes the three counters through a Serializer.
 */
using UnityEngine;

public class TowerType : MonoBehaviour
{
    public Tower TowerPrefab;
    public Transform ShowOffExtrasPrefab;

    public float ShowOffScale = 1;
    public Vector3 ShowOffOffset = Vector3.zero;
    public float ShowOffRot = -15;


    public int BuyCountBio = 0;
    public int BuyCountCoin = 0;
    public int MergeCount = 0;
    public enum GoldenStates : byte { None = 0, Unlocked, Enabled }
    public GoldenStates GoldenState = GoldenStates.None;

    public string FileId;
    public Sprite Thumbnail;

    public long CostBio = 0;
    public int CostCoin;

    public float Interval = 2;

    public GruntTarget[] GruntTypes;

    public string Name => name;

    [System.Serializable]
    public class GruntTarget
    {
        public GruntType Grunt;
        public float Chance = 1;
    }

    public Tower Create(Stage stage, bool enable = true)
    {
        // With no stage the tower is created without a parent and is not registered.
        Tower tower = TowerPrefab.Instantiate<Tower>(stage != null ? stage.World : null, false, false);
        tower.Type = this;
        if (stage != null) stage.AddItem(tower);
        if (enable) tower.gameObject.SetActive(true);
        return tower;
    }

    public float EstimateAverageIncome()
    {
        // Income is per Interval seconds, so a zero Interval returns 0 rather than dividing by
        // zero.
        if (Interval == 0) return 0;
        float sum = 0, total = 0;
        for (int i = 0; i < GruntTypes.Length; i++)
        {
            GruntTarget target = GruntTypes[i];
            // Chances are relative weights, not probabilities. Example: income 10 weight 1 and
            // income 40 weight 3 give 130 / 4 = 32.5 per spawn; with Interval 2 that is 16.25 per
            // second.
            sum += target.Grunt.Income * target.Chance;
            total += target.Chance;
        }
        // No weight at all returns 0.
        if (total == 0) return 0;
        return sum / total / Interval;
    }

    public MaterialSet[] sheenMaterials;
    public struct MaterialSet
    {
        public Material Normal;
        public Material Boosted;
        public Material Golden;

        /// <summary>
        /// Tells whether a material belongs to this set in any of its three variants.
        /// </summary>
        public bool Match(Material mat) => mat == Normal || mat == Boosted || mat == Golden;
    }

    public void Serialize(Serializer serializer)
    {
        // Each counter is replaced by what SerializeInline returns, in a fixed order of bio buys,
        // coin buys, merges.
        BuyCountBio = serializer.SerializeInline(BuyCountBio);
        BuyCountCoin = serializer.SerializeInline(BuyCountCoin);
        MergeCount = serializer.SerializeInline(MergeCount);
    }
}
