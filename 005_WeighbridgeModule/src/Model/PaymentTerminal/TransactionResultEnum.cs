/*
 * Outcome of a terminal transaction; Unknown (0) is the default.
 */
namespace WeighbridgeModule.Model.PaymentTerminal
{
    public enum TransactionResultEnum
    {
        Unknown = 0,
        OkAccepted,
        OkDeclined,
        OkUnavailable,
        Cancelled,
        Failed,
        FailedInterface,
        Successful,
    }
}
