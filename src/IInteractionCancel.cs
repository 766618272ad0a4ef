/// <summary>
/// Told when the press is taken from it: it deferred the press, or the touch was cancelled.
/// </summary>
public interface IInteractionCancel
{
	void CancelInteraction(Performance performance);
}
