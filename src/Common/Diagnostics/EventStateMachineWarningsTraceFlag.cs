namespace Common.Diagnostics
{
    /// <summary>
    /// Switches on the warnings of <see cref="EventStateMachine{E,S}"/> about possible software defects.
    /// </summary>
    public class EventStateMachineWarningsTraceFlag
    {
    }
}
