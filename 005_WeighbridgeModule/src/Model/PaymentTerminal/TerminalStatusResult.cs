/*
 * Pairs a payment terminal status with an error message; both are fixed by the constructor because
 * the setters are private.
 */
namespace WeighbridgeModule.Model.PaymentTerminal
{
    public class TerminalStatusResult
    {
        public TerminalStatusResult(TerminalStatus status, string error)
        {
            this.Status = status;
            this.Error = error;
        }

        public TerminalStatus Status { get; private set; }

        /// <summary>
        /// Error message lf result is failed.
        /// </summary>
        public string Error { get; private set; }
    }
}
