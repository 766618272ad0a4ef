/*
 * Owns the running routine executions and steps them every frame. BeginExecution loads a routine,
 * wraps the given context under Game.Instance and registers it. Once NotifyGameStart has run,
 * BeginExecution also steps the routine straight away in Prewarm mode. EndExecution unregisters
 * and ends an execution.
 */
using System.Collections.Generic;
using UnityEngine;

public class Coordinator : Singleton<Coordinator>
{
    private bool isStarted = false;
    private List<RoutineExecution> executions = new List<RoutineExecution>();

    public void Awake()
    {
        isStarted = false;
    }

    public void NotifyGameStart()
    {
        isStarted = true;
        Update();
    }

    public void Update()
    {
        // Walking backwards tolerates removal of the current entry during its step.
        for (int i = executions.Count - 1; i >= 0; i--)
        {
            var execution = executions[i];
            StepExecution(execution, ExecutionModes.Update);
        }
    }

    public RoutineExecution BeginExecution(RoutineReference reference, IValueContainer context = null)
    {
        if (context == null)
            context = Game.Instance;
        else context = new RootValueContainer()
        {
            Parent = Game.Instance,
            This = context,
        };

        // A null reference passes a null asset; if the routine fails to load, null is returned and
        // nothing is registered.
        var routine = RoutineParser.LoadRoutine(reference?.Asset);
        if (routine == null)
            return null;

        var exec = new RoutineExecution()
        {
            Routine = routine,
            Reference = reference,
            Context = context,
            ExecutionContexts = new Game[] { Game.Instance },
        };
        executions.Add(exec);

        // Don't invoke pre-warmed if this coordinator hasn't started yet - more will be invoked on NotifyGameStart()
        if (isStarted)
            StepExecution(exec, ExecutionModes.Prewarm);

        return exec;
    }

    private void StepExecution(RoutineExecution execution, ExecutionModes mode)
    {
        // Keeps executing while each call returns true and moves to a new instruction, for up to
        // 11 passes of 21 calls. A routine still advancing after all 231 calls logs an error.
        for (int i = 10; i >= 0; i--)
        {
            var instrId = execution.InstructionId;
            for (int j = 20; j >= 0; j--)
            {
                if (execution != null && execution.Execute(mode) && execution.InstructionId != instrId)
                    continue;

                i = -1;
                break;
            }
            if (i == 0)
                Debug.LogError("Execution wont settle");
        }
    }

    public void EndExecution(ref RoutineExecution execution)
    {
        if (execution == null)
            return;

        executions.Remove(execution);
        execution.End(false);
        execution = null;
    }
}
