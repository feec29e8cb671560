/*
 * Plain holder for an EFT transaction's reference, success flag, receipt text, error message and
 * the raw EFTResponse from the client library.
 */
using PCEFTPOS.EFTClient.IPInterface;

namespace WeighbridgeModule.Model.PaymentTerminal.PCEFTPOS
{
    public class EftTransactionResult
    {
        public string TransationRef { get; set; }

        public bool Succ { get; set; }

        public string Receipt { get; set; }

        public string ErrorMessage { get; set; }

        public EFTResponse Response { get; set; }
    }
}
