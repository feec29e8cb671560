
/*
 * Turns terminal status and transaction result enum values into fixed English messages for
 * display. Both methods are plain lookups with no state, and any value without its own case, such
 * as an Unknown member, gets a generic fallback sentence.
 */
namespace WeighbridgeModule.Model.PaymentTerminal
{
    public static class PaymentTerminalHelper
    {
        /// <summary>
        /// Maps each TerminalStatus to a sentence. GetStatusAsync in SmartPayTerminal produces
        /// Unknown when a reply has no data or the request throws, and that value lands in the
        /// default branch.
        /// </summary>
        public static string GetTerminalStatusText(TerminalStatus status)
        {
            switch (status)
            {
                case TerminalStatus.NotPaired:
                    return "The terminal hasn't been paired with the Register";
                case TerminalStatus.Ready:
                    return "The terminal is ready to process transactions.";
                case TerminalStatus.NotInitialized:
                    return "The terminal requires initialization";
                case TerminalStatus.NotLoggedOn:
                    return "The terminal is not logged on to the acquirer.";
                case TerminalStatus.ReversalPending:
                    return "The terminal has a reversal pending for a previous transaction.";
                case TerminalStatus.Offline:
                    return "The terminal is OFFLINE.";
                default:
                    return "Terminal status is unknown.";
            }
        }

        /// <summary>
        /// Maps a TransactionResultEnum to a message. The converter in SmartPayResponse returns
        /// Unknown for empty or unrecognised result strings, and that value falls through to
        /// "Unknown error.".
        /// </summary>
        public static string GetTransactionResultText(TransactionResultEnum result)
        {
            switch (result)
            {
                case TransactionResultEnum.OkAccepted:
                    return "Payment is successful.";
                case TransactionResultEnum.OkDeclined:
                    return "Transaction declined";
                case TransactionResultEnum.OkUnavailable:
                    return "Transaction could not be processed at this time.";
                case TransactionResultEnum.Cancelled:
                    return "Transaction was cancelled by the operator or customer, or by the terminal.";
                case TransactionResultEnum.Failed:
                    return "Function was failed.";
                case TransactionResultEnum.FailedInterface:
                    return "Communications error. Please check the Internet connection.";
                default:
                    return "Unknown error.";
            }
        }
    }
}
