namespace WeighbridgeModule.Model.PaymentTerminal
{
    public class TransactionResult
    {
        public TransactionResult() { }

        /// <summary>
        /// Detail holds a different type of object depending on the transaction, so callers must
        /// know which one to expect.
        /// </summary>
        public TransactionResult(TransactionResultEnum result, string error, object detail)
        {
            this.Result = result;
            this.Error = error;
            this.Detail = detail;
        }

        /// <summary>
        /// Convenience form with no error and no detail.
        /// </summary>
        public TransactionResult(TransactionResultEnum result) : this(result, null, null) { }

        public TransactionResultEnum Result { get; set; }

        /// <summary>
        /// Transaction specific result. For example,
        /// GetClosure's detail is not null, Purchase's detail will always be null.
        /// ex TerminalPayment (From 1.46) returns TransactionID in this field
        /// </summary>
        public object Detail { get; set; }

        /// <summary>
        /// Error message lf result is failed.
        /// </summary>
        public string Error { get; set; }

        public decimal AdjustedAmountPurchase { get; set; }

        public string Receipt { get; set; }

        /// <summary>
        /// From client version 1.68, merchant reference and transaction ID seem to be same field on the terminal.
        /// </summary>
        public string TransactionRef { get; set; }
        public string TransactionId { get; set; }
    }   
}
