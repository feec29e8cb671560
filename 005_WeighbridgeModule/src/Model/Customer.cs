/*
 * Describes a customer stored in SQLite and keyed by a decimal customer number, with helpers for
 * COD checks, number formatting and a printable address.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WeighbridgeModule.Model
{
    [Serializable]
    class Customer
    {
        public static readonly decimal CODCustomerNumber = 1;

        /// <summary>
        /// A null customer counts as COD, and so do customer numbers 1 and 0.
        /// </summary>
        public static bool IsCODCustomer(Customer cust)
        {
            return cust == null || IsCODCustomer(cust.CustomerNumber);
        }

        public static bool IsCODCustomer(decimal custNum)
        {
            return custNum == CODCustomerNumber || custNum == 0;
        }

        /// <summary>
        /// Keeps at least one and at most six decimals, so 1 gives "1.0" and 123.45 gives "123.45".
        /// </summary>
        public static string FormatCustomerNumber(decimal num)
        {
            return num.ToString("0.0#####");
        }

        [PrimaryKey, Unique]
        public decimal CustomerNumber { get; set; }

        public string Name { get; set; }
        
        public string BranchId { get; set; }

        public string BranchTitle { get; set; }

        public bool MyBranch { get; set; }

        public string PurchaseOrderNum { get; set; }

        public bool PurchaseOrderRequired { get; set; }

        public CustomerStatus Status { get; set; }

        public string AddressLine1 { get; set; }

        public string AddressLine2 { get; set; }

        public string Suburb { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostalCode { get; set; }

        /// <summary>
        /// Each address line gets a trailing newline, so after the parts are joined with ", " the
        /// replace moves each line break after its comma. Blank parts are dropped, and State with
        /// PostalCode counts as one part. For example, "1 Main St", no second line, "North",
        /// "Town", "NSW" and "2000" give "1 Main St," then a line break, then "North, Town, NSW
        /// 2000".
        /// </summary>
        public string GetFormatedAddress()
        {
            var line1 = new List<string> { AddressLine1+"\n", AddressLine2+"\n", Suburb, City, State + " " + PostalCode };
            line1 = line1.FindAll(e => !string.IsNullOrEmpty(e) && !string.IsNullOrEmpty(e.Trim()));
            return string.Join(", ", line1).Replace("\n, ", ",\n");
        }

        public decimal CreditLimit { get; set; }
        
        public decimal CreditOutstanding { get; set; }
        
        public CustomerPaymentMethod PaymentMethod { get; set; } = CustomerPaymentMethod.MFT;

        public DateTime? CreatedTime { get; set; }
        
        public DateTime? LastUpdatedTime { get; set; }
        
        public string Class { get; set; }
        
        public bool PriceHidden { get; set; }
        
        public string TermsCode { get; set; }
    }
}
