namespace RMSLib.AppData.BinCollecting
{
    /// <summary>
    /// Completed and TimedOut bins leave the pending list once they are reported.
    /// </summary>
    public enum BinLiftStatus
    {
        Lifting,    // The bin is being lifted
        Completed,  // The bin has been lifted
        TimedOut,   // The bin lifting has taken too long
    }
}
