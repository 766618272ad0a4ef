/*
 * A team-1 damageable building that is marked dead rather than destroyed when its health runs out,
 * and comes back to life when UpdateHealTime reports recovery. Its Animator state follows each
 * change between alive and dead.
 */
using UnityEngine;

[SelectionBase]
public class AlienBuilding : TerranPlatformItem, IAlienDamageable
{
	public Animator Animator;

	public AlienHPData Health = new AlienHPData(3f);
	public MaterialFlash DamageFlash;

	private bool isDead = false;
	private float deadTime = -1f;

	public override bool CanBeInteractedWith => false;
	public override int Team => 1;
	public override bool IsDead => isDead;

	public float TimeSinceDead => Time.time - deadTime;

	public void OnEnable()
	{
		if (Animator != null)
			Animator.Play(isDead ? "Dead" : "Idle");
	}

	public void Update()
	{
		if (UpdateHealTime(ref Health, 0.5f * 3600f, 5f))
			NotifyDead(false);

		if (hpBarInstance != null)
			UpdateHPBar(hpBarInstance, Health, isDead);

		UpdateDamageFlash(ref DamageFlash, Health);
	}

	public void LateUpdate()
    {
        UpdateHP(Health);	
    }

    public void TakeDamage(float amount)
    {
        if (Health.IsDead)
            return;

        Health.TakeDamage(amount);

		if (Health.IsDead)
			NotifyDead(true);
        else if (Animator != null)
            Animator.CrossFade("Damage", 0.05f);
    }

    private void NotifyDead(bool dead)
    {
        // Acting only on a change keeps deadTime and the animation from restarting on every call.
        if (isDead == dead)
            return;

        isDead = dead;
        deadTime = Time.time;

        if (Animator != null)
            Animator.CrossFade(isDead ? "Dead" : "Damage", 0.5f);
    }
}
