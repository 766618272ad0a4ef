/// <summary>
/// Told when a press is handed to it: on the finger's down frame, or when an earlier handler
/// deferred the press.
/// </summary>
public interface IInteractionBegin
{
	void BeginInteraction(Performance performance);
}
