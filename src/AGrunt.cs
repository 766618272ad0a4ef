/*
 * An enemy steered by a NavMeshAgent that, while it has no entity target, looks at random moments
 * for an opposing-team damageable entity close to itself and to its rally point, and otherwise
 * sometimes wanders to a random point near the rally. Once a target is valid, base-class helpers
 * steer the agent and run attacks, while this class adds a side-to-side sway when walking and a
 * scale pulse while attacking. Health is shared by TakeDamage, the damage flash and the HP display
 * in LateUpdate.
 */
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
public class AGrunt : AlienEntity, IAlienDamageable
{
    /// <summary>
    /// Used both as the maximum distance at which targets are noticed and as the default rally
    /// radius.
    /// </summary>
    public const float AggroRange = 3f;

    public NavMeshAgent Agent;
    /// <summary>
    /// When null, IsNearRally accepts every position, so the grunt roams with no rally limit.
    /// </summary>
    [System.NonSerialized]
    public Transform RallyPoint;

    public AlienHPData Health = new AlienHPData(2f);
    public MaterialFlash DamageFlash;

    [System.NonSerialized]
    public float RallyRange = AggroRange;

    private AlienStage.Target target;
    /// <summary>
    /// A value of -1 means no attack is running; ProcessAttackTarget updates it through a ref
    /// parameter.
    /// </summary>
    private float attackBeginTime = 0f;

    /// <summary>
    /// Holds the sway last applied so Update can undo it before refacing, which keeps sway from
    /// piling up frame after frame.
    /// </summary>
    private Quaternion walkRotation = Quaternion.identity;

    public override bool CanBeInteractedWith => false;
    public override int Team => 1;
    public override bool IsDead => Health.IsDead;

    public float TimeSinceTarget => target.TimeSinceBegin;

    public void Awake()
    {
        // Facing is set by hand through RepairAgentFacing and the sway, so the agent must not
        // rotate the transform as well.
        if (Agent != null)
            Agent.updateRotation = false;
    }

    public void TakeDamage(float amount)
    {
        // Returning early stops Destroy from being called a second time on an already dead grunt.
        if (Health.IsDead)
            return;

        Health.TakeDamage(amount);
        
        if (Health.IsDead)
            Destroy(gameObject);
    }

    public void SetTarget(AlienStage.Target target)
    {
        this.target = target;
        // Any new target cancels an attack in progress.
        this.attackBeginTime = -1f;
    }

    public void SetRallyPoint(Transform tform, float range = AggroRange)
    {
        RallyPoint = tform;
        RallyRange = range;
    }

    public void Update()
    {
        if(target.Entity == null)
        {
            // This fires on about three frames per second; at 60 fps deltaTime is about 0.0167,
            // which gives a 5% chance per frame.
            if(Random.value < Time.deltaTime * 3)
            {
                AlienEntity pick = null;
                for (int j = 0; j < Stage.Entities.Count; j++)
                {
                    var entity = Stage.Entities[j] as AlienEntity;
                    // Entities that are not AlienEntity become null here and are skipped by this
                    // check.
                    var damageable = entity as IAlienDamageable;
                    if (damageable == null)
                        continue;
                    if (damageable.Team == Team)
                        continue;

                    // The rally test uses three times RallyRange; with the default of 3, a
                    // candidate may be up to 9 units from the rally point.
                    if (!IsInRange(entity.transform.position) || !IsNearRally(entity.transform.position, 3f))
                        continue;
                    // Each later candidate replaces the pick with a 50% chance, so later entries
                    // in Stage.Entities are favoured.
                    if (pick == null || Random.value < 0.5f)
                        pick = entity;
                }

                if (pick != null)
                    SetTarget(new AlienStage.Target(pick));
            }

            // The grunt also wanders when a point target is older than 4 seconds, so it does not
            // wait forever on an unreachable point.
            if (!target.IsValid || TimeSinceTarget > 4f)
            {
                if (Random.value < Time.deltaTime / 2f)
                {
                    var near = Vector3.zero;
                    // The grunt tries up to 20 random offsets scaled by 5; if none lies near the
                    // rally point, it uses the last one tried.
                    for(int i = 0; i < 20; i++)
                    {
                        near = transform.position + Random.insideUnitCircle.Y() * 5f;
                        if (IsNearRally(near, 1f))
                            break;
                    }
                    near = AlienStage.GetNearestPoint(near);

                    SetTarget(new AlienStage.Target(near));
                }
            }
        }

        if(target.IsValid)
        {
            UpdateAgentWithTarget(target, Agent, false);

            // While an attack runs, a larger value (2) is passed than otherwise (1).
            var nearTarget = GetIsNearTarget(target, Agent, attackBeginTime != -1f ? 2 : 1);
            var walking = GetIsWalking(Agent);

            if (walking)
                transform.rotation *= Quaternion.Inverse(walkRotation);
            RepairAgentFacing(Agent, target);
            if (walking)
            {
                var distance = Agent.remainingDistance;
                // remainingDistance can be NaN, for example while a path is pending, so the
                // straight-line distance minus the stopping distance is used instead.
                if (float.IsNaN(distance))
                    distance = (target.GetPosition() - transform.position).magnitude - Agent.stoppingDistance;

                walkRotation = GetWalkRotation(distance);
                transform.rotation *= walkRotation;
            }

            // A point target is dropped once the agent stops walking.
            if (!walking && target.Entity == null)
                target = default(AlienStage.Target);

            if (target.Entity != null)
            {
                ProcessAttackTarget(target, nearTarget, ref attackBeginTime);
                
                if (target.Entity == null || target.Entity.IsDead)
                    target = default(AlienStage.Target);
            }

            if (attackBeginTime != -1f)
            {
                var id = GetAttackId(Time.time - attackBeginTime);
                var time = Time.time - attackBeginTime;
                var timing = GetAttackAnimationTiming(time, id);
                // The pulse fades as timing grows; for timing 0.1, z = 1 + 0.5·sin(2)·0.9 ≈ 1.41.
                transform.localScale = new Vector3(1f, 1f, 1f + 0.5f * Mathf.Sin(timing * 20f) * (1f - timing));
            }
            else
                transform.localScale = Vector3.one;
        }

        UpdateDamageFlash(ref DamageFlash, Health);
    }

	private bool IsInRange(Vector3 pos)
	{
        // Comparing squared lengths avoids a square root.
        var range = (pos - transform.position).sqrMagnitude;
        if (range > AggroRange * AggroRange)
            return false;

        return true;
    }

    private bool IsNearRally(Vector3 pos, float leniencyModifier = 1f)
    {
        if(RallyPoint != null)
        {
            var rallyRange = (pos - RallyPoint.position).sqrMagnitude;
            // With RallyRange 3 and leniency 3, the check compares against 81, which is 9 squared.
            var rallyCheckRange = RallyRange * leniencyModifier;
            if (rallyRange > rallyCheckRange*rallyCheckRange)
                return false;
        }
        return true;
    }

    private Quaternion GetWalkRotation(float distance)
    {
        // The result swings ±3 degrees about the up axis and completes one cycle for every 1/6
        // unit of remaining distance (12π·d).
        return Quaternion.AngleAxis(Mathf.Sin(distance * 3 * 4f * Mathf.PI)*3f, Vector3.up);
    }

    public void LateUpdate()
    {
        UpdateHP(Health);
        UpdateShadow();
    }

    public override float GetDistance2ToRay(Ray mray)
	{
        return base.GetDistance2ToRay(mray) * 4f; // Quite a small target currently. Making it a bit easier to click.
	}
}
