/// <summary>
/// Told every frame after the press began while a finger stays down.
/// </summary>
public interface IInteractionUpdate
{
	void UpdateInteraction(Performance performance);
}
