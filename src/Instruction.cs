/// <summary>
/// One line of a routine: the command word and the rest of the line as its parameters.
/// </summary>
public class Instruction
{
    public string Command;
    public string Parameters;

    /// <summary>
    /// The execution context's job for this instruction while it runs, or -1 for none.
    /// </summary>
    public int JobId = -1;

    public Instruction(string command, string parameters)
    {
        Command = command;
        Parameters = parameters;
    }
}
