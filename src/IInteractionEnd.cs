/// <summary>
/// Told when the last finger lifts.
/// </summary>
public interface IInteractionEnd
{
	void EndInteraction(Performance performance);
}
