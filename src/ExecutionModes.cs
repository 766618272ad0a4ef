/// <summary>
/// How a routine execution is stepped. Update is the normal step each frame. Prewarm is the
/// first step of a routine begun while the game runs: it catches up with the game, skipping
/// silently the parts whose closing condition already holds.
/// </summary>
public enum ExecutionModes
{
    Update,
    Prewarm,
}
