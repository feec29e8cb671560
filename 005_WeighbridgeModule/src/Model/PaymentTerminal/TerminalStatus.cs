namespace WeighbridgeModule.Model.PaymentTerminal
{
    /// <summary>
    /// State of a payment terminal; SmartPay sends it by name (Data.Status).
    /// </summary>
    public enum TerminalStatus
    {
        Unknown = 0,
        NotPaired,
        Ready,
        NotInitialized,
        NotLoggedOn,
        ReversalPending,
        Offline,
        Online,
        Error,
    }
}
