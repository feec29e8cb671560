/*
 * Contract for a card payment terminal: its name, its status, and purchases by card alone or by
 * card with cash out, each awaited as a task.
 */
using System;
using System.Threading.Tasks;

namespace WeighbridgeModule.Model.PaymentTerminal
{
    /// <summary>
    /// A card payment terminal (PC-EFTPOS or SmartPay).
    /// </summary>
    public interface IPaymentTerminal : IDisposable
    {
        string GetName();

        Task<TerminalStatusResult> GetStatusAsync();

        Task<TransactionResult> PurchaseByCardAsync(string transRef, decimal amountTotal);

        Task<TransactionResult> PurchaseByCardAndCashAsync(string transRef, decimal amountTotal, decimal amountCash);
    }
}
