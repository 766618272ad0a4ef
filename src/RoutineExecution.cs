using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One running routine. Each Execute call works on the instruction at InstructionId: it starts
/// it through the first execution context that knows its command, asks whether it is complete
/// and, once it is, moves on. "Wait expression" is run here: it holds the routine until the
/// expression, read through Context, is true (a number counts as true when it is not 0).
/// An instruction that completes at once, such as a tap hint, is not ended when the routine moves
/// past it: it stays on beside what follows, until the next Wait or the next instruction the
/// routine had to wait for completes, or the routine ends. An instruction the routine waited for
/// ends as soon as it completes.
/// </summary>
public class RoutineExecution
{
    public interface IJob
    {
        bool Allocated { get; set; }
    }

    private struct Running
    {
        public Instruction Instruction;
        public IExecutionContext Context;
    }

    public const string WaitCommand = "Wait";

    static readonly string[] comparisons = new string[] { ">=", "<=", "==", "!=", ">", "<" };

    public Routine Routine;
    public RoutineReference Reference;
    public IValueContainer Context;
    public IExecutionContext[] ExecutionContexts;

    /// <summary>
    /// Index of the current instruction. It equals the instruction count once the routine is
    /// done.
    /// </summary>
    public int InstructionId;

    private bool isEnded;
    private bool isStarted;
    private bool hasWaited;
    private IExecutionContext handler;
    private readonly List<Running> lingering = new List<Running>();

    /// <summary>
    /// Takes one step. Returns false once the routine is done or ended, and true otherwise, whether
    /// or not InstructionId moved.
    /// </summary>
    public bool Execute(ExecutionModes mode)
    {
        if (isEnded || InstructionId >= Routine.Instructions.Length)
            return false;

        var instruction = Routine.Instructions[InstructionId];
        if (!isStarted)
        {
            // A prewarm catches up with the game: a part whose closing Wait already holds is run
            // silently in one step.
            if (mode == ExecutionModes.Prewarm && SkipDonePart(mode))
                return true;

            handler = instruction.Command == WaitCommand ? null : Invoke(instruction, false);
            isStarted = true;
        }

        if (GetProgress(instruction, mode) == InstructionProgress.Active)
        {
            hasWaited = true;
            return true;
        }

        if (handler != null)
            lingering.Add(new Running() { Instruction = instruction, Context = handler });
        // A Wait closes a part of the routine, so the hints of that part end with it.
        if (hasWaited || instruction.Command == WaitCommand)
            EndLingering(false);

        InstructionId++;
        isStarted = false;
        hasWaited = false;
        handler = null;

        if (InstructionId >= Routine.Instructions.Length)
            EndLingering(false);

        return true;
    }

    /// <summary>
    /// Ends every instruction still on and stops the routine. silent is passed on to the
    /// execution contexts.
    /// </summary>
    public void End(bool silent)
    {
        if (isStarted && handler != null)
            handler.InvokeCommand(Routine.Instructions[InstructionId], false, silent);
        isStarted = false;
        handler = null;

        EndLingering(silent);
        isEnded = true;
    }

    /// <summary>
    /// Returns the index of a free job, marked allocated and otherwise default. Freed slots are
    /// reused before the list grows.
    /// </summary>
    public static int RequireNewJob<T>(List<T> jobs) where T : struct, IJob
    {
        int id = 0;
        while (id < jobs.Count && jobs[id].Allocated)
            id++;
        if (id == jobs.Count)
            jobs.Add(default(T));

        var job = default(T);
        job.Allocated = true;
        jobs[id] = job;
        return id;
    }

    /// <summary>
    /// Clears the job so its slot can be reused, and sets id to -1.
    /// </summary>
    public static void ReturnJob<T>(List<T> jobs, ref int id) where T : struct, IJob
    {
        jobs[id] = default(T);
        id = -1;
    }

    private IExecutionContext Invoke(Instruction instruction, bool silent)
    {
        for (int i = 0; i < ExecutionContexts.Length; i++)
        {
            if (ExecutionContexts[i].InvokeCommand(instruction, true, silent))
                return ExecutionContexts[i];
        }

        // An unknown command is reported and counts as complete.
        Debug.LogError("Routine command not handled: " + instruction.Command);
        return null;
    }

