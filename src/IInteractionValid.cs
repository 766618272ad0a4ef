/// <summary>
/// A handler that takes presses only while IsInteractionValid is true; the dispatcher skips it
/// otherwise.
/// </summary>
public interface IInteractionValid
{
	bool IsInteractionValid { get; }
}
