/*
 * A value-type health record with clamped damage and healing, plus the times of the last hit and
 * heal. Because it is a struct, owners keep it in a field and pass it by ref so that changes
 * persist.
 */
using UnityEngine;
using System;

[Serializable]
public struct AlienHPData
{
    public float HP;
    public float MaxHP;

    private float lastHitTime;
    private float lastHealTime;

    public AlienHPData(float hp)
    {
        MaxHP = HP = hp;

        // A value of -1 marks "never", so TimeSinceHit is Time.time + 1 before the first hit.
        lastHitTime = lastHealTime = -1f;
    }

    public float HPNorm => HP / MaxHP;
    public bool IsDead => HP <= 0f;
    public bool IsFullHP => HP >= MaxHP;

	public float TimeSinceHit => Time.time - lastHitTime;
	public float TimeSinceHeal => Time.time - lastHealTime;

	public bool TakeDamage(float amount)
    {
        // HP is clamped at 0, so overkill damage still leaves IsDead true and HPNorm at 0.
        HP = Mathf.Max(0f, HP - amount);
		lastHitTime = Time.time;

        return IsDead;
    }

    public bool Heal(float amount)
    {
        var newHP = Mathf.Min(MaxHP, HP + amount);
        // lastHealTime moves only when HP actually rises, so healing at full HP does not reset
        // TimeSinceHeal.
        if(HP != newHP)
        {
            HP = newHP;
            lastHealTime = Time.time;
        }

        return IsFullHP;
    }
}
