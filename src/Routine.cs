/// <summary>
/// A parsed routine: its instructions in file order.
/// </summary>
public class Routine
{
    public readonly Instruction[] Instructions;

    public Routine(Instruction[] instructions)
    {
        Instructions = instructions;
    }
}
