using System;
using System.Linq;
using WeighbridgeModule.Repository;

namespace WeighbridgeModule.Model
{
    /// <summary>
    /// Billing rule matched to tickets; Id is built from its key fields when none has been set.
    /// </summary>
    [Serializable()]
    public class BillingInfo
    {
        private string _id;
        public BillingInfo() : this(BillingInfoSource.Ticket)
        { }

        public BillingInfo(BillingInfoSource source)
        {
            this.Source = source;
        }

        [SQLite.PrimaryKey, SQLite.Unique]
        public string Id
        {
            set
            {
                this._id = value;
            }

            get
            {
                // Composite key example: source 1, site "S1", no other values set gives
                // "1|S1|||...". It is computed once and then cached, so later field changes leave
                // Id unchanged.
                if (string.IsNullOrEmpty(_id))
                {
                    this._id = string.Join("|",
                        (int)this.Source,
                        this.SiteNumber,
                        this.WasteType,
                        this.ServiceFunction,
                        this.ContainerType,
                        this.CustomerNumber,
                        this.CustomerClass,
                        this.HaulerNumber,
                        this.StartDate,
                        this.EndDate,
                        this.JobType,
                        this.IdFromServer);
                }
                return this._id;
            }
        }

        public string IdFromServer { get; set; }

        /// <summary>
        /// Lis, Contract and WDDS
        /// </summary>
        public BillingInfoSource Source { get; set; } 

        /// <summary>
        /// cudtomer number 
        /// </summary>
        public decimal CustomerNumber { get; set; }

        /// <summary>
        /// used to match between customer, site, ContainerType, WasteType and ServiceType
        /// </summary>
        public string CustomerClass { get; set; }

        /// <summary>
        /// current example EK-11
        /// </summary>
        public string FacilityNumber { get; set; }

        public string ContractNumber { get; set; }
        /// <summary>
        /// This should match the subcontractor defined for the transporters. Only the billing info configured for a specific subcontractor can be used in ticket for such transporter (non subcontractor).
        /// </summary>
        public string Subcontractor { get; set; }
        public string PurchaseOrder { get; set; }
        public bool PurchaseOrderRequired { get; set; }
        /// <summary>
        /// Booking Number - an arbitrary business unit defined identifier eg ABC1234 (may represent a delivery Id or business unit identifier) </summary>
        public string BookingNum { get; set; } 
        public string SiteNumber { get; set; }
        public string ContainerType { get; set; }
        public string WasteType { get; set; }
        public string ServiceType { get; set; }
        /// <summary>
        /// derived from Ticket's BillingInfo matching at the POST time, could also be 
        /// set by user manually (which do not make sense now)
        /// </summary>
        public BillingInfoJobType JobType { get; set; }
        public string PriceCode { get; set; }
        public TicketServiceFunction ServiceFunction { get; set; }
        /// <summary>
        /// when DTS was matched to BI, the value was stored in this string (then the ServiceFunction was back caculated from StartDate + EndDate) 
        /// </summary>
        public string StartDate { get; set; }  // yyyyMMdd
        public string EndDate { get; set; }  
        public bool IsWithinDateRange(DateTime date)
        {
            // Dates compare as strings, which works only because both sides use the sortable
            // yyyyMMdd form.
            string ticketDate = Shared.GetSortableDateString(date);
            if (
                (!string.IsNullOrEmpty(this.StartDate) && String.Compare(ticketDate, this.StartDate) < 0)
                || (!string.IsNullOrEmpty(this.EndDate) && String.Compare(ticketDate, this.EndDate) > 0)
            )
                return false;
            return true;
        }

        public decimal HaulerNumber { get; set; }

        /// <summary>
        /// bill at zero cent
        /// </summary>
        public bool NotAvailable { get; set; }
        public string BillingUnit { get; set; }
        public TicketBillingType BillingUnitType
        {
            get
            {
                return GetBillingUnitType(this.BillingUnit);
            }
        }

