using SQLite;

#pragma warning disable CS0168
namespace WeighbridgeModule.Model
{
    /// <summary>
    /// Tax settings; TaxRate is a fraction, so 0.1 means 10%.
    /// </summary>
    class InvoiceSetting
    {
        [PrimaryKey]
        public int Id { get; set; }
        public decimal TaxRate { get; set; }
        /// <summary>
        /// Max 32 chars, this is the tax class code
        /// When a tax code is selectd on a line item, a query
        /// is done to get the tax Regime code and tax Factor,
        /// which is then used to calculate the amount of tax to charge
        /// for each line item.
        /// </summary>
        public string TaxCode { get; set; }
        public bool IsValid
        {
            get
            {
                if (string.IsNullOrEmpty(this.TaxCode))
                    return false;

                // A rate of 1 or more is rejected as a fraction, which keeps it below 100%.
                if (this.TaxRate < 0 || this.TaxRate >= 1)
                    return false;

                return true;
            }
        }

        public override string ToString()
        {
            // Example: code "GST" with rate 0.1 prints [InvoiceSetting: "GST"=10.00%].
            return string.Format("[InvoiceSetting: \"{0}\"={1:0.00}%]", this.TaxCode, this.TaxRate * 100);
        }
    }
}
