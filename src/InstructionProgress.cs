/// <summary>
/// Whether a routine instruction is still running or done.
/// </summary>
public enum InstructionProgress
{
    Active,
    Complete,
}