        /// <summary>
        /// Unit text is matched case-insensitively; anything unrecognised, including null, is
        /// billed by weight.
        /// </summary>
        public static TicketBillingType GetBillingUnitType(string unit)
        {
            if (string.Equals(unit, "EA", StringComparison.OrdinalIgnoreCase)
                || string.Equals(unit, "EACH", StringComparison.OrdinalIgnoreCase)
                || string.Equals(unit, "LOAD", StringComparison.OrdinalIgnoreCase)
                || string.Equals(unit, "LOADS", StringComparison.OrdinalIgnoreCase)
                || string.Equals(unit, "LD", StringComparison.OrdinalIgnoreCase)
                )
            {
                return TicketBillingType.Quantity;
            }

            if (string.Equals(unit, "M3", StringComparison.OrdinalIgnoreCase)
                || string.Equals(unit, "kilolitre", StringComparison.OrdinalIgnoreCase)
                || string.Equals(unit, "kilolitres", StringComparison.OrdinalIgnoreCase)
                || string.Equals(unit, "kiloliter", StringComparison.OrdinalIgnoreCase)
                || string.Equals(unit, "kiloliters", StringComparison.OrdinalIgnoreCase)
                || string.Equals(unit, "litre", StringComparison.OrdinalIgnoreCase)
                || string.Equals(unit, "litres", StringComparison.OrdinalIgnoreCase)
                || string.Equals(unit, "liter", StringComparison.OrdinalIgnoreCase)
                || string.Equals(unit, "liters", StringComparison.OrdinalIgnoreCase)
                || string.Equals(unit, "lt", StringComparison.OrdinalIgnoreCase)
                || string.Equals(unit, "ltr", StringComparison.OrdinalIgnoreCase)
                || string.Equals(unit, "l", StringComparison.OrdinalIgnoreCase)

                || string.Equals(unit, "KL", StringComparison.OrdinalIgnoreCase)        // conversion needed
                || string.Equals(unit, "LT", StringComparison.OrdinalIgnoreCase)        // conversion needed
                )
            {
                return TicketBillingType.Volume;
            }

            return TicketBillingType.Weight;
        }

        /// <summary>
        /// If true user can alter the ServiceRate (savedRate) and force service fee to be calculated
        /// </summary>
        public bool AllowManualOverride { get; set; }
        public decimal MinPrice { get; set; }
        public decimal MaxPrice { get; set; }
        /// <summary>
        /// Min Qty = Min Weight
        /// </summary>
        public decimal MinWeight { get; set; }
        /// <summary>
        /// Billing Rate 1 = Price per Weight until Max Qty = Min Wt + Max Qty 1 = Max Weight 1
        /// </summary>
        public decimal BillingRate1 { get; set; }
        public decimal MinQty { get; set; }
        public decimal MaxQty1 { get; set; }
        /// <summary>
        /// Billing Rate 2 = Price per Weight for Weight between Max Qty 1 and Max Qty 2
        /// </summary>
        public decimal BillingRate2 { get; set; } 
        public decimal MaxQty2 { get; set; }
        public decimal BillingRate3 { get; set; }
        /// <summary>
        /// Max Qty 3= Maximum Weight in this BI's weight range (used to select BI)
        /// </summary>
        public decimal MaxQty3 { get; set; }
        /// <summary>
        /// Tax rate applied to ticket service charges
        /// </summary>
        public decimal TaxRate { get; set; }

        public string ServiceID { get; set; }
        public decimal QuantityOrdered { get; set; }
        public decimal QuantityDelivered { get; set; }
        /// <summary>
        /// Returns a ratio, so 0.5 means half delivered; -1 means nothing was ordered or the
        /// delivered amount is negative.
        /// </summary>
        public decimal QuantityDeliveredPercent
        {
            get
            {
                if (QuantityOrdered > 0  && QuantityDelivered >= 0)
                    return QuantityDelivered / QuantityOrdered;

                return -1;
            }
        }

        public string AltServRef1 { get; set; }
        public string AltServRef2 { get; set; }

        public bool HasValidTieredPricing
        {
            get
            {
                return IsValidTieredPricing(this.MinQty, new decimal[] { this.MaxQty1, this.MaxQty2, this.MaxQty3 });
            }

        }


        /// <summary>
        /// Each tier must be zero or more and no larger than the next, unless the next is 0, which
        /// counts as unused. The last tier is never checked on its own and min is not used.
        /// Example: 10, 0, 5 passes.
        /// </summary>
        public static bool IsValidTieredPricing(decimal min, decimal[] tiers)
        {
            for (int i = 0; i < tiers.Length - 1; ++i)
            {
                if (tiers[i] < 0 || (tiers[i] > tiers[i + 1] && tiers[i + 1] != 0))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only use 2 decimal places to rule like 0.004
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        public static bool IsZeroCent(decimal amount)
        {
            return RoundMoney(amount, 2) == 0;
        }

        public static decimal RoundMoney(decimal amount, int dec = 4)
        {
            // Uses decimal.Round's default banker's rounding, so 2.50005 rounds to 2.5000 at four
            // places.
            return decimal.Round(amount, dec);
        }

        public bool SwingRateEnabled { get; set; }
        public decimal SwingDensity { get; set; }
        public decimal SwingRatePerM3 { get; set; }  // per m3
        public decimal SwingRateExcessPerTonne { get; set; } // excess mass per tonne
    }

    /// <summary>
    /// Inputs for swing rate charging; Error holds text when the values could not be worked out.
    /// </summary>
    public class SwingRateInfo
    {
        /// <summary>
        /// density, t/m3 (tonne/m3), and it could be >= 1.0m !!
        /// </summary>
        public decimal Density;
        public GenLib.Periphery.Scale.WeightData NormalizedWeight;
        public string Name;
        public ContainerType Container;
        public string Error;
    }
}
