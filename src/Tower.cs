/*
 * Serves as the base stage entity for towers. It holds a TowerType, records when the tower was
 * powered and depowered so it can derive a fade value, and picks grunt types through the stage. It
 * also swaps renderer materials between normal, boosted and golden variants that are cached on the
 * TowerType. Subclasses override AttemptShoot, the meta methods and the drag and clone hooks.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A tower kills grunts when it cannot tolerate them being
/// any further.
/// </summary>
public class Tower : StageEntity
{
    public TowerType Type;
    public Transform Pivot;
    public TEffect LaserEffect;

    /// <summary>
    /// These start values put the depowered time after the powered time, so IsPowered starts false.
    /// </summary>
    protected float poweredTime = -101;
    protected float depoweredTime = -100;

    public TowerType.GruntTarget[] GruntTargets
    {
        get
        {
            return Type.GruntTypes;
        }
    }

    public float TimeSincePowered
    {
        get
        {
            return Time.time - poweredTime;
        }
    }

    public float TimeSinceDepowered
    {
        get
        {
            return Time.time - depoweredTime;
        }
    }

    public float Interval
    {
        get
        {
            return this.Type.Interval;
        }
    }

    public bool IsPowered
    {
        get
        {
            return poweredTime >= depoweredTime;
        }
    }

    private bool buffed;
    public bool IsBuffed
    {
        get
        {
            return Type.GoldenState == TowerType.GoldenStates.Enabled || buffed;
        }
    }

    [System.NonSerialized]
    private Renderer[] renderers;

    public float GetPowered(
        float inTime = 1, float outTime = 1,
        float inDelay = 0, float outDelay = 0)
    {
        // f is the progress of the power-in ramp and f2 that of the power-out ramp. Example:
        // depowered at 20 after being powered long ago, at 20.25 with outTime 1 this returns 1 -
        // 0.25 = 0.75, reaching 0 at 21. The 0.01 floor avoids dividing by zero.
        float f = Mathf.Clamp01((TimeSincePowered - inDelay) / Mathf.Max(inTime, 0.01f));
        float f2 = Mathf.Clamp01((TimeSinceDepowered - outDelay) / Mathf.Max(outTime, 0.01f));
        return IsPowered ? (f + (1 - f2)) : (f + (0 - f2));
    }

    public void Start()
    {
        UpdateSheen();
    }

    public virtual void AttemptShoot()
    {
    }

    public virtual void NotifyPowered(bool value)
    {
        if (value)
        {
            poweredTime = Time.time;
        }
        else
        {
            depoweredTime = Time.time;
            // Keeps poweredTime strictly below depoweredTime, so IsPowered turns false even when
            // power goes on and off in the same frame.
            poweredTime = Mathf.Min(poweredTime, depoweredTime - 0.01f);
        }
    }

    public GruntType SelectGruntTarget(float rnd = -1)
    {
        return Stage.SelectChance(GruntTargets, rnd);
    }

    public virtual float EstimateIncomePerSecond()
    {
        return this.Stage.GetAverageIncomePerSecond(GetMeta());
    }

    public virtual StageMeta.TowerMeta GetMeta()
    {
        return new StageMeta.TowerMeta
        {
            Type = Type
        };
    }

    public virtual void RestoreMeta(StageMeta.TowerMeta tmeta)
    {
    }

    /// <summary>
    /// Invoked when the user is manipulating the object to drag it
    /// around the world, specifically where the notification that
    /// the item is being spawned out from under the user's finger.
    /// </summary>
    public virtual void NotifyDragging(bool dragging, Vector3 velocity)
    {

    }

    /// <summary>
    /// Invoked to allow a tower to clone its state to another tower.
    /// </summary>
    public virtual void CloneTarget(Tower tower)
    {

    }

    public void Destroy()
    {
        this.OnDestroy();
        // Only this component is destroyed, not its GameObject; the OnDestroy call first removes
        // it from the stage.
        Destroy(this);
    }

    public void SetBuffed(bool enabled)
    {
        buffed = enabled;
        // Reapplies the materials so the boosted look follows the flag.
        UpdateSheen();
    }

    public void UpdateSheen(bool forceGolden = false)
    {
        if (renderers == null || renderers.Length == 0)
            renderers = GetComponentsInChildren<Renderer>();

        // The material sets are built once per TowerType, from the renderers of whichever tower
        // gets here first, and are then shared by every tower of that type.
        if (Type.sheenMaterials == null)
        {
            var allMats = new List<Material>();
            for (int i = 0; i < renderers.Length; i++)
            {
                var rend = renderers[i];
                if (rend == null || rend.gameObject.CompareTag("NoGold"))
                    continue;
                for (int j = 0; j < rend.sharedMaterials.Length; j++)
                {
                    var mat = rend.sharedMaterials[j];
                    if (!allMats.Contains(mat) && mat != null)
                        allMats.Add(mat);
                }
            }

            Type.sheenMaterials = new TowerType.MaterialSet[allMats.Count];
            for (int i = 0; i < Type.sheenMaterials.Length; i++)
            {
                var mat = allMats[i];
                var matSet = new TowerType.MaterialSet
                {
                    Normal = mat,
                    Boosted = new Material(mat),
                    Golden = new Material(mat),
                };
                // Falls back to the scene's game when the tower is not bound to a stage.
                var game = Stage != null ? Stage.Game : Scene.Instance.Game;
                if (game != null)
                {
                    if (game.BoostedShader != null)
                        matSet.Boosted.shader = game.BoostedShader;
                    if (game.GoldenShader != null)
                        matSet.Golden.shader = game.GoldenShader;
                }
                // Boosted and golden are copies of the normal material, switched by these keywords
                // and by the game's shaders when they are set.
                matSet.Boosted.EnableKeyword("ENABLE_SHEEN");
                matSet.Golden.EnableKeyword("ENABLE_GOLDEN");
                Type.sheenMaterials[i] = matSet;
            }
        }

        for (int i = 0; i < renderers.Length; i++)
        {
            var rend = renderers[i];
            if (rend == null || rend.gameObject.CompareTag("NoGold"))
                continue;
            var mats = rend.sharedMaterials;
            for (int j = 0; j < rend.sharedMaterials.Length; j++)
            {
                var mat = mats[j];
                for (int k = 0; k < Type.sheenMaterials.Length; k++)
                {
                    var matSet = Type.sheenMaterials[k];
                    if (matSet.Match(mat))
                    {
                        // Golden wins over boosted, and boosted wins over normal; slots that no
                        // set matches keep their material.
                        mats[j] = Type.GoldenState == TowerType.GoldenStates.Enabled || forceGolden ? matSet.Golden : IsBuffed ? matSet.Boosted : matSet.Normal;
                        break;
                    }
                }
            }
            // The sharedMaterials getter returns a copy, so the edited array must be assigned back
            // for the change to take effect.
            rend.sharedMaterials = mats;
        }
    }
}
