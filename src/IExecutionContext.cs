/// <summary>
/// Carries out the commands of routine instructions.
/// </summary>
public interface IExecutionContext
{
    /// <summary>
    /// Starts (activate) or ends the instruction's command. silent asks for no visible effect, as
    /// when a routine skips ahead. Returns false when this context does not know the command.
    /// </summary>
    bool InvokeCommand(Instruction instruction, bool activate, bool silent);

    /// <summary>
    /// Whether the started instruction is still running. With soft, the instruction has not been
    /// started: a prewarm looks ahead for a part of the routine the game has already done, and
    /// asks whether this instruction still waits on the game.
    /// </summary>
    InstructionProgress GetIsComplete(Instruction instruction, ExecutionModes mode, bool soft);
}