    private InstructionProgress GetProgress(Instruction instruction, ExecutionModes mode)
    {
        if (instruction.Command == WaitCommand)
        {
            // Problems in the expression are reported on the first check only.
            return Evaluate(instruction.Parameters, !hasWaited) ? InstructionProgress.Complete : InstructionProgress.Active;
        }

        if (handler == null)
            return InstructionProgress.Complete;

        return handler.GetIsComplete(instruction, mode, false);
    }

    private void EndLingering(bool silent)
    {
        for (int i = lingering.Count - 1; i >= 0; i--)
            lingering[i].Context.InvokeCommand(lingering[i].Instruction, false, silent);
        lingering.Clear();
    }

    /// <summary>
    /// Looks ahead from the current instruction to the next Wait. If that Wait already holds and
    /// nothing before it would still wait on the game, the part up to and including the Wait is
    /// started and ended silently and true is returned. A part with no Wait after it is never
    /// skipped.
    /// </summary>
    private bool SkipDonePart(ExecutionModes mode)
    {
        var instructions = Routine.Instructions;
        int last = InstructionId;
        for (; last < instructions.Length; last++)
        {
            var instruction = instructions[last];
            if (instruction.Command == WaitCommand)
            {
                if (!Evaluate(instruction.Parameters, false))
                    return false;
                break;
            }

            for (int c = 0; c < ExecutionContexts.Length; c++)
            {
                if (ExecutionContexts[c].GetIsComplete(instruction, mode, true) == InstructionProgress.Active)
                    return false;
            }
        }
        if (last >= instructions.Length)
            return false;

        for (int i = InstructionId; i < last; i++)
        {
            var context = Invoke(instructions[i], true);
            if (context != null)
                context.InvokeCommand(instructions[i], false, true);
        }

        InstructionId = last + 1;
        if (InstructionId >= instructions.Length)
            EndLingering(true);
        return true;
    }

    /// <summary>
    /// Reads "operand" or "operand comparison operand", where an operand is a number, true, false
    /// or a value path such as Alien.TerranTower.Count: each name is looked up in the container
    /// the path has reached so far, starting with Context. Example: "Alien.Bot.Count >= 2".
    /// Anything that does not read as a value gives false.
    /// </summary>
    private bool Evaluate(string expression, bool report)
    {
        var text = new TextParser(expression, 0, -1, true, string.Empty);
        double left, right;
        if (!ReadOperand(ref text, out left))
            return Fail(expression, report);

        if (text.IsAtEnd)
            return left != 0;

        int comparison = text.Match(comparisons);
        if (comparison < 0 || !ReadOperand(ref text, out right) || !text.IsAtEnd)
            return Fail(expression, report);

        switch (comparison)
        {
            case 0: return left >= right;
            case 1: return left <= right;
            case 2: return left == right;
            case 3: return left != right;
            case 4: return left > right;
            default: return left < right;
        }
    }

    private static bool Fail(string expression, bool report)
    {
        if (report)
            Debug.LogError("Routine expression not understood: " + expression);
        return false;
    }

    private bool ReadOperand(ref TextParser text, out double value)
    {
        value = 0;
        if (text.IsAtEnd)
            return false;

        if (char.IsDigit(text[0]) || text[0] == '-')
        {
            value = text.TakeFloat();
            return true;
        }
        if (text.Match("true"))
        {
            value = 1;
            return true;
        }
        if (text.Match("false"))
            return true;

        var container = Context;
        while (true)
        {
            var variable = container.GetValue(ref text);
            if (!variable.IsValid)
                return false;

            bool isValue = true;
            container = null;
            if (variable.IsType<IValueContainer>())
            {
                container = variable.Get<IValueContainer>();
                isValue = false;
            }
            else if (variable.IsType<bool>())
                value = variable.Get<bool>() ? 1 : 0;
            else if (variable.IsType<int>())
                value = variable.Get<int>();
            else if (variable.IsType<float>())
                value = variable.Get<float>();
            else if (variable.IsType<double>())
                value = variable.Get<double>();
            else if (variable.IsType<short>())
                value = variable.Get<short>();
            else if (variable.IsType<byte>())
                value = variable.Get<byte>();
            EvalVariable.Delete(ref variable);

            if (isValue)
                return true;
            // A container is followed by ".name". It can be missing, e.g. a stage not loaded yet.
            if (container == null || !text.Match('.'))
                return false;
        }
    }
}
