/// <summary>
/// Team numbers of alien mode. These are int constants rather than an enum because
/// IAlienDamageable.Team is an int and is compared with them directly. Aliens are team 1, and a
/// negative team is neutral.
/// </summary>
public static class Team
{
	public const int Terran = 0;
}
