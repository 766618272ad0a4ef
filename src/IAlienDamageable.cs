/// <summary>
/// Something in alien mode that fights: it belongs to a team, can die and takes damage.
/// </summary>
public interface IAlienDamageable
{
	/// <summary>
	/// Team.Terran (0) for the player's units, 1 for aliens. A negative team is neutral and never
	/// targeted.
	/// </summary>
	int Team { get; }

	bool IsDead { get; }

	void TakeDamage(float amount);
}
