/*
 * Payment terminal that creates a fresh EftClientWrapper for each operation, connects, runs one
 * request and disposes the wrapper at the end of a using block, so no connection is kept between
 * calls. Failures are returned rather than thrown: as an Offline status, a Failed
 * TransactionResult carrying the exception, or an error message string.
 */
using System;
using System.Threading.Tasks;
using PCEFTPOS.EFTClient.IPInterface;
using WeighbridgeModule.Config.PaymentTerminal;

namespace WeighbridgeModule.Model.PaymentTerminal.PCEFTPOS
{
    using GenLib.Utils;
    public class PcEftPOSTerminal : IPaymentTerminal
    {
        private static readonly string LogSource = "PcEftPOSTerminal";

        /// <summary>
        /// Returns null instead of throwing when settings are missing or fail Validate, so callers
        /// must check the result.
        /// </summary>
        public static IPaymentTerminal Create(PcEftPOSSettings settings)
        {
            if (settings == null || !settings.Validate())
            {
                Logger.Warn(LogSource, string.Format("Unable to create PcEftPOSTerminal because setting is empty or invalid."));
                return null;
            }

            return new PcEftPOSTerminal()
            {
                Settings = settings,
            };
        } 

        public PcEftPOSSettings Settings { get; private set; }

        #region interface IPaymentTerminal

        /// <summary>
        /// Holds no resources; each wrapper is disposed by the method that created it.
        /// </summary>
        public void Dispose()
        {

        }

        public string GetName()
        {
            return this.Settings.Name;
        }

        /// <summary>
        /// A reachable EFT-Client counts as Ready; a failed connect or an exception counts as Offline.
        /// </summary>
        public async Task<TerminalStatusResult> GetStatusAsync()
        {
            try
            {
                using (var eft = new EftClientWrapper(this.Settings))
                {
                    var eftResult = await eft.DoConnectAsync();

                    return new TerminalStatusResult(eftResult ? TerminalStatus.Ready : TerminalStatus.Offline, string.Empty);
                }
            }
            catch (Exception x)
            {
                return new TerminalStatusResult(TerminalStatus.Offline, x.Message);
            }
        }

        public async Task<TransactionResult> PurchaseByCardAndCashAsync(string transRef, decimal amountTotal, decimal amountCash)
        {
            // Thrown before the try, so this ArgumentException reaches the caller instead of
            // becoming a Failed result.
            if (amountTotal < amountCash)
            {
                throw new ArgumentException("Total amount must be greater than cash amount.");
            }

            // Only the card share is sent, as a PurchaseCash transaction: a total of 100 with 20
            // in cash sends 80.
            var amountByCard = amountTotal - amountCash;

            try
            {
                using (var eft = new EftClientWrapper(this.Settings))
                {
                    await eft.DoConnectAsync();

                    return await eft.DoTransactionAsync(transRef, TransactionType.PurchaseCash, amountByCard);
                }
            }
            catch (Exception x)
            {
                // TransRef is copied so the failed result still identifies the transaction.
                return new TransactionResult(TransactionResultEnum.Failed, x.Message, x)
                {
                    TransactionRef = transRef
                };
            }
        }

        public async Task<TransactionResult> PurchaseByCardAsync(string transRef, decimal amountTotal)
        {
            // Cash 0 sends the whole total to the card.
            return await this.PurchaseByCardAndCashAsync(transRef, amountTotal, 0.00M);
        }

        public async Task<string> OpenControlPanelAsync()
        {
            try
            {
                using (var eft = new EftClientWrapper(this.Settings))
                {
                    await eft.DoConnectAsync();

                    await eft.DisplayControlPanelAsync(ControlPanelType.Full);

                    // null means success; a non-null string is the error message.
                    return null;
                }
            }
            catch (Exception x)
            {
                return x.Message;
            }
        }
        #endregion
    }
}
