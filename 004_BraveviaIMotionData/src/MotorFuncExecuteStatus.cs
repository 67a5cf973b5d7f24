namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// Stored as one byte in drive replies; the values follow in the order of a run, from
    /// Unexecuted to Success or Failed.
    /// </summary>
    public enum MotorFuncExecuteStatus : byte
    {
        Unexecuted,
        Executing,
        Success,
        Failed
    }
}
