namespace RMSLib.AppData
{
    /// <summary>
    /// Decides whether a failed check blocks completing a checklist.
    /// </summary>
    public enum ValidationResultType
    {
        Error,      // Completion of a checklist is prohibited
        Warning     // Completion is allowed but the failed check is logged
    };
}
