/*
 * Holds a ticket charge result: the total excluding tax, the highest price tier applied (0 when
 * none), and detail texts.
 */
namespace WeighbridgeModule.Model
{
    public class TicketChargeInfo
    {
        public decimal TotalChargeExcTax { set; get; }
        public int MaxTieredPriceApplied { set; get; }   // 0 (not tired pricing), 1, 2, 3
        public string TieredPriceDetail { set; get; }
        public string SwingRateDetail { set; get; }
    }
}
