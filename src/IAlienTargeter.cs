/// <summary>
/// An alien-mode entity that limits which enemies it may pick. AlienStage.GetNearestEnemy asks
/// it about each candidate.
/// </summary>
public interface IAlienTargeter
{
	bool CanTarget(AlienEntity candidate);
}
